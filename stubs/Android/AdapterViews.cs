// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Android.Widget adapter views (ListView, GridView, Spinner) and adapters. Rows are asked of the
// adapter (Count, GetView) when the screen is rendered, and become the adapter view's children.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget;

public interface IAdapter : IJavaObject
{
    int Count { get; }
    bool HasStableIds { get; }
    bool IsEmpty { get; }
    int ViewTypeCount { get; }
    Java.Lang.Object GetItem(int position);
    long GetItemId(int position);
    int GetItemViewType(int position);
    View GetView(int position, View convertView, ViewGroup parent);
    void RegisterDataSetObserver(DataSetObserver observer);
    void UnregisterDataSetObserver(DataSetObserver observer);
}
public interface IListAdapter : IAdapter { bool AreAllItemsEnabled(); bool IsEnabled(int position); }
public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }

public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

public abstract class AdapterView : ViewGroup
{
    public const int InvalidPosition = -1;
    /// <summary>The rows must be asked for again (adapter set or its data changed).</summary>
    internal bool Dirty = true;
    IAdapter _observed;
    Observer _observer;
    View _emptyView;

    public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    internal abstract IAdapter RawAdapter { get; }
    internal void Observe(IAdapter adapter)
    {
        if (_observed != null) _observed.UnregisterDataSetObserver(_observer);
        _observed = adapter;
        adapter?.RegisterDataSetObserver(_observer ??= new Observer(this));
        DataChanged();
    }
    internal virtual void DataChanged() { Dirty = true; UpdateEmptyStatus(); }
    sealed class Observer : DataSetObserver
    {
        readonly AdapterView _v;
        public Observer(AdapterView v) { _v = v; }
        public override void OnChanged() => _v.DataChanged();
        public override void OnInvalidated() => _v.DataChanged();
    }

    public View EmptyView { get => _emptyView; set { _emptyView = value; UpdateEmptyStatus(); } }
    void UpdateEmptyStatus()
    {
        if (_emptyView == null) return;
        bool empty = RawAdapter == null || RawAdapter.IsEmpty;
        _emptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
        Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
    }

    public event EventHandler<ItemClickEventArgs> ItemClick;
    public event EventHandler<ItemSelectedEventArgs> ItemSelected;

    public virtual int Count => RawAdapter?.Count ?? 0;
    public virtual int SelectedItemPosition => InvalidPosition;
    public virtual Java.Lang.Object SelectedItem => RawAdapter == null || SelectedItemPosition < 0 ? null : RawAdapter.GetItem(SelectedItemPosition);
    public virtual View SelectedView => null;
    /// <summary>
    /// This does nothing, and ListView and GridView don't override it, so a selection set on them
    /// is ignored. Android's ListView selects the position and scrolls to it.
    /// </summary>
    public virtual void SetSelection(int position) { }

    public virtual bool PerformItemClick(View view, int position, long id)
    {
        if (ItemClick == null) return false;
        ItemClick(this, new ItemClickEventArgs(this, view, position, id));
        return true;
    }
    internal void RaiseItemSelected(View view, int position, long id) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));

    /// <summary>Asks the adapter for the rows (as a layout pass does after the data changed).</summary>
    internal virtual void Render()
    {
        Dirty = false;
        RemoveAllViews();
        var a = RawAdapter;
        // This asks the adapter for every row at once and always passes a null convertView.
        // Android creates only the visible rows and hands back recycled views for reuse.
        if (a != null) for (int i = 0; i < a.Count; i++) AddView(a.GetView(i, null, this) ?? new View(Context));
    }
    internal virtual int RowPosition(View row) => IndexOfChild(row);
    internal virtual long RowId(int position) => RawAdapter == null ? -1 : RawAdapter.GetItemId(position);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
        public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
    }
    public class ItemSelectedEventArgs : EventArgs
    {
        public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
        public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
    }
}

