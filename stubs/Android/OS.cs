// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Android.OS (bundles, device values, AsyncTask).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Host;
using Android.Runtime;

namespace Android.OS;

public class Bundle : Java.Lang.Object
{
    readonly Dictionary<string, object> _map = new();
    public Bundle() { }
    public Bundle(Bundle b) { if (b != null) foreach (var kv in b._map) _map[kv.Key] = kv.Value; }
    internal void Put(string key, object value) => _map[key] = value;
    T Get<T>(string key, T def) => _map.TryGetValue(key, out var v) && v is T t ? t : def;

    public object Get(string key) => _map.TryGetValue(key, out var v) ? v : null;
    public ICollection<string> KeySet() => _map.Keys.ToList();
    public bool ContainsKey(string key) => _map.ContainsKey(key);
    public bool IsEmpty => _map.Count == 0;
    internal void PutAll(Bundle bundle) { if (bundle != null) foreach (var kv in bundle._map) _map[kv.Key] = kv.Value; }

    public void PutString(string key, string value) => Put(key, value);
    public void PutInt(string key, int value) => Put(key, value);
    public void PutLong(string key, long value) => Put(key, value);
    public void PutBoolean(string key, bool value) => Put(key, value);
    public void PutDouble(string key, double value) => Put(key, value);
    public void PutStringArray(string key, string[] value) => Put(key, value);
    public void PutBundle(string key, Bundle value) => Put(key, value);

    public string GetString(string key) => Get<string>(key, null);
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public int GetInt(string key) => Get(key, 0);
    public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
    public long GetLong(string key) => GetLong(key, 0L);
    /// <summary>
    /// An int stored under the key is widened to long here, whereas Android's Bundle returns the
    /// default value for any value that is not a Long.
    /// </summary>
    public long GetLong(string key, long defaultValue) => _map.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt64(v) : defaultValue;
    public bool GetBoolean(string key) => Get(key, false);
    public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
    public double GetDouble(string key) => Get(key, 0.0);
    public string[] GetStringArray(string key) => Get<string[]>(key, null);
    public Bundle GetBundle(string key) => Get<Bundle>(key, null);

    public override string ToString() => "Bundle[" + Describe() + "]";
    internal string Describe() => "{" + string.Join(", ", _map.Select(kv => kv.Key + "=" + Show(kv.Value))) + "}";
    static string Show(object v) => v is string[] a ? "[" + string.Join(", ", a) + "]" : v is bool b ? (b ? "true" : "false") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
}

public interface IBinder : IJavaObject { }
internal sealed class Binder : Java.Lang.Object, IBinder { }

public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23 }

/// <summary>Device values; the host's settings (AndroidHost.Settings) can change them.</summary>
public static class Build
{
    public static string Device => AndroidHost.Setting("Build.Device", "generic");
    public static string Manufacturer => AndroidHost.Setting("Build.Manufacturer", "StandIn");
    public static string Model => AndroidHost.Setting("Build.Model", "StandIn Phone");
    public static string Product => AndroidHost.Setting("Build.Product", "standin");
    public static class VERSION
    {
        public static string Release => AndroidHost.Setting("Build.VERSION.Release", "6.0");
        public static string Incremental => AndroidHost.Setting("Build.VERSION.Incremental", "1");
        public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(AndroidHost.Setting("Build.VERSION.SdkInt", "23"));
    }
}

/// <summary>Runs DoInBackground on the host's serial background thread, OnPostExecute on the UI thread.</summary>
public abstract class AsyncTask : Java.Lang.Object
{
    public AsyncTask() { }
    protected AsyncTask(IntPtr javaReference, JniHandleOwnership transfer) { }
    bool _executed;
    protected virtual void OnPreExecute() { }
    protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);
    protected virtual void OnPostExecute(Java.Lang.Object result) { }

    public AsyncTask Execute(params Java.Lang.Object[] @params)
    {
        if (_executed) throw new Java.Lang.IllegalStateException("Cannot execute task: the task is already running or finished.");
        _executed = true;
        OnPreExecute();
        Ui.BusyInc();
        Background.Enqueue(() =>
        {
            Java.Lang.Object result = null;
            // An exception from DoInBackground is reported, and OnPostExecute still runs with a
            // null result, whereas Android's AsyncTask rethrows it on the worker thread and never
            // calls OnPostExecute.
            try { result = DoInBackground(@params); }
            catch (Exception e) { AndroidHost.ReportError(e, "AsyncTask " + GetType().Name); }
            Ui.Post(() => { try { OnPostExecute(result); } finally { Ui.BusyDec(); } });
        });
        return this;
    }
}
