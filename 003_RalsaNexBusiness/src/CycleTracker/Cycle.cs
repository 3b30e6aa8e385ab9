/*
 * Holds one cycle's start and stop times as Unix-epoch milliseconds and formats them as a
 * short-date summary, showing "not set" while StopTime is still 0.
 */
using RalsaNexBusiness.Extensions;

namespace RalsaNexBusiness.CycleTracker
{
	public class Cycle
	{
		public Cycle () {}

		public long StartTime { get; set; }

		public long StopTime { get; set; }

	    public string ToPrettyString()
	    {
            var start=StartTime.FromJavaTimeInMillis();
            var stop = StopTime.FromJavaTimeInMillis();
	        return new System.Text.StringBuilder("Start:").Append(start.ToShortDateString()).Append(", End:").Append(StopTime == 0 ? "not set" : stop.ToShortDateString()).ToString();
	    }
	}
}
