/*
 * Supplies refill success texts. SelneTo picks one or two business days based on the current local
 * time and weekday.
 */
using System;

namespace AldeNix.PocketRefills.RefillResponseHandlers
{
	public class SuccessMessages
	{
		public SuccessMessages ()
		{
		}

		public static String Default()
		{
			return "Refill Submitted.";
		}

		public static String SelneTo()
		{
			var time = DateTime.Now;
			// Encodes the time as HHMM. For example, 13:29 gives 1329, which passes the check. At
			// 13:30 the value is 1330, which fails it.
			var dtVal = (time.Hour * 100) + time.Minute;
			int dayValue = (int)time.DayOfWeek;

			if (dtVal < 1330 && dayValue < (int)DayOfWeek.Friday) // before 1:30 pm, Sunday through Thursday
			{
				return "Your order will be ready in one business day after 11:00 AM";
			}

			return "Your order will be ready in two business days";
		}
	}
}
