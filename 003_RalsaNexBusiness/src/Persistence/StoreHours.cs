/*
 * Stores one weekday's opening hours. The day is reduced modulo 7, so 7 reads back as 0.
 */
namespace RalsaNexBusiness.Persistence
{
    public class StoreHours
    {
        public StoreHours()
        {
        }

        private int dayOfWeek;

        public int day_of_week
        {
            get { return dayOfWeek % 7; }
            set { dayOfWeek = value; }
        }

        public string open_between
        {
            get;
            set;
        }
    }
}
