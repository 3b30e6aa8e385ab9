// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Android.App (activities, the application, services, dialogs, alarms, notifications, pending intents).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App;

public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

internal enum LifeState { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

public class Activity : ContextWrapper
{
    internal LifeState State;
    internal Activity Caller;
    internal int RequestCode = -1;
    internal Result ResultCodeValue = Result.Canceled;
    internal Intent ResultDataValue;
    internal readonly List<(int request, Result result, Intent data)> PendingResults = new List<(int, Result, Intent)>();
    internal readonly Dictionary<int, Dialog> ManagedDialogs = new();
    internal bool WindowShown;
    FrameLayout _content;
    string _title;

    public Activity() { }
    protected Activity(IntPtr javaReference, JniHandleOwnership transfer) { }

    /// <summary>The window's content frame (android.R.id.content); SetContentView fills it.</summary>
    internal FrameLayout ContentFrame => _content ??= new FrameLayout(this) { Id = Android.Resource.Id.Content };

    public virtual Intent Intent { get; set; }
    public string Title { get => _title ?? ActivityInfo.Label(GetType()); set => _title = value; }
    public virtual Window Window { get; } = new Window();
    public Application Application => AndroidHost.Application;
    public bool IsFinishing { get; internal set; }
    public LayoutInflater LayoutInflater => LayoutInflater.From(this);

    public virtual void SetContentView(int layoutResID) { ContentFrame.RemoveAllViews(); Inflater.Inflate(this, layoutResID, ContentFrame, true); }
    public virtual void SetContentView(View view) { ContentFrame.RemoveAllViews(); ContentFrame.AddView(view); }
    public virtual View FindViewById(int id) => ContentFrame.FindViewById(id);
    public T FindViewById<T>(int id) where T : View => View.Cast<T>(FindViewById(id), id);

    protected virtual void OnCreate(Bundle savedInstanceState) { }
    protected virtual void OnStart() { }
    protected virtual void OnRestart() { }
    protected virtual void OnResume() { }
    protected virtual void OnPause() { }
    protected virtual void OnStop() { }
    protected virtual void OnDestroy() { }
    protected virtual void OnNewIntent(Intent intent) { }
    protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    public virtual void OnBackPressed() => Finish();

    internal virtual void PerformCreate(Bundle b) { State = LifeState.Created; OnCreate(b); }
    internal virtual void PerformStart() { State = LifeState.Started; OnStart(); }
    internal void PerformRestart() => OnRestart();
    internal virtual void PerformResume()
    {
        State = LifeState.Resumed; OnResume();
        if (!WindowShown) { WindowShown = true; ContentFrame.DispatchAttach(); }
    }
    internal virtual void PerformPause() { State = LifeState.Paused; OnPause(); }
    internal virtual void PerformStop() { State = LifeState.Stopped; OnStop(); }
    internal virtual void PerformDestroy()
    {
        State = LifeState.Destroyed;
        foreach (var d in AndroidHost.OpenDialogsOf(this)) d.DismissQuietly();
        OnDestroy();
        ContentFrame.DispatchDetach();
    }
    internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    internal void DeliverResult(int request, Result result, Intent data) => OnActivityResult(request, result, data);

    public virtual void Finish()
    {
        if (IsFinishing) return;
        IsFinishing = true;
        Ui.Post(() => Activities.FinishNow(this));
    }
    public virtual void FinishActivity(int requestCode) => Activities.FinishChildren(this, requestCode);
    public void SetResult(Result resultCode) { ResultCodeValue = resultCode; ResultDataValue = null; }
    public void SetResult(Result resultCode, Intent data) { ResultCodeValue = resultCode; ResultDataValue = data; }
    public override void StartActivity(Intent intent) => Activities.Start(intent, this, -1);
    public virtual void StartActivityForResult(Intent intent, int requestCode) => Activities.Start(intent, this, requestCode);
    public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);
    public void RunOnUiThread(Action action) => Ui.Run(action);
    public virtual ISharedPreferences GetPreferences(FileCreationMode mode) => SharedPrefs.Get(GetType().Name);

