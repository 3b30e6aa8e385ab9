// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Java.Lang (objects, strings, characters).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;

namespace Java.Lang;

public class Object : IJavaObject, IDisposable
{
    public Object() { }
    public Object(IntPtr handle, JniHandleOwnership transfer) { }
    /// <summary>
    /// Always zero in this stub, unlike Xamarin, where a live Java.Lang.Object carries a non-zero
    /// JNI handle.
    /// </summary>
    public IntPtr Handle => IntPtr.Zero;
    protected virtual IntPtr ThresholdClass => IntPtr.Zero;
    protected virtual Type ThresholdType => GetType();
    public void Dispose() { Dispose(true); }
    protected virtual void Dispose(bool disposing) { }
    /// <summary>
    /// Both overloads return null whatever the handle, unlike Xamarin, which returns the managed
    /// wrapper for a valid handle.
    /// </summary>
    public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;
    public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;

    public static implicit operator Object(string value) => value == null ? null : new String(value);
    /// <summary>
    /// In this stub an int or bool becomes a JavaBox, where Xamarin creates a Java.Lang.Integer or
    /// Java.Lang.Boolean.
    /// </summary>
    public static implicit operator Object(int value) => new JavaBox(value);
    public static implicit operator Object(bool value) => new JavaBox(value);
    public static explicit operator bool(Object value) => Convert.ToBoolean(((JavaBox)value).Value);
    public static explicit operator int(Object value) => Convert.ToInt32(((JavaBox)value).Value);

    /// <summary>Wraps a managed value as Xamarin does when it crosses into Java (a JavaObject box).</summary>
    internal static Object Wrap(object value) => value == null ? null : value as Object ?? (value is string s ? new String(s) : new JavaBox(value));
    internal static object Unwrap(Object value) => value is JavaBox b ? b.Value : value;
}

/// <summary>A managed value seen as a Java object (boxed primitive or any .NET object).</summary>
internal sealed class JavaBox : Object
{
    public readonly object Value;
    public JavaBox(object value) { Value = value; }
    public override string ToString() => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    public override bool Equals(object obj) => obj is JavaBox o ? Equals(Value, o.Value) : Equals(Value, obj);
    public override int GetHashCode() => Value?.GetHashCode() ?? 0;
}

public interface ICharSequence : IJavaObject, IEnumerable<char>
{
    char CharAt(int index);
    int Length();
    ICharSequence SubSequenceFormatted(int start, int end);
    string ToString();
}

public class String : Object, ICharSequence
{
    readonly string _value;
    public String() : this("") { }
    public String(string value) { _value = value ?? ""; }
    public char CharAt(int index) => _value[index];
    public int Length() => _value.Length;
    public ICharSequence SubSequenceFormatted(int start, int end) => new String(_value.Substring(start, end - start));
    public override string ToString() => _value;
    public override bool Equals(object obj) => obj is String s ? s._value == _value : obj is string t && t == _value;
    public override int GetHashCode() => _value.GetHashCode();
    public IEnumerator<char> GetEnumerator() => _value.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _value.GetEnumerator();
}

public static class Character
{
    public static bool IsDigit(char ch) => char.IsDigit(ch);
    public static bool IsLetter(char ch) => char.IsLetter(ch);
    public static bool IsLetterOrDigit(char ch) => char.IsLetterOrDigit(ch);
    // Java: Unicode space separators (Zs, Zl, Zp) only; tabs and newlines are not space chars.
    public static bool IsSpaceChar(char ch)
    {
        var c = char.GetUnicodeCategory(ch);
        return c == System.Globalization.UnicodeCategory.SpaceSeparator || c == System.Globalization.UnicodeCategory.LineSeparator || c == System.Globalization.UnicodeCategory.ParagraphSeparator;
    }
}

public static class JavaSystem
{
    public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
}

public class Throwable : Exception
{
    public Throwable() { }
    public Throwable(string message) : base(message) { }
}
public class IllegalStateException : Throwable { public IllegalStateException(string message) : base(message) { } }
public class IllegalArgumentException : Throwable { public IllegalArgumentException(string message) : base(message) { } }
