// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// the smaller namespaces: Android.Content.PM/Res, Preferences, Net, Telephony, Graphics, Util, Database,
// Views.Animations/InputMethods, Text.Format/Method, Webkit, the support widgets (DrawerLayout,
// SwipeRefreshLayout, NavigationView, Toolbar) and Java.IO/Interop/Net/Util/Text/Util.Regex.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        /// <summary>
        /// Only the app's own package name is found here, and flags is ignored; any other name
        /// throws NameNotFoundException, even for packages Android would report as installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != ResTable.Package) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = ResTable.Package, VersionCode = ResTable.VersionCode, VersionName = ResTable.VersionName };
        }
        public class NameNotFoundException : Exception { public NameNotFoundException() { } public NameNotFoundException(string name) : base(name) { } }
    }

    [Flags] public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public int VersionCode;
        public string VersionName;
    }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public virtual string GetString(int id) => ResTable.String(id);
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => ResTable.FormatJava(ResTable.String(id), formatArgs.Select(Java.Lang.Object.Unwrap).ToArray());
        public virtual string[] GetStringArray(int id) => ResTable.StringArray(id);
        public virtual Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(ResTable.Color(id));
    }

    /// <summary>Values of the attributes named by a styleable array, read from the XML attribute set.</summary>
    public class TypedArray : Java.Lang.Object
    {
        readonly string[] _values;
        readonly List<int> _present = new();
        internal TypedArray(Util.IAttributeSet set, int[] attrs)
        {
            var names = ResTable.StyleableAttributeNames(attrs);
            _values = new string[attrs?.Length ?? 0];
            var xs = set as XmlAttributeSet;
            for (int i = 0; i < _values.Length; i++)
            {
                _values[i] = names[i] == null ? null : xs?.GetCustom(names[i]);
                if (_values[i] != null) _present.Add(i);
            }
        }
        public int IndexCount => _present.Count;
        public int GetIndex(int at) => _present[at];
        bool HasValue(int index) => index >= 0 && index < _values.Length && _values[index] != null;
        string Raw(int index) => HasValue(index) ? _values[index] : null;
        public string GetString(int index) => Raw(index) == null ? null : ResTable.ResolveText(Raw(index));
        public string GetText(int index) => GetString(index);
        public bool GetBoolean(int index, bool defValue) => Raw(index) == null ? defValue : ResTable.ResolveValue(Raw(index)).Trim().ToLowerInvariant() == "true";
        public int GetInt(int index, int defValue) => Raw(index) == null ? defValue : ResTable.ParseInt(ResTable.ResolveValue(Raw(index)), defValue);
        public float GetFloat(int index, float defValue) => Raw(index) != null && float.TryParse(ResTable.ResolveValue(Raw(index)), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defValue;
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => Raw(index) == null ? null : Android.Graphics.Drawables.Drawable.FromReference(Raw(index));
        /// <summary>
        /// Does nothing in this stub, so the getters keep working afterwards, whereas Android
        /// throws a RuntimeException on calls to a recycled TypedArray.
        /// </summary>
        public void Recycle() { }
    }

    public class ColorStateList : Java.Lang.Object { }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        public Stream Open(string fileName)
        {
            var path = ResTable.AssetPath(fileName);
            // A missing asset throws System.IO.FileNotFoundException here, unlike Xamarin, where
            // the failure surfaces as Java.IO.FileNotFoundException.
            if (path == null) throw new FileNotFoundException("asset not found: " + fileName);
            return File.OpenRead(path);
        }
    }
}

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPrefs.Get(ResTable.Package + "_preferences");
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public abstract string Scheme { get; }
        public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
    }

    sealed class StringUri : Uri
    {
        readonly string _s;
        internal StringUri(string s) { _s = s ?? ""; }
        public override string ToString() => _s;
        public override string Scheme { get { int i = _s.IndexOf(':'), j = _s.IndexOfAny(new[] { '/', '?', '#' }); return i > 0 && (j < 0 || i < j) ? _s.Substring(0, i) : null; } }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        /// <summary>
        /// Read from the host setting Wifi.Enabled (default "true") rather than from the device
        /// radio as on Android.
        /// </summary>
        public virtual bool IsWifiEnabled => AndroidHost.Setting("Wifi.Enabled", "true") == "true";
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public virtual string NetworkOperatorName => AndroidHost.Setting("Telephony.NetworkOperatorName", "StandIn Mobile");
        /// <summary>
        /// Does nothing in this stub, so a registered listener never gets OnCallStateChanged,
        /// unlike Android.
        /// </summary>
        public virtual void Listen(PhoneStateListener listener, PhoneStateListenerFlags events) { }
    }
    public class PhoneStateListener : Java.Lang.Object
    {
        public PhoneStateListener() { }
        public virtual void OnCallStateChanged(CallState state, string incomingNumber) { }
    }
    public enum CallState { Idle = 0, Ringing = 1, Offhook = 2 }
    [Flags] public enum PhoneStateListenerFlags { None = 0, CallState = 32 }
    public class PhoneNumberUtils : Java.Lang.Object
    {
        public static bool IsGlobalPhoneNumber(string phoneNumber) =>
            !string.IsNullOrEmpty(phoneNumber) && System.Text.RegularExpressions.Regex.IsMatch(phoneNumber, "^[\\+]?[0-9.-]+\\z");
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;
        public Color(int argb) { _argb = argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { _argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }
        public int ToArgb() => _argb;
        public static implicit operator int(Color c) => c._argb;
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Transparent => new Color(0);
        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public class Point : Java.Lang.Object
    {
        public int X, Y;
        public Point() { }
    }

    public class Bitmap : Java.Lang.Object { internal string Name; }
    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// No image is decoded in this stub: the Bitmap only records the resource name and has none
        /// of the pixels or size of Android's decoded Bitmap.
        /// </summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id) => new Bitmap { Name = ResTable.Name(id) };
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        internal string Name;
        internal static Drawable FromReference(string raw) => new ResourceDrawable { Name = raw.StartsWith("@") ? raw.Substring(raw.IndexOf('/') + 1) : raw };
        public override string ToString() => Name ?? base.ToString();
    }
    sealed class ResourceDrawable : Drawable { }
}

