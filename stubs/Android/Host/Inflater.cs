// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// builds view trees from layout XML (and the framework's simple layouts), finds view and fragment
// classes by tag name, and inflates menu XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Host;

/// <summary>
/// Builds view trees from layout XML by mapping each element to a view class and constructing it
/// with its attributes. It expands include, merge and fragment elements and builds a few framework
/// list-item layouts in code. It finds classes through a name index over loaded assemblies and
/// parses menu XML into a flat item list.
/// </summary>
public class InflateException : Exception { public InflateException(string message) : base(message) { } }

internal static class Inflater
{
    public static View Inflate(Context ctx, int layoutId, ViewGroup root, bool attach)
    {
        if (ResTable.IsFramework(layoutId)) return Attach(FrameworkLayout(ctx, layoutId), root, attach);
        var x = ResTable.Xml("layout", layoutId)
            ?? throw new InflateException("no layout file for " + (ResTable.Name(layoutId) ?? "0x" + layoutId.ToString("x")) + " in Resources/layout");
        return Inflate(ctx, x, root, attach);
    }

    static View Attach(View v, ViewGroup root, bool attach) { if (root != null && attach) { root.AddView(v); return root; } return v; }

    static View Inflate(Context ctx, XElement x, ViewGroup root, bool attach)
    {
        if (x.Name.LocalName == "merge")
        {
            if (root == null || !attach) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
            Children(ctx, x, root);
            return root;
        }
        var v = Create(ctx, x);
        if (v is ViewGroup g) Children(ctx, x, g);
        v.FinishInflate();
        return Attach(v, root, attach);
    }

    static void Children(Context ctx, XElement parentX, ViewGroup parent)
    {
        foreach (var c in parentX.Elements())
        {
            switch (c.Name.LocalName)
            {
                // The stub drops requestFocus and tag elements, while Android gives focus to the
                // parent or sets a keyed tag on it.
                case "requestFocus": case "tag": continue;
                case "include": Include(ctx, c, parent); continue;
                case "merge": throw new InflateException("<merge /> must be the root element");
                case "fragment": parent.AddView(Fragment(ctx, c, parent)); continue;
            }
            var v = Create(ctx, c);
            if (v is ViewGroup g) Children(ctx, c, g);
            v.FinishInflate();
            parent.AddView(v);
        }
    }

    static void Include(Context ctx, XElement inc, ViewGroup parent)
    {
        var layout = (string)inc.Attribute("layout") ?? throw new InflateException("<include /> without layout");
        var x = ResTable.XmlByName("layout", layout.Substring(layout.IndexOf('/') + 1)) ?? throw new InflateException("no layout file for " + layout);
        if (x.Name.LocalName == "merge") { Children(ctx, x, parent); return; }
        var v = Create(ctx, x);
        if (v is ViewGroup g) Children(ctx, x, g);
        v.FinishInflate();
        // Only id, visibility and layout_gravity from the include element are applied here;
        // Android also lets the include override the included root's layout parameters.
        var a = new XmlAttributeSet(inc);
        if (a.Get("id") is string id) v.Id = ResTable.ResolveRef(id, v.Id);
        if (a.Get("visibility") is string vis) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
        if (a.Get("layout_gravity") is string lg) v.LayoutGravity = lg;
        parent.AddView(v);
    }

    static View Fragment(Context ctx, XElement x, ViewGroup parent)
    {
        var a = new XmlAttributeSet(x);
        var cls = a.Get("name") ?? (string)x.Attribute("class") ?? throw new InflateException("<fragment> without android:name");
        var type = TypeIndex.Find(cls) ?? throw new InflateException("fragment class not found: " + cls);
        if (!(ctx is FragmentActivity fa)) throw new InflateException("<fragment> needs a FragmentActivity context");
        return fa.Fm.InflateFromLayout(type, ResTable.ResolveRef(a.Get("id"), View.NoId), a.Get("tag"), parent);
    }