    // Managed dialogs: created once per id by OnCreateDialog, kept until RemoveDialog.
    public void ShowDialog(int id) => ShowDialog(id, null);
    public bool ShowDialog(int id, Bundle args)
    {
        if (!ManagedDialogs.TryGetValue(id, out var d))
        {
            d = OnCreateDialog(id, args);
            if (d == null) { AndroidHost.WriteLog("W", "Activity", GetType().Name + ".OnCreateDialog(" + id + ") returned null"); return false; }
            d.OwnerActivity = this;
            ManagedDialogs[id] = d;
        }
        d.Show();
        return true;
    }
    protected virtual Dialog OnCreateDialog(int id) => null;
    protected virtual Dialog OnCreateDialog(int id, Bundle args) => OnCreateDialog(id);
    public void DismissDialog(int id)
    {
        if (!ManagedDialogs.TryGetValue(id, out var d)) throw new Java.Lang.IllegalArgumentException("no dialog with id " + id + " was ever shown via Activity#showDialog");
        d.Dismiss();
    }
    public void RemoveDialog(int id)
    {
        if (ManagedDialogs.TryGetValue(id, out var d)) { if (d.IsShowing) d.Dismiss(); ManagedDialogs.Remove(id); }
    }
}

public class Application : ContextWrapper
{
    public Application() { }
    protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }
    public virtual void OnCreate() { }
    public static Android.Content.Context Context => AndroidHost.Application;
}

public abstract class Service : ContextWrapper
{
    public Service() { }
    protected Service(IntPtr javaReference, JniHandleOwnership transfer) { }
    public virtual void OnCreate() { }
    internal virtual void OnStartCommand(Intent intent) { }
    public virtual void OnDestroy() { }
    public void StopSelf() => Services.StopSelf(this);
}

/// <summary>Intents are handled one at a time on the service's worker thread; the service stops when its queue is empty.</summary>
public abstract class IntentService : Service
{
    public IntentService() { }
    /// <summary>
    /// The name is ignored here. Android uses it to name the service's worker thread.
    /// </summary>
    public IntentService(string name) { }
    protected IntentService(IntPtr javaReference, JniHandleOwnership transfer) { }
    protected abstract void OnHandleIntent(Intent intent);
    internal override void OnStartCommand(Intent intent) => Services.Enqueue(this, intent);
    internal void Handle(Intent intent) => OnHandleIntent(intent);
}

public class Dialog : Java.Lang.Object, IDialogInterface
{
    bool _created;
    IDialogInterfaceOnCancelListener _onCancel;
    internal readonly FrameLayout ContentRoot;
    internal string TitleText;
    internal bool Cancelable = true, Hidden;
    internal event EventHandler Dismissed, Cancelled;

    public Dialog(Context context) : this(context, 0) { }
    /// <summary>
    /// themeResId is ignored here. Android applies it as the dialog's theme.
    /// </summary>
    public Dialog(Context context, int themeResId) { Context = context; ContentRoot = new FrameLayout(context) { Id = Android.Resource.Id.Content }; }

    public Context Context { get; }
    public Activity OwnerActivity { get; set; }
    public virtual Window Window { get; } = new Window();
    public virtual LayoutInflater LayoutInflater => LayoutInflater.From(Context);
    public bool IsShowing { get; private set; }
    public virtual void SetTitle(string title) => TitleText = title;
    public virtual void SetTitle(int titleId) => TitleText = ResTable.String(titleId);
    public virtual void SetContentView(int layoutResID) { ContentRoot.RemoveAllViews(); Inflater.Inflate(Context, layoutResID, ContentRoot, true); }
    public virtual void SetContentView(View view) { ContentRoot.RemoveAllViews(); ContentRoot.AddView(view); }
    public virtual void AddContentView(View view, ViewGroup.LayoutParams @params) => ContentRoot.AddView(view, @params);
    public virtual View FindViewById(int id) => ContentRoot.FindViewById(id);
    public T FindViewById<T>(int id) where T : View => View.Cast<T>(FindViewById(id), id);
    /// <summary>
    /// This always returns true and ignores the feature. Android returns whether the feature is
    /// supported.
    /// </summary>
    public bool RequestWindowFeature(int featureId) => true;
    public virtual void SetCancelable(bool flag) => Cancelable = flag;
    public virtual void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => _onCancel = listener;