namespace Android.Util
{
    /// <summary>The attributes of a view's XML element (see Android.Host.XmlAttributeSet).</summary>
    public interface IAttributeSet : IJavaObject { }

    public class Log : Java.Lang.Object
    {
        /// <summary>
        /// Every Log method returns 0 here, unlike Android, which returns the number of bytes
        /// written.
        /// </summary>
        static int W(string level, string tag, string msg) { AndroidHost.WriteLog(level, tag, msg); return 0; }
        static string F(string format, object[] args) { try { return args == null || args.Length == 0 ? format : string.Format(format, args); } catch (FormatException) { return format; } }
        public static int Debug(string tag, string msg) => W("D", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => W("D", tag, F(format, args));
        public static int Info(string tag, string msg) => W("I", tag, msg);
        public static int Info(string tag, string format, params object[] args) => W("I", tag, F(format, args));
        public static int Warn(string tag, string msg) => W("W", tag, msg);
        public static int Warn(string tag, string format, params object[] args) => W("W", tag, F(format, args));
        public static int Error(string tag, string msg) => W("E", tag, msg);
        public static int Error(string tag, string format, params object[] args) => W("E", tag, F(format, args));
    }

    public class Patterns : Java.Lang.Object
    {
        public static Java.Util.Regex.Pattern EmailAddress { get; } = Java.Util.Regex.Pattern.Compile(
            "[a-zA-Z0-9\\+\\._\\%\\-\\+]{1,256}\\@[a-zA-Z0-9][a-zA-Z0-9\\-]{0,64}(\\.[a-zA-Z0-9][a-zA-Z0-9\\-]{0,25})+");
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    /// <summary>Drawers are the children with a layout_gravity of start/left/end/right (else the ones after the first); closed ones are not shown.</summary>
    public class DrawerLayout : ViewGroup
    {
        readonly HashSet<View> _open = new();
        public DrawerLayout(Context context) : this(context, null) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal bool IsDrawer(View child) => child.ParentGroup == this && (Side(child) != 0 || (IndexOfChild(child) > 0 && !Children.Any(c => Side(c) != 0)));
        static int Side(View v) { var g = v.LayoutGravity; return g == null ? 0 : g.Contains("start") || g.Contains("left") ? 1 : g.Contains("end") || g.Contains("right") ? 2 : 0; }
        View FindDrawer(int gravity) => Children.FirstOrDefault(c => IsDrawer(c) && (Side(c) == ((gravity & 7) == 5 ? 2 : 1) || Side(c) == 0)); // 5 = right/end
        public virtual void OpenDrawer(int gravity) => OpenDrawer(FindDrawer(gravity) ?? throw new Java.Lang.IllegalArgumentException("No drawer view found with gravity " + gravity));
        /// <summary>
        /// Adds any view without checking that it is a drawer, unlike Android, which throws
        /// IllegalArgumentException for a view that is not a sliding drawer.
        /// </summary>
        public virtual void OpenDrawer(View drawerView) => _open.Add(drawerView);
        /// <summary>
        /// Does nothing when no drawer matches gravity, unlike Android, which throws
        /// IllegalArgumentException as OpenDrawer does here.
        /// </summary>
        public virtual void CloseDrawer(int gravity) { var d = FindDrawer(gravity); if (d != null) _open.Remove(d); }
        public virtual void CloseDrawers() => _open.Clear();
        public virtual bool IsDrawerOpen(int drawerGravity) { var d = FindDrawer(drawerGravity); return d != null && _open.Contains(d); }
        public virtual bool IsDrawerOpen(View drawer) => _open.Contains(drawer);
        internal bool AnyOpen => _open.Count > 0;
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : this(context, null) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        /// <summary>The person pulls the list down.</summary>
        internal void PerformRefresh() { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>A drawer's menu (app:menu) and header (app:headerLayout); item taps come through the host.</summary>
    public class NavigationView : FrameLayout
    {
        readonly MenuImpl _menu = new MenuImpl();
        public NavigationView(Context context) : this(context, null) { }
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet x)
            {
                if (x.GetCustom("headerLayout") is string h) InflateHeaderView(ResTable.ResolveRef(h, 0));
                if (x.GetCustom("menu") is string m) InflateMenu(ResTable.ResolveRef(m, 0));
            }
        }
        public IMenu Menu => _menu;
        public void InflateMenu(int resId) => MenuImpl.Inflate(resId, _menu);
        public Views.View InflateHeaderView(int res) => Inflater.Inflate(Context, res, this, true);
        public void SetCheckedItem(int id) { var item = _menu.FindItem(id); if (item != null) MenuImpl.CheckExclusive(_menu, item); }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>An item is tapped: the listeners run, and a handled checkable item becomes the checked one.</summary>
        internal void Select(IMenuItem item)
        {
            var e = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, e);
            if (NavigationItemSelected != null && e.Handled && item.IsCheckable) MenuImpl.CheckExclusive(_menu, item);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : this(context, null) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
    }
}

namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
        /// <summary>
        /// The pattern comes from the host setting DateFormat.Date (default M/d/yyyy) and is
        /// applied as a .NET format string, not taken from the device locale as on Android.
        /// </summary>
        public static Java.Text.DateFormat GetDateFormat(Context context) => new Java.Text.DateFormat(AndroidHost.Setting("DateFormat.Date", "M/d/yyyy"));
        public static bool Is24HourFormat(Context context) => AndroidHost.Setting("DateFormat.Is24Hour", "false") == "true";
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : IJavaObject { }
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Always returns true and hides nothing in this stub, whatever the token and flags, while
        /// Android returns false when the request fails.
        /// </summary>
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Webkit
{
    /// <summary>Keeps the URL or data it was given and its back history; there is no page rendering.</summary>
    public class WebView : ViewGroup
    {
        readonly List<string> _history = new();
        int _index = -1;
        WebViewClient _client;
        public WebView(Context context) : this(context, null) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public virtual WebSettings Settings { get; } = new WebSettings();
        public string Url => _index >= 0 ? _history[_index] : null;
        public virtual void LoadUrl(string url)
        {
            if (_index < _history.Count - 1) _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(url); _index++;
        }
        public virtual bool CanGoBack() => _index > 0;
        public virtual void GoBack() { if (CanGoBack()) _index--; }
        public virtual void SetWebViewClient(WebViewClient client) => _client = client;
        /// <summary>A link in the page is followed: the client may take it; without a client the browser gets it.</summary>
        internal void FollowLink(string url)
        {
            if (_client == null) { Context.StartActivity(new Content.Intent(Content.Intent.ActionView, Net.Uri.Parse(url))); return; }
            if (!_client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url);
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public virtual bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }
}

namespace Java.IO
{
    public interface ISerializable : IJavaObject { }
}

namespace Java.Interop
{
    /// <summary>Namespace anchor (RalsaNexApplication imports Java.Interop).</summary>
    public static class JavaInteropAnchor { }
}

namespace Java.Net
{
    public static class URLEncoder
    {
        public static string Encode(string s) => Encode(s, "UTF-8");
        // Java form encoding: letters, digits and ".-*_" stay, space becomes '+', the rest %XX of the UTF-8 bytes.
        public static string Encode(string s, string enc)
        {
            var sb = new StringBuilder();
            // enc is ignored and the bytes are always UTF-8, and a null s gives an empty string;
            // Java encodes with the named charset, throws UnsupportedEncodingException for an
            // unknown one and throws NullPointerException on null.
            foreach (var b in Encoding.UTF8.GetBytes(s ?? ""))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '*' || c == '_') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date() : this(Java.Lang.JavaSystem.CurrentTimeMillis()) { }
        public Date(long date) { Time = date; }
        public long Time { get; set; }
        internal DateTime Local => DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime;
        /// <summary>
        /// Unlike Java's Date.toString, the text here has no time-zone field between the time and
        /// the year.
        /// </summary>
        public override string ToString() => Local.ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Java.Text
{
    public class DateFormat : Java.Lang.Object
    {
        readonly string _pattern;
        internal DateFormat(string pattern) { _pattern = pattern; }
        public string Format(Java.Util.Date date) => date.Local.ToString(_pattern, System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Java.Util.Regex
{
    public class Pattern : Java.Lang.Object
    {
        internal readonly System.Text.RegularExpressions.Regex Regex;
        Pattern(string p) { Regex = new System.Text.RegularExpressions.Regex(p); }
        public static Pattern Compile(string regex) => new Pattern(regex);
        public Matcher Matcher(string input) => new Matcher(this, input);
    }

    public class Matcher : Java.Lang.Object
    {
        readonly Pattern _p; readonly string _input;
        internal Matcher(Pattern p, string input) { _p = p; _input = input ?? ""; }
        public bool Matches() => System.Text.RegularExpressions.Regex.IsMatch(_input, "^(?:" + _p.Regex + ")\\z");
        /// <summary>
        /// Only tells whether any match exists: repeated calls give the same answer and keep no
        /// position, unlike Java's find, which moves on to the next match on each call and returns
        /// false when none remain.
        /// </summary>
        public bool Find() => _p.Regex.IsMatch(_input);
    }
}