public abstract class AbsListView : AdapterView
{
    IListAdapter _adapter;
    readonly HashSet<int> _checked = new();
    public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        // Any value that starts with "multipleChoice" is taken as Multiple here, including
        // "multipleChoiceModal". Android keeps that as a separate modal multiple-choice mode.
        if (attrs is XmlAttributeSet x && x.Get("choiceMode") is string cm) ChoiceMode = cm == "singleChoice" ? ChoiceMode.Single : cm.StartsWith("multipleChoice") ? ChoiceMode.Multiple : ChoiceMode.None;
    }
    protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    internal override IAdapter RawAdapter => _adapter;
    public virtual IListAdapter Adapter { get => _adapter; set { _adapter = value; _checked.Clear(); Observe(value); } }
    public virtual ChoiceMode ChoiceMode { get; set; }
    /// <summary>Marks a row checked (single choice: the only one); checkable row views show it.</summary>
    public virtual void SetItemChecked(int position, bool value)
    {
        if (ChoiceMode == ChoiceMode.None) return;
        if (ChoiceMode == ChoiceMode.Single && value) _checked.Clear();
        if (value) _checked.Add(position); else _checked.Remove(position);
        ApplyChecks();
    }
    internal void ApplyChecks()
    {
        if (ChoiceMode == ChoiceMode.None) return;
        for (int i = 0; i < ChildCount; i++) if (GetChildAt(i) is ICheckable c) c.Checked = _checked.Contains(i);
    }
    internal override void Render() { base.Render(); ApplyChecks(); }
    public override bool PerformItemClick(View view, int position, long id)
    {
        bool handled = ChoiceMode != ChoiceMode.None;
        if (handled) SetItemChecked(position, ChoiceMode == ChoiceMode.Single || !_checked.Contains(position));
        return base.PerformItemClick(view, position, id) || handled;
    }
}

/// <summary>Rows are the header views, then the adapter's rows; positions count the headers.</summary>
public class ListView : AbsListView
{
    readonly List<View> _headers = new();
    public ListView(Context context) : this(context, null) { }
    public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public int HeaderViewsCount => _headers.Count;
    public virtual void AddHeaderView(View v) { _headers.Add(v); DataChanged(); }
    public virtual bool RemoveHeaderView(View v) { bool r = _headers.Remove(v); if (r) DataChanged(); return r; }
    public override int Count => _headers.Count + (Adapter?.Count ?? 0);
    internal override long RowId(int position) => position < _headers.Count ? -1 : base.RowId(position - _headers.Count);
    internal override void Render()
    {
        Dirty = false;
        RemoveAllViews();
        foreach (var h in _headers) AddView(h);
        var a = Adapter;
        if (a != null) for (int i = 0; i < a.Count; i++) AddView(a.GetView(i, null, this) ?? new View(Context));
        ApplyChecks();
    }
    /// <summary>Whether the row at this position is a header rather than an adapter row.</summary>
    internal bool IsFixedRow(int position) => position < _headers.Count;
}

public class GridView : AbsListView { public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { } }

/// <summary>Shows the selected item's view; ItemSelected fires after the selection changes (posted, as after a layout pass).</summary>
public class Spinner : AdapterView
{
    ISpinnerAdapter _adapter;
    int _selected = InvalidPosition, _notified = InvalidPosition;
    bool _checkPosted;
    public Spinner(Context context) : this(context, null) { }
    public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    internal override IAdapter RawAdapter => _adapter;
    public virtual ISpinnerAdapter Adapter { get => _adapter; set { _adapter = value; _selected = _notified = InvalidPosition; Observe(value); } }
    public override int SelectedItemPosition => _selected;
    public override View SelectedView { get { if (Dirty) Render(); return ChildCount > 0 ? GetChildAt(0) : null; } }
    public override void SetSelection(int position)
    {
        if (_adapter == null || position < 0 || position >= _adapter.Count) return;
        if (position != _selected) { _selected = position; Dirty = true; }
        ScheduleCheck();
    }
    /// <summary>The drop-down rows, as GetDropDownView renders them (not children of the spinner).</summary>
    internal List<View> DropDownRows = new();

    internal override void DataChanged()
    {
        base.DataChanged();
        int n = _adapter?.Count ?? 0;
        _selected = n == 0 ? InvalidPosition : Math.Min(Math.Max(_selected, 0), n - 1);
        ScheduleCheck();
    }
    void ScheduleCheck()
    {
        if (_checkPosted) return;
        _checkPosted = true;
        Ui.Post(CheckSelectionChanged);
    }
    /// <summary>Fires ItemSelected when the selection differs from the last one notified.</summary>
    internal void CheckSelectionChanged()
    {
        _checkPosted = false;
        if (_selected == _notified) return;
        _notified = _selected;
        // When the selection drops to InvalidPosition, no event fires here. Android reports that
        // case through OnNothingSelected.
        if (_selected >= 0) RaiseItemSelected(SelectedView, _selected, _adapter.GetItemId(_selected));
    }
    internal override void Render()
    {
        Dirty = false;
        RemoveAllViews();
        DropDownRows = new List<View>();
        if (_adapter == null) return;
        if (_selected >= 0 && _selected < _adapter.Count) AddView(_adapter.GetView(_selected, null, this) ?? new View(Context));
        // Drop-down rows for every item are built on each render. Android builds them only when
        // the drop-down opens.
        for (int i = 0; i < _adapter.Count; i++) DropDownRows.Add(_adapter.GetDropDownView(i, null, this));
    }
    internal override int RowPosition(View row) => _selected;
}

