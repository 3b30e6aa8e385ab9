// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// the system side: the activity stack and launch modes, services, broadcasts, system services and
// shared preferences kept as JSON files in the device's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace Android.Host;

/// <summary>
/// Plays the system side for the app. Intents are resolved to app types by explicit component or by
/// intent-filter attributes. Activity launches, service starts and broadcasts are posted to the UI
/// thread and drive lifecycle calls on one shared activity stack. IntentService work runs on one
/// background thread per service, and shared preferences stay in memory and are rewritten as JSON
/// on each commit.
/// </summary>
internal static class ActivityInfo
{
    internal static string Label(Type t)
    {
        var label = t.GetCustomAttribute<ActivityAttribute>()?.Label;
        return label != null ? ResTable.ResolveText(label) : ResTable.AppLabel ?? t.Name;
    }
}

internal static class Activities
{
    static List<Activity> Stack => AndroidHost.State.Stack;
    internal static Activity Top => Stack.LastOrDefault();

    /// <summary>startActivity: the launch happens on the UI thread after the current work, as on Android.</summary>
    internal static void Start(Intent intent, Activity caller, int requestCode)
    {
        var copy = new Intent(intent);
        Ui.Post(() => Launch(copy, caller, requestCode));
    }

    static Type Resolve(Intent intent)
    {
        if (intent.ComponentType != null) return intent.ComponentType;
        if (intent.Action == null) return null;
        return AndroidHost.AppTypes.Where(t => typeof(Activity).IsAssignableFrom(t)).FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
            f.Actions.Contains(intent.Action) && (f.DataScheme == null ? intent.Data == null : intent.Data?.Scheme == f.DataScheme)));
    }

    static void Launch(Intent intent, Activity caller, int requestCode)
    {
        var type = Resolve(intent);
        if (type == null) { AndroidHost.ExternalIntent(intent); return; }
        var attr = type.GetCustomAttribute<ActivityAttribute>();
        var mode = attr?.LaunchMode ?? LaunchMode.Multiple;
        var flags = intent.Flags;
        if ((flags & ActivityFlags.NewTask) != 0 && (flags & ActivityFlags.ClearTask) != 0)
            foreach (var a in Stack.ToList()) Remove(a, false);
        var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
        bool singleTop = mode == LaunchMode.SingleTop || (flags & ActivityFlags.SingleTop) != 0;
        if (existing != null && (flags & ActivityFlags.ClearTop) != 0)
        {
            foreach (var a in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList()) Remove(a, true);
            if (singleTop || mode >= LaunchMode.SingleTask) { NewIntent(existing, intent); return; }
            Remove(existing, true);
        }
        else if (existing != null && mode >= LaunchMode.SingleTask)
        {
            // Only SingleTask clears the activities above the existing one; SingleInstance shares
            // this single stack and keeps them, while Android runs a singleInstance activity in a
            // task of its own.
            if (mode == LaunchMode.SingleTask) foreach (var a in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList()) Remove(a, true);
            NewIntent(existing, intent);
            return;
        }
        else if (singleTop && Top is Activity top && top.GetType() == type && !top.IsFinishing) { NewIntent(top, intent); return; }

        var act = (Activity)Inflater.Create(type);
        act.Intent = intent;
        act.Caller = requestCode >= 0 ? caller : null;
        act.RequestCode = requestCode;
        var prev = Stack.LastOrDefault(a => a.State == LifeState.Resumed);
        prev?.PerformPause();
        Stack.Add(act);
        act.PerformCreate(null);
        if (!act.IsFinishing) { act.PerformStart(); Deliver(act); act.PerformResume(); }
        if (prev != null && act.State == LifeState.Resumed && prev.State == LifeState.Paused) prev.PerformStop();
    }

    static void NewIntent(Activity a, Intent intent)
    {
        var prev = Top;
        if (prev == a && a.State == LifeState.Resumed) { a.PerformPause(); a.PerformNewIntent(intent); a.PerformResume(); return; }
        if (prev != null && prev.State == LifeState.Resumed) prev.PerformPause();
        Stack.Remove(a); Stack.Add(a);
        if (a.State == LifeState.Stopped) { a.PerformRestart(); a.PerformStart(); }
        a.PerformNewIntent(intent);
        Deliver(a);
        a.PerformResume();
        if (prev != null && prev != a && prev.State == LifeState.Paused) prev.PerformStop();
    }

    static void Deliver(Activity a)
    {
        while (a.PendingResults.Count > 0)
        {
            var r = a.PendingResults[0]; a.PendingResults.RemoveAt(0);
            try { a.DeliverResult(r.request, r.result, r.data); } catch (Exception e) { AndroidHost.ReportError(e, a.GetType().Name + ".OnActivityResult"); }
        }
    }

    /// <summary>Takes an activity off the stack: its result goes to the caller, the new top resumes.</summary>
    static void Remove(Activity a, bool sendResult)
    {
        if (!Stack.Contains(a)) return;
        bool wasTop = Top == a;
        a.IsFinishing = true;
        if (a.State == LifeState.Resumed) a.PerformPause();
        Stack.Remove(a);
        if (sendResult && a.RequestCode >= 0 && a.Caller != null && Stack.Contains(a.Caller))
            a.Caller.PendingResults.Add((a.RequestCode, a.ResultCodeValue, a.ResultDataValue));
        if (wasTop && Top is Activity top)
        {
            if (top.State == LifeState.Stopped) { top.PerformRestart(); top.PerformStart(); }
            else if (top.State == LifeState.Created) top.PerformStart();
            if (top.State != LifeState.Resumed) { Deliver(top); top.PerformResume(); }
            else Deliver(top);
        }
        else if (Top is Activity t && t.State == LifeState.Resumed) Deliver(t);
        if (a.State == LifeState.Started || a.State == LifeState.Paused) a.PerformStop();
        if (a.State != LifeState.Destroyed) a.PerformDestroy();
    }

    internal static void FinishNow(Activity a) => Remove(a, true);

    internal static void FinishChildren(Activity caller, int requestCode)
    {
        foreach (var a in Stack.Where(a => a.Caller == caller && a.RequestCode == requestCode).ToList())
        {
            a.SetResult(Result.Canceled);
            a.Finish();
        }
    }

    internal static void DestroyAll() { foreach (var a in Stack.AsEnumerable().Reverse().ToList()) Remove(a, false); }
}

