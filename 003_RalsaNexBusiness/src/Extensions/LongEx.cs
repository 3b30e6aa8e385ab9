/*
 * Converts milliseconds since 1 Jan 1970 UTC to local time; for example, 86400000 is 2 Jan 1970
 * 00:00 UTC.
 */
using System;

namespace RalsaNexBusiness.Extensions
{
	public static class LongEx
	{
		public static DateTime FromJavaTimeInMillis (this long javaTimeInMillis)
		{
			var start = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
			return start.Add (new TimeSpan (javaTimeInMillis * TimeSpan.TicksPerMillisecond)).ToLocalTime();
		}
	}
}