    protected virtual void OnCreate(Bundle savedInstanceState) { }
    internal void OnBackPressed() { if (Cancelable) Cancel(); }

    /// <summary>Shown = open on top of its activity until dismissed (AndroidHost.OpenDialog).</summary>
    public virtual void Show()
    {
        Hidden = false;
        if (IsShowing) return;
        if (!_created) { _created = true; OnCreate(null); }
        IsShowing = true;
        AndroidHost.DialogShown(this);
        ContentRoot.DispatchAttach();
    }
    internal void Hide() { if (IsShowing) Hidden = true; }
    public virtual void Dismiss()
    {
        if (!IsShowing) return;
        DismissQuietly();
        Dismissed?.Invoke(this, EventArgs.Empty);
    }
    internal void DismissQuietly()
    {
        if (!IsShowing) return;
        IsShowing = false;
        AndroidHost.DialogGone(this);
        ContentRoot.DispatchDetach();
    }
    public virtual void Cancel()
    {
        Cancelled?.Invoke(this, EventArgs.Empty);
        _onCancel?.OnCancel(this);
        Dismiss();
    }
}

public class AlertDialog : Dialog
{
    internal string Message;
    internal string[] Items;
    internal EventHandler<DialogClickEventArgs> ItemsHandler;
    internal View CustomView;
    internal bool NegativeCancels;
    internal readonly SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener)> Buttons
        = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

    protected AlertDialog(Context context) : base(context) { }
    internal void SetView(View view) { CustomView = view; ContentRoot.RemoveAllViews(); if (view != null) ContentRoot.AddView(view); }

    /// <summary>A button is pressed: its handler runs, then the dialog goes away.</summary>
    internal void Press(int which)
    {
        if (!Buttons.TryGetValue(which, out var b)) throw new HostException("the dialog has no " + DialogButton.Name(which) + " button");
        if (which == DialogButton.Negative && NegativeCancels) { Cancel(); return; }
        b.handler?.Invoke(this, new DialogClickEventArgs(which));
        b.listener?.OnClick(this, which);
        Dismiss();
    }
    internal void PressItem(int index)
    {
        if (Items == null || index < 0 || index >= Items.Length) throw new HostException("the dialog has no item " + index);
        ItemsHandler?.Invoke(this, new DialogClickEventArgs(index));
        Dismiss();
    }

    public class Builder : Java.Lang.Object
    {
        readonly Context _context;
        string _title, _message; string[] _items; bool _cancelable = true;
        EventHandler<DialogClickEventArgs> _itemsHandler;
        View _view;
        readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)> _buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)>();

        public Builder(Context context) { _context = context; }
        public virtual Builder SetTitle(string title) { _title = title; return this; }
        public virtual Builder SetTitle(int titleId) { _title = ResTable.String(titleId); return this; }
        public virtual Builder SetMessage(string message) { _message = message; return this; }
        public virtual Builder SetMessage(int messageId) { _message = ResTable.String(messageId); return this; }
        public virtual Builder SetView(View view) { _view = view; return this; }
        public virtual Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }
        public virtual Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { _items = items; _itemsHandler = handler; return this; }

        Builder B(int which, string text, EventHandler<DialogClickEventArgs> h, IDialogInterfaceOnClickListener l) { _buttons[which] = (text, h, l); return this; }
        public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => B(DialogButton.Positive, text, handler, null);
        public virtual Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => B(DialogButton.Positive, ResTable.String(textId), handler, null);
        public virtual Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) => B(DialogButton.Positive, ResTable.String(textId), null, listener);
        public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => B(DialogButton.Negative, text, handler, null);
        public virtual Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => B(DialogButton.Negative, ResTable.String(textId), handler, null);
        public virtual Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => B(DialogButton.Neutral, text, handler, null);

        public virtual AlertDialog Create()
        {
            var d = new AlertDialog(_context) { TitleText = _title, Message = _message, Items = _items, ItemsHandler = _itemsHandler, Cancelable = _cancelable };
            foreach (var b in _buttons) d.Buttons[b.Key] = b.Value;
            if (_view != null) d.SetView(_view);
            return d;
        }
        public virtual AlertDialog Show() { var d = Create(); d.Show(); return d; }
    }
}