internal static class Services
{
    sealed class Worker { public readonly Queue<Intent> Queue = new(); public bool Running; }
    static Dictionary<Type, Service> Running => AndroidHost.State.Services;
    static readonly Dictionary<Service, Worker> _workers = new();

    static Type Resolve(Intent intent) => intent.ComponentType ?? (intent.Action == null ? null : AndroidHost.AppTypes
        .FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))));

    internal static void Start(Intent intent)
    {
        var type = Resolve(intent);
        if (type == null) { AndroidHost.WriteLog("W", "ActivityManager", "Unable to start service " + intent + ": not found"); return; }
        var copy = new Intent(intent);
        Ui.BusyInc();
        Ui.Post(() =>
        {
            try
            {
                if (!Running.TryGetValue(type, out var s))
                {
                    s = (Service)Inflater.Create(type);
                    Running[type] = s;
                    s.OnCreate();
                }
                s.OnStartCommand(copy);
            }
            finally { Ui.BusyDec(); }
        });
    }

    internal static bool Stop(Intent intent)
    {
        var type = Resolve(intent);
        if (type == null || !Running.ContainsKey(type)) return false;
        Ui.Post(() => Destroy(type));
        return true;
    }
    internal static void StopSelf(Service s) => Ui.Post(() => { if (Running.TryGetValue(s.GetType(), out var r) && r == s && !(_workers.TryGetValue(s, out var w) && w.Running)) Destroy(s.GetType()); });
    static void Destroy(Type type)
    {
        if (!Running.TryGetValue(type, out var s)) return;
        Running.Remove(type);
        lock (_workers) _workers.Remove(s);
        s.OnDestroy();
    }

    /// <summary>IntentService: one worker thread per service handles its intents in order.</summary>
    internal static void Enqueue(IntentService s, Intent intent)
    {
        Worker w;
        lock (_workers)
        {
            if (!_workers.TryGetValue(s, out w)) _workers[s] = w = new Worker();
            w.Queue.Enqueue(intent);
            Ui.BusyInc();
            if (w.Running) return;
            w.Running = true;
        }
        new Thread(() => Work(s, w)) { IsBackground = true, Name = "IntentService[" + s.GetType().Name + "]" }.Start();
    }

    static void Work(IntentService s, Worker w)
    {
        while (true)
        {
            Intent next;
            lock (_workers)
            {
                if (w.Queue.Count == 0)
                {
                    w.Running = false;
                    Ui.Post(() => { lock (_workers) if (w.Running || w.Queue.Count > 0) return; if (Running.TryGetValue(s.GetType(), out var r) && r == s) Destroy(s.GetType()); });
                    return;
                }
                next = w.Queue.Dequeue();
            }
            try { s.Handle(next); }
            catch (Exception e) { AndroidHost.ReportError(e, s.GetType().Name + ".OnHandleIntent"); }
            finally { Ui.BusyDec(); }
        }
    }

    internal static void StopAll() { foreach (var t in Running.Keys.ToList()) Destroy(t); }
}

