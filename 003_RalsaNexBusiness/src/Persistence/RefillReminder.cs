/*
 * The refill part of a reminder: a supply of DosesPerRefill doses taken DosesPerDay a day from the day it
 * was started, so the next refill falls DosesPerRefill / DosesPerDay days after that, at Hour:Minute.
 * StartedOn is in Java milliseconds, like the health log's times.
 */
using System;
using RalsaNexBusiness.Extensions;

namespace RalsaNexBusiness.Persistence
{
    public class RefillReminder
    {
        public RefillReminder()
        {
            DosesPerRefill = 30;
            DosesPerDay = 1;
            StartedOn = DateTime.UtcNow.ToJavaTimeInMillis();
        }

        public RefillReminder(RefillReminder clone)
        {
            DosesPerRefill = clone.DosesPerRefill;
            DosesPerDay = clone.DosesPerDay;
            StartedOn = clone.StartedOn;
            Hour = clone.Hour;
            Minute = clone.Minute;
        }

        public int DosesPerRefill { get; set; }

        public int DosesPerDay { get; set; }

        public long StartedOn { get; set; }

        public int Hour { get; set; }

        public int Minute { get; set; }

        public DateTime GetStartedOnDate()
        {
            return StartedOn.FromJavaTimeInMillis().Date;
        }
    }
}