/// <summary>Which values of dialog buttons (DialogInterface.BUTTON_*).</summary>
internal static class DialogButton
{
    public const int Positive = -1, Negative = -2, Neutral = -3;
    internal static string Name(int which) => which == Positive ? "positive" : which == Negative ? "negative" : which == Neutral ? "neutral" : which.ToString();
}

public class DatePickerDialog : AlertDialog
{
    public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this(context, 0, callBack, year, monthOfYear, dayOfMonth) { }
    public DatePickerDialog(Context context, int themeResId, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
    {
        DatePicker = new DatePicker(context);
        DatePicker.Init(year, monthOfYear, dayOfMonth, null);
        SetView(DatePicker);
        Buttons[DialogButton.Positive] = (ResTable.String(Android.Resource.String.Ok), (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)), null);
        Buttons[DialogButton.Negative] = (ResTable.String(Android.Resource.String.Cancel), null, null);
        NegativeCancels = true;
    }
    public DatePicker DatePicker { get; }
    public class DateSetEventArgs : EventArgs
    {
        public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
        public int Year { get; } public int MonthOfYear { get; } public int DayOfMonth { get; }
        public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
    }
}

public class TimePickerDialog : AlertDialog
{
    public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
    {
        var picker = new TimePicker(context) { CurrentHour = hourOfDay, CurrentMinute = minute };
        picker.SetIs24HourView(is24HourView);
        SetView(picker);
        Buttons[DialogButton.Positive] = (ResTable.String(Android.Resource.String.Ok), (s, e) => listener?.OnTimeSet(picker, picker.CurrentHour, picker.CurrentMinute), null);
        Buttons[DialogButton.Negative] = (ResTable.String(Android.Resource.String.Cancel), null, null);
        NegativeCancels = true;
    }
    public interface IOnTimeSetListener : IJavaObject { void OnTimeSet(TimePicker view, int hourOfDay, int minute); }
}

[Flags] public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000 }

/// <summary>Kept by the host; equal when kind, request code and the intent's action, data, type and component match.</summary>
public sealed class PendingIntent : Java.Lang.Object
{
    internal enum Kind { Activity, Broadcast, Service }
    internal readonly Kind K;
    internal readonly int RequestCode;
    internal Intent Intent;
    internal readonly PendingIntentFlags Flags;
    internal bool Cancelled;
    PendingIntent(Kind k, int requestCode, Intent intent, PendingIntentFlags flags) { K = k; RequestCode = requestCode; Intent = intent; Flags = flags; }

