// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Android.Views (views, view groups, the layout inflater, menus, windows).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Android.Util;

namespace Android.Views;

public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

public interface IViewParent : IJavaObject { IViewParent Parent { get; } }

public class View : Java.Lang.Object
{
    public const int NoId = -1;
    readonly Context _context;
    internal ViewGroup ParentGroup;
    internal bool Attached;
    ViewStates _visibility;
    Java.Lang.Object _tag;
    Dictionary<int, Java.Lang.Object> _keyedTags;
    EventHandler _click;
    /// <summary>Name of the drawable or colour shown (background, image), for the screen.</summary>
    internal string DrawableName;
    /// <summary>android:layout_gravity from the layout XML (drawers are found by it).</summary>
    internal string LayoutGravity;

    public View(Context context) : this(context, null) { }
    public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
    public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
    {
        _context = context;
        if (attrs is XmlAttributeSet x)
        {
            if (x.Get("id") is string id) Id = ResTable.ResolveRef(id, NoId);
            if (x.Get("visibility") is string v) _visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (x.Get("enabled") == "false") Enabled = false;
            if (x.Get("clickable") is string c) Clickable = c == "true";
            if (x.Get("focusable") is string f) Focusable = f == "true";
            if (x.Get("tag") is string t) _tag = new Java.Lang.String(ResTable.ResolveText(t));
            if (x.Get("background") is string bg) DrawableName = bg.StartsWith("@") ? bg.Substring(bg.IndexOf('/') + 1) : bg;
            LayoutGravity = x.Get("layout_gravity");
        }
    }
    protected View(IntPtr javaReference, JniHandleOwnership transfer) { _context = AndroidHost.TopActivity ?? (Context)AndroidHost.Application; }

    public Context Context => _context;
    public Content.Res.Resources Resources => Content.Res.Resources.Instance;
    public virtual int Id { get; set; } = NoId;
    public virtual ViewStates Visibility { get => _visibility; set => _visibility = value; }
    public virtual bool Enabled { get; set; } = true;
    public bool Clickable { get; set; }
    public bool Focusable { get; set; }
    public bool FocusableInTouchMode { get; set; }
    public virtual bool Selected { get; set; }
    public virtual Java.Lang.Object Tag { get => _tag; set => _tag = value; }
    public virtual Java.Lang.Object GetTag(int key) => _keyedTags != null && _keyedTags.TryGetValue(key, out var v) ? v : null;
    /// <summary>
    /// Any int is accepted as a key here, whereas Android's View throws IllegalArgumentException
    /// for a key that is not an application resource id.
    /// </summary>
    public virtual void SetTag(int key, Java.Lang.Object tag) => (_keyedTags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;
    public IViewParent Parent => ParentGroup;
    internal View RootView { get { View v = this; while (v.ParentGroup != null) v = v.ParentGroup; return v; } }
    public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
    public bool IsShown { get { for (View v = this; v != null; v = v.ParentGroup) if (v.Visibility != ViewStates.Visible) return false; return Attached; } }
    public OS.IBinder WindowToken => Attached ? WindowTokenInstance : null;
    static readonly OS.Binder WindowTokenInstance = new OS.Binder();
    public int MeasuredWidth { get; private set; }
    public int MeasuredHeight { get; private set; }

    public event EventHandler Click { add { _click += value; Clickable = true; } remove { _click -= value; } }

    /// <summary>Runs the click listeners, as a tap does; false when there is none.</summary>
    public virtual bool PerformClick()
    {
        if (_click == null) return false;
        _click(this, EventArgs.Empty);
        return true;
    }

    public virtual bool HasFocus { get { for (var v = Focus.Current; v != null; v = v.ParentGroup) if (v == this) return true; return false; } }
    /// <summary>
    /// Focus is always taken and true returned, even for a view that is not focusable or not shown,
    /// whereas Android's View returns false and leaves focus where it was.
    /// </summary>
    public bool RequestFocus() { Focus.Current = this; return true; }
    public void ClearFocus() { if (HasFocus) Focus.Current = null; }

    public View FindViewById(int id) => FindViewTraversal(id);
    public T FindViewById<T>(int id) where T : View => Cast<T>(FindViewById(id), id);
    internal static T Cast<T>(View v, int id) where T : View
    {
        if (v == null || v is T t) return (T)v;
        throw new InvalidCastException("FindViewById<" + typeof(T).Name + ">(" + ResTable.IdLabel(id) + ") found a " + v.GetType().Name);
    }
    internal virtual View FindViewTraversal(int id) => id == Id && id != NoId ? this : null;
    internal virtual IEnumerable<View> Walk() { yield return this; }

    public virtual void SetBackgroundColor(Graphics.Color color) => DrawableName = color.ToString();
    /// <summary>
    /// Padding, layout requests and invalidation do nothing here, since no view is laid out or
    /// drawn.
    /// </summary>
    public virtual void SetPadding(int left, int top, int right, int bottom) { }
    public virtual void RequestLayout() { }
    public void Invalidate() { }

    /// <summary>
    /// The size bits of each measure spec are kept whatever its mode, whereas Android's default
    /// uses the suggested minimum size when the mode is unspecified.
    /// </summary>
    protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(widthMeasureSpec & 0x3fffffff, heightMeasureSpec & 0x3fffffff);
    protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
    protected virtual void OnFinishInflate() { }
    protected virtual void OnAttachedToWindow() { }
    protected virtual void OnDetachedFromWindow() { }

    internal void FinishInflate() => OnFinishInflate();
    internal virtual void DispatchAttach() { if (Attached) return; Attached = true; OnAttachedToWindow(); }
    internal virtual void DispatchDetach() { if (!Attached) return; if (HasFocus) Focus.Current = null; Attached = false; OnDetachedFromWindow(); }
}

/// <summary>The one focused view of the device (focus moves with RequestFocus and with typing).</summary>
internal static class Focus { internal static View Current; }

public abstract class ViewGroup : View, IViewParent
{
    readonly List<View> _children = new();
    public ViewGroup(Context context) : base(context) { }
    public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
    protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    IViewParent IViewParent.Parent => ParentGroup;
    public int ChildCount => _children.Count;
    public virtual View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
    public int IndexOfChild(View child) => _children.IndexOf(child);
    internal IReadOnlyList<View> Children => _children;

