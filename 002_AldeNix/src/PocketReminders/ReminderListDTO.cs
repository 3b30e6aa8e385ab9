/*
 * Plain container for a list of reminders, which stays null until assigned.
 */
using System.Collections.Generic;
using RalsaNexBusiness.Persistence;

namespace AldeNix.PocketReminders
{
    public class ReminderListDTO
    {
        public ReminderListDTO ()
        {
        }

        public List<Reminder> reminders { get; set; }
    }
}
