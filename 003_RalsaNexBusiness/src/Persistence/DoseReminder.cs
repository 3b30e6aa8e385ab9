/*
 * A dose time held as Hour and Minute with an on/off switch. New reminders start enabled, and the
 * copy constructor takes all three values; Hour and Minute are not range-checked here.
 */
namespace RalsaNexBusiness.Persistence
{
    /// <summary>
    /// One daily dose time of a reminder.
    /// </summary>
    public class DoseReminder
    {
        public DoseReminder()
        {
            IsEnabled = true;
        }

        public DoseReminder(DoseReminder clone)
        {
            Hour = clone.Hour;
            Minute = clone.Minute;
            IsEnabled = clone.IsEnabled;
        }

        public int Hour { get; set; }

        public int Minute { get; set; }

        public bool IsEnabled { get; set; }
    }
}
