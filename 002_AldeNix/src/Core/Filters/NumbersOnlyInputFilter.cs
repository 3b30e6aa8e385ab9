/*
 * Input filter that keeps an insertion only when every character is a digit; otherwise the whole
 * insertion becomes an empty string.
 */
using Android.Text;
using Java.Lang;

namespace AldeNix.Core.Filters
{
	public class NumbersOnlyInputFilter : Java.Lang.Object, INumbersOnly
	{
		public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			for (var i = start; i < end; i++) if (!Character.IsDigit(source.CharAt(i))) return new Java.Lang.String(string.Empty);
			return null;
		}
	}
}