    public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, requestCode, intent, flags);
    public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, requestCode, intent, flags);
    public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Service, requestCode, intent, flags);
    static PendingIntent Get(Kind k, int requestCode, Intent intent, PendingIntentFlags flags)
    {
        lock (AndroidHost.Sync)
        {
            var live = AndroidHost.State.PendingIntents;
            var existing = live.FirstOrDefault(p => p.K == k && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
            if ((flags & PendingIntentFlags.NoCreate) != 0) return existing;
            if (existing != null)
            {
                if ((flags & PendingIntentFlags.CancelCurrent) == 0)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0) existing.Intent = new Intent(intent);
                    return existing;
                }
                existing.Cancel();
            }
            var pi = new PendingIntent(k, requestCode, new Intent(intent), flags);
            live.Add(pi);
            return pi;
        }
    }
    public void Cancel() { lock (AndroidHost.Sync) { Cancelled = true; AndroidHost.State.PendingIntents.Remove(this); } }
    public void Send() => Perform();
    /// <summary>Does what the intent was kept for: starts the activity or service, or sends the broadcast.</summary>
    internal void Perform()
    {
        if (Cancelled) { AndroidHost.WriteLog("W", "PendingIntent", "canceled: " + Intent); return; }
        var i = new Intent(Intent);
        if (K == Kind.Activity) Activities.Start(i.AddFlags(ActivityFlags.NewTask), null, -1);
        else if (K == Kind.Broadcast) Broadcasts.Send(i, false);
        else Services.Start(i);
        if ((Flags & PendingIntentFlags.OneShot) != 0) Cancel();
    }
    internal bool Same(PendingIntent o) => o != null && o.K == K && o.RequestCode == RequestCode && o.Intent.FilterEquals(Intent);
    public override bool Equals(object obj) => obj is PendingIntent p && Same(p);
    public override int GetHashCode() => (int)K ^ RequestCode ^ (Intent.Action?.GetHashCode() ?? 0);
}

public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

/// <summary>Alarms are kept in the host's list and go off on the device's command (AndroidHost.FireAlarm).</summary>
public class AlarmManager : Java.Lang.Object
{
    internal static readonly AlarmManager Instance = new AlarmManager();
    public static AlarmManager FromContext(Context context) => Instance;
    public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => AndroidHost.SetAlarm(type, triggerAtMillis, 0, operation);
    public virtual void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => AndroidHost.SetAlarm(type, triggerAtMillis, intervalMillis, operation);
    /// <summary>
    /// Inexact repeating alarms are stored exactly as SetRepeating stores them. Android may defer
    /// or batch their delivery.
    /// </summary>
    public virtual void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => AndroidHost.SetAlarm(type, triggerAtMillis, intervalMillis, operation);
    public virtual void Cancel(PendingIntent operation) => AndroidHost.CancelAlarm(operation);
}

[Flags] public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }
[Flags] public enum NotificationFlags { OngoingEvent = 2, AutoCancel = 16 }
public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

public class Notification : Java.Lang.Object
{
    public Notification() { }
    public Notification(int icon, string tickerText) { Icon = icon; Ticker = tickerText; }
    public int Icon;
    public NotificationDefaults Defaults { get; set; }
    public NotificationFlags Flags { get; set; }
    public PendingIntent ContentIntent { get; set; }
    internal string Title, Text, Ticker;
    public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent) { Title = contentTitle; Text = contentText; ContentIntent = contentIntent; }
}

public class NotificationManager : Java.Lang.Object
{
    internal static readonly NotificationManager Instance = new NotificationManager();
    public virtual void Notify(int id, Notification notification) => AndroidHost.Notify(null, id, notification);
    public virtual void Notify(string tag, int id, Notification notification) => AndroidHost.Notify(tag, id, notification);
    public virtual void Cancel(int id) => AndroidHost.CancelNotification(null, id);
    public virtual void Cancel(string tag, int id) => AndroidHost.CancelNotification(tag, id);
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string Label { get; set; }
    public string Name { get; set; }
    public string Icon { get; set; }
    public string Theme { get; set; }
    public bool MainLauncher { get; set; }
    public Content.PM.LaunchMode LaunchMode { get; set; }
    public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    public SoftInput WindowSoftInputMode { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute { public string Name { get; set; } public bool Exported { get; set; } }

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute { public string Theme { get; set; } public string Label { get; set; } public string Icon { get; set; } }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IntentFilterAttribute : Attribute
{
    public IntentFilterAttribute(string[] actions) { Actions = actions; }
    public string[] Actions { get; }
    public string[] Categories { get; set; }
    public string DataScheme { get; set; }
    public int Priority { get; set; }
}
