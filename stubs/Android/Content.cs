// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Android.Content (contexts, intents, preferences, receivers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Host;
using Android.OS;
using Android.Runtime;

namespace Android.Content;

public abstract class Context : Java.Lang.Object
{
    public const string AlarmService = "alarm", InputMethodService = "input_method", NotificationService = "notification",
        TelephonyService = "phone", WifiService = "wifi", WindowService = "window", LayoutInflaterService = "layout_inflater";

    public virtual Context ApplicationContext => AndroidHost.Application;
    public virtual Res.AssetManager Assets => Res.AssetManager.Instance;
    public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;
    public virtual string PackageName => ResTable.Package;
    public virtual Res.Resources Resources => Res.Resources.Instance;
    public virtual string GetString(int resId) => Resources.GetString(resId);
    public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

    public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPrefs.Get(name);

    public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name, this);

    public Res.TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs) => new Res.TypedArray(set, attrs);
    /// <summary>
    /// The defStyleAttr and defStyleRes arguments are ignored here, so no theme or default style
    /// values are read. Android's obtainStyledAttributes falls back to them for attributes the set
    /// does not give.
    /// </summary>
    public Res.TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new Res.TypedArray(set, attrs);

    public virtual void SendBroadcast(Intent intent) => Broadcasts.Send(intent, false);
    /// <summary>
    /// receiverPermission is dropped in this stub, so every matching receiver gets the intent.
    /// Android delivers only to receivers that hold that permission.
    /// </summary>
    public virtual void SendBroadcast(Intent intent, string receiverPermission) => Broadcasts.Send(intent, false);
    /// <summary>
    /// receiverPermission is ignored here too. Only the ordered flag passed on differs from
    /// SendBroadcast.
    /// </summary>
    public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission) => Broadcasts.Send(intent, true);
    /// <summary>
    /// This stub always returns null. Android returns the current sticky broadcast that matches the
    /// filter, if there is one.
    /// </summary>
    public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Broadcasts.Register(this, receiver, filter); return null; }
    public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);

    public virtual void StartActivity(Intent intent) => Activities.Start(intent, this as Activity, -1);
    public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    public virtual void StartService(Intent service) => Services.Start(service);
    public virtual bool StopService(Intent service) => Services.Stop(service);
}

public class ContextWrapper : Context
{
    public ContextWrapper() { }
    /// <summary>
    /// The base context is discarded here, so the wrapper's members fall back to the Context
    /// defaults above. In Android, ContextWrapper forwards its calls to the base context.
    /// </summary>
    public ContextWrapper(Context @base) { }
    protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) { }
    /// <summary>
    /// This stub returns the wrapper itself, whereas Android's getBaseContext returns the context
    /// that was wrapped.
    /// </summary>
    public virtual Context BaseContext => this;
}

[Flags] public enum ActivityFlags { NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000 }
public enum FileCreationMode { Private = 0 }

public class Intent : Java.Lang.Object
{
    public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW",
        ActionDial = "android.intent.action.DIAL", ActionCall = "android.intent.action.CALL", ActionSend = "android.intent.action.SEND",
        ActionSendto = "android.intent.action.SENDTO", ActionChooser = "android.intent.action.CHOOSER",
        ActionBootCompleted = "android.intent.action.BOOT_COMPLETED",
        CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryDefault = "android.intent.category.DEFAULT",
        CategoryLauncher = "android.intent.category.LAUNCHER",
        ExtraEmail = "android.intent.extra.EMAIL", ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT",
        ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";

    Bundle _extras;

    public Intent() { }
    public Intent(string action) { Action = action; }
    public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
    public Intent(Context packageContext, Type type) { ComponentType = type; }
    public Intent(Intent o)
    {
        Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; ComponentType = o.ComponentType;
        if (o._extras != null) _extras = new Bundle(o._extras);
    }

    public virtual string Action { get; set; }
    public virtual Net.Uri Data { get; private set; }
    public virtual string Type { get; private set; }
    public virtual ActivityFlags Flags { get; set; }
    public virtual Bundle Extras => _extras == null ? null : new Bundle(_extras);
    internal Bundle ExtrasOrNull => _extras;
    /// <summary>The class named by new Intent(context, typeof(X)).</summary>
    internal Type ComponentType;

    public virtual Intent SetAction(string action) { Action = action; return this; }
    public virtual Intent SetData(Net.Uri data) { Data = data; Type = null; return this; }
    public virtual Intent SetType(string type) { Type = type; Data = null; return this; }
    public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    public virtual Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