internal static class Broadcasts
{
    internal static void Register(Context ctx, BroadcastReceiver r, IntentFilter f) { lock (AndroidHost.Sync) AndroidHost.State.Receivers.Add((ctx, r, f)); }
    internal static void Unregister(BroadcastReceiver r)
    {
        lock (AndroidHost.Sync)
            if (AndroidHost.State.Receivers.RemoveAll(x => x.receiver == r) == 0) AndroidHost.WriteLog("W", "ActivityManager", "Receiver not registered: " + r.GetType().Name);
    }

    /// <summary>Delivered on the UI thread after the current work; ordered ones by priority (high first) until aborted.</summary>
    internal static void Send(Intent intent, bool ordered)
    {
        var copy = new Intent(intent);
        Ui.BusyInc();
        Ui.Post(() => { try { Deliver(copy, ordered); } finally { Ui.BusyDec(); } });
    }

    static void Deliver(Intent intent, bool ordered)
    {
        var targets = new List<(Context ctx, Func<BroadcastReceiver> make, int priority)>();
        var explicitType = intent.ComponentType;
        if (explicitType != null)
        {
            if (typeof(BroadcastReceiver).IsAssignableFrom(explicitType)) targets.Add((AndroidHost.Application, () => (BroadcastReceiver)Inflater.Create(explicitType), 0));
        }
        else if (intent.Action != null)
        {
            lock (AndroidHost.Sync)
                foreach (var (ctx, r, f) in AndroidHost.State.Receivers.Where(x => x.filter.HasAction(intent.Action)))
                    targets.Add((ctx, () => r, f.Priority));
            foreach (var t in AndroidHost.AppTypes.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null))
                foreach (var f in t.GetCustomAttributes<IntentFilterAttribute>().Where(f => f.Actions.Contains(intent.Action)))
                    targets.Add((AndroidHost.Application, () => (BroadcastReceiver)Inflater.Create(t), f.Priority));
        }
        if (targets.Count == 0) { AndroidHost.WriteLog("D", "ActivityManager", "broadcast with no receiver: " + intent); return; }
        if (ordered) targets = targets.OrderByDescending(t => t.priority).ToList();
        foreach (var (ctx, make, _) in targets)
        {
            BroadcastReceiver r = null;
            try
            {
                r = make();
                r.Ordered = ordered; r.Aborted = false;
                r.OnReceive(ctx, intent);
            }
            catch (Exception e) { AndroidHost.ReportError(e, (r?.GetType().Name ?? "receiver") + ".OnReceive"); }
            if (ordered && r != null && r.Aborted) break;
        }
    }
}

internal static class SystemServices
{
    static readonly Android.Telephony.TelephonyManager Phone = new Android.Telephony.TelephonyManager();
    static readonly Android.Net.Wifi.WifiManager Wifi = new Android.Net.Wifi.WifiManager();
    static readonly WindowManagerImpl Window = new WindowManagerImpl();
    static readonly Android.Views.InputMethods.InputMethodManager Ime = new Android.Views.InputMethods.InputMethodManager();
    internal static Java.Lang.Object Get(string name, Context ctx)
    {
        switch (name)
        {
            case Context.AlarmService: return AlarmManager.Instance;
            case Context.NotificationService: return NotificationManager.Instance;
            case Context.TelephonyService: return Phone;
            case Context.WifiService: return Wifi;
            case Context.WindowService: return Window;
            case Context.InputMethodService: return Ime;
            case Context.LayoutInflaterService: return LayoutInflater.From(ctx);
            // Names not listed give null here, even for services such as connectivity that Android
            // provides.
            default: AndroidHost.WriteLog("W", "Context", "no system service \"" + name + "\" in the stand-in"); return null;
        }
    }
}