public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
{
    readonly List<DataSetObserver> _observers = new();
    public BaseAdapter() { }
    protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }
    public abstract int Count { get; }
    public virtual bool HasStableIds => false;
    public virtual bool IsEmpty => Count == 0;
    public virtual int ViewTypeCount => 1;
    public abstract Java.Lang.Object GetItem(int position);
    public abstract long GetItemId(int position);
    public virtual int GetItemViewType(int position) => 0;
    public abstract View GetView(int position, View convertView, ViewGroup parent);
    public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
    public virtual bool AreAllItemsEnabled() => true;
    public virtual bool IsEnabled(int position) => true;
    public virtual void NotifyDataSetChanged() { foreach (var o in _observers.ToList()) o.OnChanged(); }
    public virtual void RegisterDataSetObserver(DataSetObserver observer) { if (!_observers.Contains(observer)) _observers.Add(observer); }
    public virtual void UnregisterDataSetObserver(DataSetObserver observer) => _observers.Remove(observer);
}

public abstract class BaseAdapter<T> : BaseAdapter
{
    public BaseAdapter() { }
    protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public abstract T this[int position] { get; }
    public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
}

/// <summary>Rows from a layout (app or framework) whose TextView shows each item's ToString().</summary>
public class ArrayAdapter : BaseAdapter
{
    readonly List<object> _objects = new();
    readonly int _resource, _fieldId;
    int _dropDownResource;

    internal ArrayAdapter(Context context, int resource, int textViewResourceId) { Context = context; _resource = _dropDownResource = resource; _fieldId = textViewResourceId; }
    public Context Context { get; }
    internal virtual int ItemCount => _objects.Count;
    internal virtual object ItemAt(int position) => _objects[position];

    public override int Count => ItemCount;
    public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(ItemAt(position));
    public override long GetItemId(int position) => position;
    public override View GetView(int position, View convertView, ViewGroup parent) => ViewFromResource(position, convertView, parent, _resource);
    public override View GetDropDownView(int position, View convertView, ViewGroup parent) => ViewFromResource(position, convertView, parent, _dropDownResource);
    public virtual void SetDropDownViewResource(int resource) => _dropDownResource = resource;

    View ViewFromResource(int position, View convertView, ViewGroup parent, int resource)
    {
        var view = convertView ?? Inflater.Inflate(Context, resource, parent, false);
        // With no field id, this falls back to the first TextView inside the inflated layout.
        // Android requires the whole row view to be a TextView and throws IllegalStateException
        // otherwise.
        var text = _fieldId == 0 ? view as TextView ?? view.Walk().OfType<TextView>().FirstOrDefault() : view.FindViewById<TextView>(_fieldId);
        if (text == null) throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
        text.Text = ItemAt(position)?.ToString();
        return view;
    }

    public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
    {
        var a = new ArrayAdapter(context, textViewResId, 0);
        // A string array that can't be found gives an empty adapter here. Android's resource
        // lookup throws Resources.NotFoundException instead.
        a._objects.AddRange((ResTable.StringArray(textArrayResId) ?? new string[0]).Select(s => new Java.Lang.String(s)));
        return a;
    }
}

/// <summary>Keeps the caller's list (Add/Clear change it, as on Android).</summary>
public class ArrayAdapter<T> : ArrayAdapter
{
    readonly IList<T> _list;
    public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, 0, objects) { }
    public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId) { _list = objects ?? new List<T>(); }

    internal override int ItemCount => _list.Count;
    internal override object ItemAt(int position) => _list[position];
    public new T GetItem(int position) => _list[position];
    public int GetPosition(T item) => _list.IndexOf(item);
    public void Add(T @object) { _list.Add(@object); NotifyDataSetChanged(); }
    public void Clear() { _list.Clear(); NotifyDataSetChanged(); }
}
