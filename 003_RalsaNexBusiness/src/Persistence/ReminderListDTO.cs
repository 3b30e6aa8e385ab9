/*
 * Wraps a list of Reminder objects in a container exposing one reminders property.
 */
using System.Collections.Generic;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Persistence
{
    public class ReminderListDTO
    {
        public ReminderListDTO()
        {
        }

        public List<Reminder> reminders
        {
            get;
            set;
        }
    }
}
