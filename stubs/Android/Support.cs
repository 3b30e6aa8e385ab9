// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// the support library's fragments (Android.Support.V4.App) and NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App;

using View = Android.Views.View;

public class FragmentActivity : Android.App.Activity
{
    FragmentManager _fm;
    public FragmentActivity() { }
    protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public virtual FragmentManager SupportFragmentManager => _fm ??= new FragmentManager(this);
    internal FragmentManager Fm => SupportFragmentManager;

    internal override void PerformCreate(Bundle b) { base.PerformCreate(b); Fm.Dispatch(FragmentManager.Created); }
    internal override void PerformStart() { base.PerformStart(); Fm.ExecPending(); Fm.Dispatch(FragmentManager.Started); }
    internal override void PerformResume() { base.PerformResume(); Fm.Dispatch(FragmentManager.Resumed); }
    internal override void PerformPause() { Fm.Dispatch(FragmentManager.Started); base.PerformPause(); }
    internal override void PerformStop() { Fm.Dispatch(FragmentManager.ActivityCreated); base.PerformStop(); }
    internal override void PerformDestroy() { Fm.Dispatch(FragmentManager.Initializing); base.PerformDestroy(); }

    // A fragment's request carries the fragment's index in its upper 16 bits (as the support library does).
    protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
    {
        int index = requestCode >> 16;
        if (index != 0) { Fm.ByIndex(index - 1)?.OnActivityResult(requestCode & 0xffff, (int)resultCode, data); return; }
        base.OnActivityResult(requestCode, resultCode, data);
    }
    /// <summary>
    /// A requestCode with bits above the lowest 16 is masked here, whereas the support library
    /// throws IllegalArgumentException for it.
    /// </summary>
    internal void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode) =>
        StartActivityForResult(intent, requestCode == -1 ? -1 : ((fragment.Index + 1) << 16) + (requestCode & 0xffff));
}

/// <summary>Fragments follow their activity's state (created, started, resumed...); transactions run after the current UI work.</summary>
public class FragmentManager : Java.Lang.Object
{
    internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;
    readonly FragmentActivity _activity;
    readonly List<Fragment> _all = new(), _added = new List<Fragment>();
    readonly List<FragmentTransaction> _pending = new();
    int _state;
    internal FragmentManager(FragmentActivity activity) { _activity = activity; }

