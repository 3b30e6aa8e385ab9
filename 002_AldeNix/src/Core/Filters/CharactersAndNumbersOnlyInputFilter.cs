/*
 * Input filter that rejects a whole insertion if any character in it is not a letter, digit or
 * space character; returning null keeps the input as typed, while an empty string drops it.
 */
using System;
using Android.Runtime;
using Android.Text;
using Java.Lang;

namespace AldeNix.Core.Filters
{
	public class CharactersAndNumbersOnlyInputFilter : Java.Lang.Object, ICharactersAndNumbersOnlyInputFilter
	{
		public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			for (var i = start; i < end; i++) if (!Character.IsLetterOrDigit(source.CharAt(i)) && !Character.IsSpaceChar(source.CharAt(i))) return new Java.Lang.String(string.Empty);
			return null;
		}
	}
}
