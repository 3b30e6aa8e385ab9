// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Android.Text (input filters, text watcher arguments).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Java.Lang;

namespace Android.Text;

/// <summary>
/// Declares no members here, unlike Android's Spanned, which has span queries such as GetSpans and
/// GetSpanStart.
/// </summary>
public interface ISpanned : ICharSequence { }
/// <summary>
/// Declares no members here, unlike Android's Editable, which has editing methods such as Append,
/// Insert, Replace and Clear.
/// </summary>
public interface IEditable : ISpanned { }

/// <summary>The text of a TextView as the filters and watchers see it.</summary>
internal sealed class TextBuffer : Java.Lang.String, IEditable
{
    public TextBuffer(string s) : base(s) { }
}

public interface IInputFilter : IJavaObject
{
    ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
}

public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
{
    readonly int _max;
    public InputFilterLengthFilter(int max) { _max = max; }
    public int Max => _max;
    public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
    {
        int keep = _max - (dest.Length() - (dend - dstart));
        if (keep <= 0) return new Java.Lang.String("");
        if (keep >= end - start) return null;
        keep += start;
        if (char.IsHighSurrogate(source.CharAt(keep - 1)) && --keep == start) return new Java.Lang.String("");
        return source.SubSequenceFormatted(start, keep);
    }
}

[Flags]
public enum InputTypes
{
    Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, TextFlagCapWords = 0x2000, TextFlagMultiLine = 0x20000,
    TextVariationEmailAddress = 0x20, TextVariationPersonName = 0x60, TextVariationPostalAddress = 0x70, TextVariationPassword = 0x80,
    NumberFlagDecimal = 0x2000, NumberVariationPassword = 0x10
}

public class TextUtils : Java.Lang.Object
{
    public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
}

public class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
    public IEnumerable<char> Text { get; }
    public int Start { get; }
    public int BeforeCount { get; }
    public int AfterCount { get; }
}

public class AfterTextChangedEventArgs : EventArgs
{
    public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
    public IEditable Editable { get; }
}