    public virtual FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    public virtual Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.Id == id);
    public virtual Fragment FindFragmentByTag(string tag) => tag == null ? null : _added.LastOrDefault(f => f.Tag == tag);
    internal IList<Fragment> Added => _added.ToList();
    internal Fragment ByIndex(int index) => index >= 0 && index < _all.Count ? _all[index] : null;

    internal void Enqueue(FragmentTransaction t) { _pending.Add(t); Ui.Post(ExecPending); }
    internal void ExecPending() { while (_pending.Count > 0) { var t = _pending[0]; _pending.RemoveAt(0); t.Run(); } }
    internal void Dispatch(int state) { _state = state; foreach (var f in _added.ToList()) MoveTo(f, state); }

    void Register(Fragment f)
    {
        if (f.Index < 0) { f.Index = _all.Count; _all.Add(f); }
        f.Manager = this;
        if (!_added.Contains(f)) _added.Add(f);
    }
    internal void Add(Fragment f, int containerId, string tag)
    {
        f.ContainerId = containerId; if (containerId != 0) f.Id = containerId; if (tag != null) f.Tag = tag;
        Register(f);
        MoveTo(f, _state);
    }
    internal void Remove(Fragment f) { MoveTo(f, Initializing); _added.Remove(f); }

    /// <summary>A &lt;fragment&gt; in a layout: the fragment is created and its view made at once, as the inflater needs it.</summary>
    internal View InflateFromLayout(Type type, int id, string tag, ViewGroup parent)
    {
        var f = (id != View.NoId ? FindFragmentById(id) : null) ?? FindFragmentByTag(tag) ?? (Fragment)Inflater.Create(type);
        f.FromLayout = true; f.Id = id != View.NoId ? id : parent?.Id ?? 0; f.Tag = tag;
        Register(f);
        MoveTo(f, Created);
        if (!f.ViewCreated) CreateView(f, parent);
        if (f.View == null) throw new Java.Lang.IllegalStateException("Fragment " + type.Name + " did not create a view.");
        if (f.View.Id == View.NoId && id != View.NoId) f.View.Id = id;
        return f.View;
    }

    void CreateView(Fragment f, ViewGroup container)
    {
        f.ViewCreated = true;
        var inflater = LayoutInflater.From(_activity);
        if (f is DialogFragment df && !f.FromLayout)
        {
            var v = f.OnCreateView(inflater, null, null);
            df.Dialog = df.OnCreateDialog(null);
            if (v != null) df.Dialog.SetContentView(v);
            df.Hook();
            f.View = v;
        }
        else
        {
            var v = f.OnCreateView(inflater, container, null);
            if (v != null && container != null && !f.FromLayout && v.ParentGroup == null) container.AddView(v);
            f.View = v;
        }
        if (f.View != null) f.OnViewCreated(f.View, null);
        f.AfterViewCreated();
    }

    internal void MoveTo(Fragment f, int target)
    {
        while (f.State < target)
            switch (f.State)
            {
                // Every lifecycle call here gets a null saved state, unlike the support library,
                // which hands a recreated fragment its saved Bundle.
                case Initializing: f.Activity = _activity; f.OnAttach((Context)_activity); f.OnCreate(null); f.State = Created; break;
                case Created:
                    if (!f.ViewCreated)
                    {
                        var container = f.ContainerId != 0 ? _activity.FindViewById(f.ContainerId) as ViewGroup : null;
                        if (container == null && f.ContainerId != 0) AndroidHost.WriteLog("E", "FragmentManager", "No view found for id " + ResTable.IdLabel(f.ContainerId) + " for fragment " + f.GetType().Name);
                        CreateView(f, container);
                    }
                    f.OnActivityCreated(null); f.State = ActivityCreated; break;
                case ActivityCreated: f.OnStart(); (f as DialogFragment)?.Dialog?.Show(); f.State = Started; break;
                case Started: f.OnResume(); f.State = Resumed; break;
            }
        while (f.State > target)
            switch (f.State)
            {
                case Resumed: f.OnPause(); f.State = Started; break;
                case Started: f.OnStop(); (f as DialogFragment)?.Dialog?.Hide(); f.State = ActivityCreated; break;
                case ActivityCreated:
                    f.OnDestroyView();
                    if (f is DialogFragment d && d.Dialog != null) { d.Dialog.DismissQuietly(); d.Dialog = null; }
                    else if (f.View != null && !f.FromLayout) f.View.ParentGroup?.RemoveView(f.View);
                    f.View = null; f.ViewCreated = false; f.State = Created; break;
                case Created: f.OnDestroy(); f.OnDetach(); f.Activity = null; f.State = Initializing; break;
            }
    }
}

public class FragmentTransaction : Java.Lang.Object
{
    readonly FragmentManager _fm;
    readonly List<Action> _ops = new();
    internal FragmentTransaction(FragmentManager fm) { _fm = fm; }
    FragmentTransaction Op(Action a) { _ops.Add(a); return this; }
    public virtual FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
    public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(() => _fm.Add(fragment, containerViewId, tag));
    public virtual FragmentTransaction Add(Fragment fragment, string tag) => Op(() => _fm.Add(fragment, 0, tag));
    public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(() =>
    {
        foreach (var f in _fm.Added.Where(f => f.ContainerId == containerViewId && f != fragment)) _fm.Remove(f);
        _fm.Add(fragment, containerViewId, null);
    });
    public virtual FragmentTransaction Remove(Fragment fragment) => Op(() => _fm.Remove(fragment));
    /// <summary>
    /// A transaction can be committed more than once here, whereas the support library throws
    /// IllegalStateException on a second commit.
    /// </summary>
    public virtual int Commit() { _fm.Enqueue(this); return -1; }
    internal void Run() { foreach (var op in _ops) op(); }
}

public class Fragment : Java.Lang.Object
{
    internal int State, Index = -1, ContainerId;
    internal bool FromLayout, ViewCreated;
    internal FragmentManager Manager;
    public Fragment() { }
    protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

    public FragmentActivity Activity { get; internal set; }
    public Context Context => Activity;
    public Bundle Arguments { get; set; }
    public bool RetainInstance { get; set; }
    public View View { get; internal set; }
    public int Id { get; internal set; }
    public string Tag { get; internal set; }
    public FragmentManager FragmentManager => Manager;