    Bundle X => _extras ??= new Bundle();
    public virtual Intent PutExtra(string name, string value) { X.PutString(name, value); return this; }
    public virtual Intent PutExtra(string name, int value) { X.PutInt(name, value); return this; }
    public virtual Intent PutExtra(string name, long value) { X.PutLong(name, value); return this; }
    public virtual Intent PutExtra(string name, bool value) { X.PutBoolean(name, value); return this; }
    public virtual Intent PutExtra(string name, string[] value) { X.PutStringArray(name, value); return this; }
    public virtual Intent PutExtra(string name, Bundle value) { X.PutBundle(name, value); return this; }
    public virtual Intent PutExtras(Bundle extras) { X.PutAll(extras); return this; }
    public virtual bool HasExtra(string name) => _extras != null && _extras.ContainsKey(name);

    public virtual string GetStringExtra(string name) => _extras?.GetString(name);
    public virtual int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);
    public virtual long GetLongExtra(string name, long defaultValue) => _extras == null ? defaultValue : _extras.GetLong(name, defaultValue);
    public virtual bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);
    public virtual string[] GetStringArrayExtra(string name) => _extras?.GetStringArray(name);
    public virtual Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);

    public static Intent CreateChooser(Intent target, string title) { var i = new Intent(ActionChooser).PutExtra(ExtraTitle, title); i.X.Put(ExtraIntent, target); return i; }

    /// <summary>Android's filterEquals: action, data, type and component (not extras).</summary>
    internal bool FilterEquals(Intent other) => other != null && Action == other.Action && Equals(Data?.ToString(), other.Data?.ToString())
        && Type == other.Type && ComponentType == other.ComponentType;

    public override string ToString()
    {
        var parts = new List<string>();
        if (Action != null) parts.Add("act=" + Action);
        if (Data != null) parts.Add("dat=" + Data);
        if (Type != null) parts.Add("typ=" + Type);
        if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
        if (ComponentType != null) parts.Add("cmp=" + ComponentType.Name);
        if (_extras != null && !_extras.IsEmpty) parts.Add("extras=" + _extras);
        return "Intent { " + string.Join(" ", parts) + " }";
    }
}

public class IntentFilter : Java.Lang.Object
{
    internal readonly List<string> Actions = new();
    public IntentFilter() { }
    public IntentFilter(string action) { AddAction(action); }
    public void AddAction(string action) { if (!Actions.Contains(action)) Actions.Add(action); }
    internal bool HasAction(string action) => Actions.Contains(action);
    public int Priority { get; set; }
}

public interface ISharedPreferences : IJavaObject
{
    ISharedPreferencesEditor Edit();
    bool Contains(string key);
    IDictionary<string, object> All { get; }
    bool GetBoolean(string key, bool defValue);
    float GetFloat(string key, float defValue);
    int GetInt(string key, int defValue);
    long GetLong(string key, long defValue);
    string GetString(string key, string defValue);
}

public interface ISharedPreferencesEditor : IJavaObject
{
    void Apply();
    ISharedPreferencesEditor Clear();
    bool Commit();
    ISharedPreferencesEditor PutBoolean(string key, bool value);
    ISharedPreferencesEditor PutFloat(string key, float value);
    ISharedPreferencesEditor PutInt(string key, int value);
    ISharedPreferencesEditor PutLong(string key, long value);
    ISharedPreferencesEditor PutString(string key, string value);
    ISharedPreferencesEditor Remove(string key);
}

public abstract class BroadcastReceiver : Java.Lang.Object
{
    public BroadcastReceiver() { }
    protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) { }
    public abstract void OnReceive(Context context, Intent intent);
    internal bool Ordered, Aborted;
    public bool IsOrderedBroadcast => Ordered;
    public void InvokeAbortBroadcast() { if (Ordered) Aborted = true; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class BroadcastReceiverAttribute : Attribute
{
    public bool Enabled { get; set; } = true;
    public bool Exported { get; set; }
    public string Name { get; set; }
}

public interface IDialogInterface : IJavaObject { void Cancel(); void Dismiss(); }
public interface IDialogInterfaceOnClickListener : IJavaObject { void OnClick(IDialogInterface dialog, int which); }
public interface IDialogInterfaceOnCancelListener : IJavaObject { void OnCancel(IDialogInterface dialog); }

public class DialogClickEventArgs : EventArgs
{
    public DialogClickEventArgs(int which) { Which = which; }
    public int Which { get; }
}