    /// <summary>
    /// A child added without layout params keeps null LayoutParameters, whereas Android's ViewGroup
    /// gives it default ones.
    /// </summary>
    public virtual void AddView(View child) => AddView(child, -1);
    public virtual void AddView(View child, int index)
    {
        if (child == null) throw new ArgumentNullException(nameof(child));
        if (child.ParentGroup != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
        child.ParentGroup = this;
        // An index beyond the child count appends here, whereas Android's ViewGroup throws
        // IndexOutOfBoundsException.
        if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
        OnChildAdded(child);
        if (Attached) child.DispatchAttach();
    }
    public virtual void AddView(View child, LayoutParams @params) { if (@params != null) child.LayoutParameters = @params; AddView(child, -1); }
    public virtual void AddView(View child, int index, LayoutParams @params) { if (@params != null) child.LayoutParameters = @params; AddView(child, index); }
    internal virtual void OnChildAdded(View child) { }
    public virtual void RemoveView(View view) { var i = _children.IndexOf(view); if (i >= 0) RemoveViewAt(i); }
    public virtual void RemoveViewAt(int index)
    {
        var v = _children[index];
        _children.RemoveAt(index);
        v.DispatchDetach();
        v.ParentGroup = null;
    }
    public virtual void RemoveAllViews() { while (_children.Count > 0) RemoveViewAt(_children.Count - 1); }

    internal override View FindViewTraversal(int id)
    {
        if (id == Id && id != NoId) return this;
        foreach (var c in _children.ToList()) { var v = c.FindViewTraversal(id); if (v != null) return v; }
        return null;
    }
    internal override IEnumerable<View> Walk() { yield return this; foreach (var c in _children.ToList()) foreach (var v in c.Walk()) yield return v; }
    internal override void DispatchAttach()
    {
        if (Attached) return;
        base.DispatchAttach();
        foreach (var c in _children.ToList()) c.DispatchAttach();
    }
    internal override void DispatchDetach()
    {
        if (!Attached) return;
        foreach (var c in _children.ToList()) c.DispatchDetach();
        base.DispatchDetach();
    }

    public class LayoutParams : Java.Lang.Object
    {
        public const int MatchParent = -1, WrapContent = -2;
        public LayoutParams(int width, int height) { Width = width; Height = height; }
        public int Width, Height;
    }
}

/// <summary>Builds view trees from the app's layout XML (see Android.Host.Inflater).</summary>
public class LayoutInflater : Java.Lang.Object
{
    internal LayoutInflater(Context context) { Context = context; }
    public Context Context { get; }
    public static LayoutInflater From(Context context) => new LayoutInflater(context);
    public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);
    public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
    public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflater.Inflate(Context, resource, root, attachToRoot);
}

[Flags] public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 0x10, AdjustPan = 0x20 }
public enum WindowFeatures { NoTitle = 1 }

/// <summary>Inert: windows have no pixels here.</summary>
public class Window : Java.Lang.Object
{
    internal Window() { }
    public virtual void SetSoftInputMode(SoftInput mode) { }
    public virtual void SetBackgroundDrawableResource(int resId) { }
}

public interface IWindowManager : IJavaObject { Display DefaultDisplay { get; } }
internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager { public Display DefaultDisplay { get; } = new Display(); }

public class Display : Java.Lang.Object
{
    /// <summary>
    /// Every display reports 720 by 1280 here, whatever the device, unlike Android, which reports
    /// the real display size.
    /// </summary>
    public void GetSize(Graphics.Point outSize) { outSize.X = 720; outSize.Y = 1280; }
}

public interface IMenuItem : IJavaObject
{
    int ItemId { get; }
    Java.Lang.ICharSequence TitleFormatted { get; }
    string Title { get; }
    IMenuItem SetTitle(string title);
    bool IsVisible { get; }
    IMenuItem SetVisible(bool visible);
    bool IsEnabled { get; }
    IMenuItem SetEnabled(bool enabled);
    bool IsChecked { get; }
    IMenuItem SetChecked(bool @checked);
    bool IsCheckable { get; }
}

public interface IMenu : IJavaObject
{
    IMenuItem FindItem(int id);
    IMenuItem GetItem(int index);
    int Size();
}
