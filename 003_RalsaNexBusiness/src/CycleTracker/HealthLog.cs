/*
 * Holds all health log entries and cycles together, and filters the entries by a time range.
 */
using System;
using System.Collections.Generic;
using RalsaNexBusiness.Extensions;

namespace RalsaNexBusiness.CycleTracker
{
	public class HealthLog
	{
		public HealthLog ()
		{
		}

		public List<HealthLogEntry> Entries { get; set; }

        public List<Cycle> Cycles { get; set; }

        public List<HealthLogEntry> EntriesBetween(DateTime start, DateTime end)
        {
            // Both bounds are inclusive, and each DateTime is converted to epoch milliseconds so
            // it can be compared with Time.
            return Entries.FindAll(e => e.Time >= start.ToJavaTimeInMillis() && e.Time <= end.ToJavaTimeInMillis());
        }
	}
}
