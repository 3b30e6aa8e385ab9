/*
 * Input filter for non-negative decimals with at most Digits characters after a dot or comma;
 * returning null keeps an edit, and an empty string rejects it.
 */
using Android.Text;
using Java.Lang;

namespace AldeNix.Core.Filters
{
	public class PositiveDecimalsOnlyInputFilter : Java.Lang.Object, IDecimalsOnly
	{
		public PositiveDecimalsOnlyInputFilter(int digits) { Digits = digits; }

		public int Digits { get; private set; }
		public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			int dotIndex = -1;
			int destLen = dest.Length();

			for (int i = 0; i < dest.Length(); i++)
			{
				char c = dest.CharAt(i);
				if (c.Equals('.') || c.Equals(','))
				{
					dotIndex = i;
					break;
				}
			}

			// Refuses a second separator while the existing one lies outside the range being
			// replaced.
			if (dotIndex >= 0 && (dotIndex < dstart || dotIndex >= dend) && source.ToString().Substring(start, end - start).IndexOfAny(new[] { '.', ',' }) >= 0)
				return new Java.Lang.String(string.Empty);

			if (dotIndex > 0)
			{
				if (dend <= dotIndex)
					return null;

				// With Digits 2, "3.4" gives 3 - 1 = 2 and allows another digit, but "3.45" gives
				// 4 - 1 = 3 > 2, so further input is refused.
				if (destLen - dotIndex > Digits)
					return new Java.Lang.String(string.Empty);
			}
			else if (dest.Length() == 0 && end - start == 1)
			{
				// A lone dot typed into an empty field is refused.
				if (source.CharAt(0).Equals('.'))
				{
					return new Java.Lang.String(string.Empty);
				}
			}
			
			return null;
		}
	}
}
