/*
 * Converts a time to milliseconds since 1970 and compares times against the local clock or today's
 * local midnight.
 */
using System;

namespace RalsaNexBusiness.Extensions
{
    public static class DateTimeEx
    {
        public static long ToJavaTimeInMillis(this DateTime time)
        {
            var epoch = new DateTime(1970, 1, 1);
            // Example: one second past the 1970 epoch in UTC gives 1000. Integer division drops
            // leftover sub-millisecond ticks.
            return (time.ToUniversalTime().Ticks - epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static bool IsInTheFuture(this DateTime time)
        {
            return time > DateTime.Now;
        }

        public static bool IsTodayOrFuture(this DateTime time)
        {
            return time >= DateTime.Today;
        }
    }
}