    static readonly Dictionary<string, Type> _viewTypes = new();
    static View Create(Context ctx, XElement x)
    {
        var tag = x.Name.LocalName == "view" ? (string)x.Attribute("class") : x.Name.LocalName;
        if (!_viewTypes.TryGetValue(tag, out var type))
        {
            type = tag.Contains('.') ? TypeIndex.Find(tag)
                : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => typeof(View).Assembly.GetType(ns + tag)).FirstOrDefault(t => t != null);
            if (type != null && !typeof(View).IsAssignableFrom(type)) type = null;
            _viewTypes[tag] = type;
        }
        // Android fails inflation with an InflateException for a class it cannot find, but this
        // stub logs a warning and substitutes a FrameLayout or a plain View.
        if (type == null)
        {
            AndroidHost.WriteLog("W", "LayoutInflater", "unknown view class <" + tag + ">, using a plain " + (x.HasElements ? "FrameLayout" : "View"));
            type = x.HasElements ? typeof(FrameLayout) : typeof(View);
        }
        return (View)Construct(type, ctx, new XmlAttributeSet(x));
    }

    static object Construct(Type type, Context ctx, IAttributeSet attrs)
    {
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        var c2 = type.GetConstructor(all, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
        // The fallback to a (Context) constructor exists only in the stub; Android's inflater
        // requires the (Context, AttributeSet) one.
        var c1 = c2 == null ? type.GetConstructor(all, null, new[] { typeof(Context) }, null) : null;
        if (c2 == null && c1 == null) throw new InflateException(type.FullName + " has no (Context, IAttributeSet) constructor");
        try { return c2 != null ? c2.Invoke(new object[] { ctx, attrs }) : c1.Invoke(new object[] { ctx }); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }

    /// <summary>Creates an app object the way Android does: parameterless constructor, or the (IntPtr, JniHandleOwnership) one.</summary>
    internal static object Create(Type type)
    {
        try
        {
            var c0 = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (c0 != null) return c0.Invoke(null);
            var cj = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            if (cj != null) return cj.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
        }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        throw new InvalidOperationException(type.FullName + " has no parameterless or (IntPtr, JniHandleOwnership) constructor");
    }

    /// <summary>
    /// Only the listed framework layouts exist in this stub, while Android ships them all, and its
    /// simple_list_item_2 root is a TwoLineListItem rather than a RelativeLayout.
    /// </summary>
    static View FrameworkLayout(Context ctx, int id)
    {
        switch (id)
        {
            case Android.Resource.Layout.SimpleListItem2:
                var two = new RelativeLayout(ctx);
                two.AddView(new TextView(ctx) { Id = Android.Resource.Id.Text1 });
                two.AddView(new TextView(ctx) { Id = Android.Resource.Id.Text2 });
                return two;
            case Android.Resource.Layout.SimpleSpinnerDropDownItem: case Android.Resource.Layout.SimpleListItemChecked:
            case Android.Resource.Layout.SimpleListItemSingleChoice: case Android.Resource.Layout.SimpleListItemMultipleChoice:
                return new CheckedTextView(ctx) { Id = Android.Resource.Id.Text1 };
            case Android.Resource.Layout.SimpleListItem1: case Android.Resource.Layout.SimpleSpinnerItem: case Android.Resource.Layout.SimpleDropDownItem1Line:
                return new TextView(ctx) { Id = Android.Resource.Id.Text1 };
            default: throw new InflateException("framework layout 0x" + id.ToString("x") + " is not built in");
        }
    }
}

/// <summary>Finds classes by Java-ish names: case-insensitive full .NET name (Xamarin lower-cases namespaces) or [Register] name.</summary>
internal static class TypeIndex
{
    static Dictionary<string, Type> _map;
    internal static void Reset() => _map = null;
    internal static Type Find(string name)
    {
        if (_map == null)
        {
            _map = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == AndroidHost.AppAssembly ? 0 : 1))
                foreach (var t in AndroidHost.TypesOf(asm).Where(t => typeof(Java.Lang.Object).IsAssignableFrom(t)))
                {
                    _map.TryAdd(t.FullName.Replace('+', '$'), t);
                    if (t.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false) is Android.Runtime.RegisterAttribute r) _map.TryAdd(r.Name.Replace('/', '.'), t);
                }
        }
        return _map.TryGetValue(name, out var type) ? type : null;
    }
}

/// <summary>A menu from Resources/menu XML; the items of sub-menus are listed after their heading item.</summary>
internal sealed class MenuImpl : Java.Lang.Object, IMenu
{
    /// <summary>
    /// Sub-menu items sit in this same list, so Size, GetItem and FindItem count them; on Android
    /// they belong to the SubMenu.
    /// </summary>
    internal readonly List<MenuItemImpl> Items = new();
    public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    public IMenuItem GetItem(int index) => Items[index];
    public int Size() => Items.Count;

    internal static void CheckExclusive(MenuImpl menu, IMenuItem item) { foreach (var i in menu.Items) i.Checked = i == item; }

    internal static void Inflate(int resId, MenuImpl menu)
    {
        var x = ResTable.Xml("menu", resId) ?? throw new InflateException("no menu file for " + (ResTable.Name(resId) ?? "0x" + resId.ToString("x")) + " in Resources/menu");
        Parse(x, menu, 0, "none", true, true);
    }
    static void Parse(XElement menuX, MenuImpl menu, int group, string behavior, bool visible, bool enabled)
    {
        foreach (var e in menuX.Elements())
        {
            var a = new XmlAttributeSet(e);
            if (e.Name.LocalName == "group")
                Parse(e, menu, ResTable.ResolveRef(a.Get("id"), 0), a.Get("checkableBehavior") ?? "none", visible && a.Get("visible") != "false", enabled && a.Get("enabled") != "false");
            else if (e.Name.LocalName == "item")
            {
                menu.Items.Add(new MenuItemImpl(menu)
                {
                    ItemId = ResTable.ResolveRef(a.Get("id"), 0), GroupId = group, Title = ResTable.ResolveText(a.Get("title")),
                    Visible = visible && a.Get("visible") != "false", Enabled = enabled && a.Get("enabled") != "false",
                    Checkable = a.Get("checkable") is string c ? c == "true" : behavior != "none", Exclusive = behavior == "single", Checked = a.Get("checked") == "true",
                });
                if (e.Element("menu") is XElement sub) Parse(sub, menu, 0, "none", true, true);
            }
        }
    }
}

internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
{
    readonly MenuImpl _menu;
    internal MenuItemImpl(MenuImpl menu) { _menu = menu; }
    internal bool Visible = true, Enabled = true, Checked, Checkable, Exclusive;
    internal int GroupId;
    public int ItemId { get; internal set; }
    public string Title { get; internal set; }
    public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);
    public IMenuItem SetTitle(string title) { Title = title; return this; }
    public bool IsVisible => Visible;
    public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
    public bool IsEnabled => Enabled;
    public IMenuItem SetEnabled(bool enabled) { Enabled = enabled; return this; }
    public bool IsChecked => Checked;
    public IMenuItem SetChecked(bool @checked)
    {
        if (@checked && Exclusive) foreach (var i in _menu.Items.Where(i => i.GroupId == GroupId)) i.Checked = false;
        Checked = @checked; return this;
    }
    public bool IsCheckable => Checkable;
    public override string ToString() => Title;
}
