/*
 * Input filter that keeps an insertion only if every character is a letter or an apostrophe;
 * anything else, such as a digit or space, drops the whole insertion.
 */
using System;
using Android.Runtime;
using Android.Text;
using Java.Lang;

namespace AldeNix.Core.Filters
{
	public class PersonNameInputFilter : Java.Lang.Object, IPersonNameInputFilter
	{
		public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			for (var i = start; i < end; i++) if (!Character.IsLetter(source.CharAt(i)) && source.CharAt(i) != '\'') return new Java.Lang.String(string.Empty);
			return null;
		}
	}
}