    public virtual void OnAttach(Android.App.Activity activity) { }
    public virtual void OnAttach(Context context) { if (context is Android.App.Activity a) OnAttach(a); }
    public virtual void OnCreate(Bundle savedInstanceState) { }
    public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
    public virtual void OnActivityCreated(Bundle savedInstanceState) { }
    public virtual void OnStart() { }
    public virtual void OnResume() { }
    public virtual void OnPause() { }
    public virtual void OnStop() { }
    public virtual void OnDestroyView() { }
    public virtual void OnDestroy() { }
    public virtual void OnDetach() { }
    public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
    internal virtual void AfterViewCreated() { }

    /// <summary>
    /// Both methods dereference Activity, so an unattached fragment fails with
    /// NullReferenceException, whereas the support library throws IllegalStateException saying the
    /// fragment is not attached to an activity.
    /// </summary>
    public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    public virtual void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityFromFragment(this, intent, requestCode);
}

public class ListFragment : Fragment
{
    ListView _list;
    IListAdapter _adapter;
    public ListFragment() { }
    public IListAdapter ListAdapter { get => _adapter; set { _adapter = value; if (View != null) EnsureList().Adapter = value; } }
    public ListView ListView => EnsureList();
    public virtual void OnListItemClick(ListView l, View v, int position, long id) { }
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var root = new FrameLayout(Context);
        root.AddView(new ListView(Context) { Id = Android.Resource.Id.List });
        root.AddView(new TextView(Context) { Id = Android.Resource.Id.Empty, Visibility = ViewStates.Gone });
        return root;
    }
    internal override void AfterViewCreated() => EnsureList();
    public override void OnDestroyView() { _list = null; base.OnDestroyView(); }
    ListView EnsureList()
    {
        if (_list != null) return _list;
        if (View == null) throw new Java.Lang.IllegalStateException("Content view not yet created");
        _list = View as ListView ?? View.FindViewById(Android.Resource.Id.List) as ListView
            ?? throw new Java.Lang.IllegalStateException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
        var l = _list;
        l.ItemClick += (s, e) => OnListItemClick(l, e.View, e.Position, e.Id);
        if (View.FindViewById(Android.Resource.Id.Empty) is View empty) l.EmptyView = empty;
        if (_adapter != null) l.Adapter = _adapter;
        return l;
    }
}

public class DialogFragment : Fragment
{
    bool _dismissed;
    public DialogFragment() { }
    public Android.App.Dialog Dialog { get; internal set; }
    public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);
    public virtual void Show(FragmentManager manager, string tag) { _dismissed = false; manager.BeginTransaction().Add(this, tag).Commit(); }
    public virtual void Dismiss()
    {
        if (_dismissed) return;
        _dismissed = true;
        Dialog?.Dismiss();
        Manager?.BeginTransaction().Remove(this).Commit();
    }
    internal void Hook() => Dialog.Dismissed += (s, e) => Dismiss();
}

public class NotificationCompat : Java.Lang.Object
{
    public class Builder : Java.Lang.Object
    {
        readonly Android.App.Notification _n = new Android.App.Notification();
        public Builder(Context context) { }
        public virtual Builder SetContentTitle(string title) { _n.Title = title; return this; }
        public virtual Builder SetContentText(string text) { _n.Text = text; return this; }
        public virtual Builder SetTicker(string tickerText) { _n.Ticker = tickerText; return this; }
        public virtual Builder SetSmallIcon(int icon) { _n.Icon = icon; return this; }
        /// <summary>
        /// The large icon, sound, vibration, lights and priority setters ignore their arguments,
        /// unlike NotificationCompat, which stores them in the notification.
        /// </summary>
        public virtual Builder SetLargeIcon(Graphics.Bitmap icon) => this;
        public virtual Builder SetContentIntent(Android.App.PendingIntent intent) { _n.ContentIntent = intent; return this; }
        public virtual Builder SetAutoCancel(bool autoCancel) { _n.Flags = autoCancel ? _n.Flags | Android.App.NotificationFlags.AutoCancel : _n.Flags & ~Android.App.NotificationFlags.AutoCancel; return this; }
        public virtual Builder SetDefaults(int defaults) { _n.Defaults = (Android.App.NotificationDefaults)defaults; return this; }
        public virtual Builder SetSound(Net.Uri sound) => this;
        public virtual Builder SetVibrate(long[] pattern) => this;
        public virtual Builder SetLights(int argb, int onMs, int offMs) => this;
        public virtual Builder SetPriority(int pri) => this;
        /// <summary>
        /// Each call returns the one notification the builder holds, so setter calls made later
        /// change notifications already built, whereas NotificationCompat builds a new one on each
        /// call.
        /// </summary>
        public virtual Android.App.Notification Build() => _n;
    }
}