/// <summary>Shared preferences: one object per name, kept in DATA/shared_prefs/NAME.json ({"key": [type, value]}).</summary>
internal sealed class SharedPrefs : Java.Lang.Object, ISharedPreferences
{
    readonly string _file;
    readonly Dictionary<string, object> _map = new();
    SharedPrefs(string name)
    {
        _file = Path.Combine(AndroidHost.DataDir ?? Path.GetTempPath(), "shared_prefs", name + ".json");
        if (!File.Exists(_file)) return;
        try
        {
            foreach (var (k, v) in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(_file)))
                _map[k] = v[0] switch { "int" => int.Parse(v[1]), "long" => long.Parse(v[1]), "float" => float.Parse(v[1], CultureInfo.InvariantCulture), "bool" => bool.Parse(v[1]), _ => (object)v[1] };
        }
        catch (Exception e) { AndroidHost.WriteLog("E", "SharedPreferences", _file + ": " + e.Message); }
    }

    internal static ISharedPreferences Get(string name)
    {
        lock (AndroidHost.Sync)
        {
            var all = AndroidHost.State.Prefs;
            if (!all.TryGetValue(name, out var p)) all[name] = p = new SharedPrefs(name);
            return p;
        }
    }

    void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        var d = new SortedDictionary<string, string[]>(_map.ToDictionary(kv => kv.Key, kv => new[] {
            kv.Value switch { int _ => "int", long _ => "long", float _ => "float", bool _ => "bool", _ => "string" }, Convert.ToString(kv.Value, CultureInfo.InvariantCulture) }));
        File.WriteAllText(_file, JsonSerializer.Serialize(d, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// A stored value of another type gives the default here, while Android throws
    /// ClassCastException instead.
    /// </summary>
    T Read<T>(string key, T def) { lock (_map) return _map.TryGetValue(key, out var v) && v is T t ? t : def; }
    public ISharedPreferencesEditor Edit() => new Editor(this);
    public bool Contains(string key) { lock (_map) return _map.ContainsKey(key); }
    public IDictionary<string, object> All { get { lock (_map) return new Dictionary<string, object>(_map); } }
    public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
    public float GetFloat(string key, float defValue) => Read(key, defValue);
    public int GetInt(string key, int defValue) => Read(key, defValue);
    /// <summary>
    /// An int stored under the key is read as a long here, while Android throws ClassCastException
    /// for it.
    /// </summary>
    public long GetLong(string key, long defValue) { lock (_map) return _map.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt64(v) : defValue; }
    public string GetString(string key, string defValue) => Read(key, defValue);

    /// <summary>Puts are staged; Commit/Apply make them visible and write the file.</summary>
    sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
    {
        readonly SharedPrefs _p;
        readonly Dictionary<string, object> _puts = new();
        bool _clear;
        public Editor(SharedPrefs p) { _p = p; }
        ISharedPreferencesEditor Put(string key, object v) { lock (_puts) _puts[key] = v; return this; }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
        public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
        public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        public ISharedPreferencesEditor Remove(string key) => Put(key, null);
        public ISharedPreferencesEditor Clear() { lock (_puts) _clear = true; return this; }
        public bool Commit()
        {
            lock (_p._map)
            {
                lock (_puts)
                {
                    if (_clear) _p._map.Clear();
                    foreach (var kv in _puts) if (kv.Value == null) _p._map.Remove(kv.Key); else _p._map[kv.Key] = kv.Value;
                    _puts.Clear(); _clear = false;
                }
                try { _p.Save(); return true; } catch (Exception e) { AndroidHost.WriteLog("E", "SharedPreferences", e.Message); return false; }
            }
        }
        /// <summary>
        /// Apply writes the file synchronously here, unlike Android, which updates memory at once
        /// and writes to disk in the background.
        /// </summary>
        public void Apply() => Commit();
    }
}
