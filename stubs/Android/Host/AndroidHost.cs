// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// the host facade that the stand-in device and the app's tests use.
//
// Android.Host.AndroidHost: one app per process, driven like a phone.
//   Boot(app, dataDir, fresh): HOME and XDG_DOCUMENTS_DIR := dataDir (so SpecialFolder.Personal is it; fresh empties it), reads
//     Resources/, Assets/, AndroidManifest.xml next to the app assembly, runs the [Application]'s OnCreate, starts the
//     [Activity(MainLauncher = true)], waits until idle. Boot again = restart. Shutdown(); LaunchMain() (after the app closed).
//   Settings: device values (Build.Model, Build.Device, Build.Manufacturer, Build.VERSION.Release/SdkInt,
//     Telephony.NetworkOperatorName, Wifi.Enabled, DateFormat.Date, DateFormat.Is24Hour).
//   UI thread: all UI work runs on one host thread. RunOnUi(action|func) runs there and waits; Post(action) queues;
//     WaitIdle(timeout = IdleTimeout, 15 s) runs queued UI work until nothing is queued or running, no IntentService /
//     AsyncTask / broadcast / thread-pool work / HTTP request is in progress (pending timers such as an awaited Task.Delay
//     need 300 ms of quiet); false on timeout. WaitUntil(condition, timeout).
//   Actions run on the UI thread, then WaitIdle. App exceptions are kept (TakeErrors) and logged, not rethrown, as a crash;
//     HostException means the action is impossible (no such view, disabled, hidden, no dialog...).
// Inspection: TopActivity, ActivityStack, ContentView(activity), OpenDialog, OpenDialogs, DescribeDialog(dialog), IdName(int),
//   IdOf(name) ("name" = Resource.Id.name, "android:list" = a framework id), FindView(idName), Walk(root), IsShown(view),
//   RenderAll() (adapter views ask their adapters for rows, as a layout pass after a data change), Rows(adapterView),
//   DropDownRows(spinner), TextOf(view), Describe(view), MenuItems(), Screen() (the screen as text, plus the toasts, new
//   notifications, started outside intents and errors since the last call), TakeToasts(), TakeExternalIntents(),
//   DescribeIntent(intent), Notifications, Alarms, LogEntries, TakeErrors(), LogWriter (echo of the log).
// Actions: Tap(idName [, row] | view) (a view's click, else its list row's item click; a menu item id of a NavigationView; a
//   SwipeRefreshLayout refreshes; with row N, the view in row N of the list that holds it), Type(idName, text) (replaces the
//   text, char by char through the input filters), Check(idName [, row]), Pick(idName, n) (spinner selection / list row n, headers counted), DialogButton("positive"|"negative"|
//   "neutral"), DialogItem(n), DialogDate(y, m 1-12, d) / DialogTime(h, m) (set the picker; a picker dialog, or an alert
//   whose view is the picker, is then confirmed), Back() (dialog, then open drawer, then OnBackPressed), FireAlarm(n),
//   OpenNotification(n) (indexes as in Alarms / Notifications), SendBroadcast(action | intent), FollowLink(webViewId, url).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace Android.Host;

public class HostException : Exception { public HostException(string message) : base(message) { } }

public sealed class LogEntry
{
    public DateTime Time; public string Level, Tag, Message;
    public override string ToString() => Level + "/" + Tag + ": " + Message;
}

public sealed class NotificationRecord
{
    public string Tag; public int Id; public Notification Notification; internal bool Seen;
    public string Title => Notification.Title;
    public string Text => Notification.Text;
    public string Ticker => Notification.Ticker;
    public PendingIntent ContentIntent => Notification.ContentIntent;
    public override string ToString() => (Title ?? Ticker) + (Text != null ? " - " + Text : "");
}

public sealed class AlarmRecord
{
    public AlarmType Type; public long TriggerAtMillis, IntervalMillis; public PendingIntent Operation;
    public DateTime TriggerTime => Type <= AlarmType.Rtc ? DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).LocalDateTime
        : DateTime.Now.AddMilliseconds(TriggerAtMillis - Environment.TickCount64);
    public override string ToString() => TriggerTime.ToString("yyyy-MM-dd HH:mm") + (IntervalMillis > 0 ? " every " + TimeSpan.FromMilliseconds(IntervalMillis) : "") + ": " + AndroidHost.DescribeIntent(Operation.Intent);
}

public sealed class DialogInfo
{
    public Dialog Dialog; public string Title, Message; public IReadOnlyList<string> Items;
    /// <summary>"positive"/"negative"/"neutral" -> button text.</summary>
    public IReadOnlyDictionary<string, string> Buttons; public View Content;
}

internal sealed class HostState
{
    public readonly List<Activity> Stack = new();
    public readonly List<Dialog> Dialogs = new();
    public readonly List<string> Toasts = new();
    public readonly List<Intent> External = new();
    public readonly List<NotificationRecord> Notifications = new();
    public readonly List<AlarmRecord> Alarms = new();
    public readonly List<PendingIntent> PendingIntents = new();
    public readonly List<(Context ctx, BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
    public readonly Dictionary<Type, Service> Services = new();
    public readonly Dictionary<string, SharedPrefs> Prefs = new();
    public readonly List<LogEntry> Log = new();
    public readonly List<Exception> Errors = new();
}

public static class AndroidHost
{
    internal static readonly object Sync = new object();
    internal static HostState State = new HostState();
    static readonly ConcurrentDictionary<string, string> _settings = new();

    public static IDictionary<string, string> Settings => _settings;
    internal static string Setting(string key, string def) => _settings.TryGetValue(key, out var v) ? v : def;
    public static Application Application { get; private set; }
    public static Assembly AppAssembly { get; private set; }
    internal static IReadOnlyList<Type> AppTypes { get; private set; } = new Type[0];
    public static string DataDir { get; private set; }
    public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(15);
    public static TextWriter LogWriter { get; set; }

    // ---------------- boot ----------------
    public static void Boot(Assembly app, string dataDir, bool fresh)
    {
        if (app == null) throw new ArgumentNullException(nameof(app));
        Ui.EnsureStarted();
        // Restarting reuses the same process and loaded assembly, so the app's static fields keep
        // their values across Boot calls, whereas a restarted Android app starts in a fresh
        // process with static state reset.
        if (Application != null) Shutdown();
        DataDir = Path.GetFullPath(dataDir);
        if (fresh && Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("HOME", DataDir);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataDir);
        State = new HostState();
        var personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        if (personal != DataDir) WriteLog("W", "Host", "SpecialFolder.Personal is '" + personal + "', not the data folder " + DataDir);
        AppAssembly = app;
        AppTypes = TypesOf(app).ToList();
        TypeIndex.Reset();
        ResTable.Load(app);
        Ui.PoolBaseline = Math.Max(0, Ui.PoolBusyNow());
        Ui.TimerBaseline = System.Threading.Timer.ActiveCount;
        HttpWatch.Start();
        Ui.Invoke(() =>
        {
            var type = AppTypes.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            Application = (Application)Inflater.Create(type);
            try { Application.OnCreate(); } catch (Exception e) { ReportError(e, type.Name + ".OnCreate"); }
        });
        LaunchMain();
    }

    public static void LaunchMain()
    {
        var main = AppTypes.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
            ?? throw new HostException("the app has no [Activity(MainLauncher = true)] class");
        Ui.Invoke(() => Activities.Start(new Intent(Application, main).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask), null, -1));
        WaitIdle();
    }

    public static void Shutdown()
    {
        Ui.Invoke(() =>
        {
            // Shutdown only dismisses the dialogs, destroys the activities and stops the services.
            // Unlike Android, it does not kill the process, and pending alarms and notifications
            // are dropped only when the next Boot replaces State.
            try { foreach (var d in OpenDialogs.ToList()) d.DismissQuietly(); Activities.DestroyAll(); Services.StopAll(); }
            catch (Exception e) { ReportError(e, "shutdown"); }
        });
        Ui.WaitIdle(TimeSpan.FromSeconds(5));
        Ui.Reset();
        Focus.Current = null;
        Application = null;
    }

    internal static IEnumerable<Type> TypesOf(Assembly a)
    {
        try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    // ---------------- the UI thread ----------------
    public static void RunOnUi(Action action) => Ui.Invoke(action);
    public static T RunOnUi<T>(Func<T> func) => Ui.Invoke(func);
    public static void Post(Action action) => Ui.Post(action);
    public static bool WaitIdle(TimeSpan? timeout = null) => Ui.WaitIdle(timeout ?? IdleTimeout);
    public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
    {
        var deadline = DateTime.UtcNow + (timeout ?? IdleTimeout);
        while (true)
        {
            if (Ui.Invoke(condition)) return true;
            if (DateTime.UtcNow > deadline) return false;
            Ui.WaitIdle(TimeSpan.FromMilliseconds(50));
        }
    }

    static void Act(Action action)
    {
        if (Application == null) throw new HostException("the app is not booted");
        Ui.Invoke(() =>
        {
            try { action(); }
            catch (HostException) { throw; }
            catch (Exception e) { ReportError(e, "the app"); }
        });
        WaitIdle();
    }

    // ---------------- hooks used by the stand-in ----------------
    internal static void ReportError(Exception e, string where)
    {
        while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
        lock (Sync) State.Errors.Add(e);
        WriteLog("E", "AndroidRuntime", "FATAL EXCEPTION in " + where + ": " + e);
    }
    internal static void WriteLog(string level, string tag, string msg)
    {
        var entry = new LogEntry { Time = DateTime.Now, Level = level, Tag = tag, Message = msg };
        lock (Sync) { State.Log.Add(entry); if (State.Log.Count > 5000) State.Log.RemoveRange(0, 1000); }
        try { LogWriter?.WriteLine(entry); } catch (Exception) { }
    }
    internal static void AddToast(string text) { lock (Sync) State.Toasts.Add(text); WriteLog("I", "Toast", text); }
    internal static void ExternalIntent(Intent intent) { lock (Sync) State.External.Add(intent); WriteLog("I", "ActivityManager", "started (outside the app): " + DescribeIntent(intent)); }
    internal static void DialogShown(Dialog d) { lock (Sync) { State.Dialogs.Remove(d); State.Dialogs.Add(d); } }
    internal static void DialogGone(Dialog d) { lock (Sync) State.Dialogs.Remove(d); }
    internal static List<Dialog> OpenDialogsOf(Activity a) { lock (Sync) return State.Dialogs.Where(d => Owner(d) == a).ToList(); }
    static Activity Owner(Dialog d) => d.OwnerActivity ?? d.Context as Activity;
    internal static void SetAlarm(AlarmType type, long at, long interval, PendingIntent op)
    {
        lock (Sync) { State.Alarms.RemoveAll(a => a.Operation.Same(op)); State.Alarms.Add(new AlarmRecord { Type = type, TriggerAtMillis = at, IntervalMillis = interval, Operation = op }); }
        WriteLog("D", "AlarmManager", "set " + State.Alarms.Last());
    }
    internal static void CancelAlarm(PendingIntent op) { lock (Sync) State.Alarms.RemoveAll(a => a.Operation.Same(op)); }
    internal static void Notify(string tag, int id, Notification n)
    {
        lock (Sync) { State.Notifications.RemoveAll(x => x.Tag == tag && x.Id == id); State.Notifications.Add(new NotificationRecord { Tag = tag, Id = id, Notification = n }); }
        WriteLog("I", "NotificationManager", "notify " + id + ": " + (n.Title ?? n.Ticker) + " - " + n.Text);
    }
    internal static void CancelNotification(string tag, int? id) { lock (Sync) State.Notifications.RemoveAll(x => id == null || (x.Tag == tag && x.Id == id)); }

    // ---------------- inspection ----------------
    public static Activity TopActivity => Activities.Top;
    public static IReadOnlyList<Activity> ActivityStack { get { lock (Sync) return State.Stack.ToList(); } }
    public static ViewGroup ContentView(Activity activity) => activity?.ContentFrame;
    public static IReadOnlyList<Dialog> OpenDialogs { get { lock (Sync) return State.Dialogs.Where(d => d.IsShowing && !d.Hidden).ToList(); } }
    /// <summary>The dialog on top: the last one shown that belongs to the top activity (or to no activity).</summary>
    public static Dialog OpenDialog => OpenDialogs.LastOrDefault(d => Owner(d) == null || Owner(d) == TopActivity);

    public static DialogInfo DescribeDialog(Dialog d)
    {
        if (d == null) return null;
        var info = new DialogInfo { Dialog = d, Title = d.TitleText, Content = d.ContentRoot.ChildCount > 0 ? d.ContentRoot.GetChildAt(0) : null, Buttons = new Dictionary<string, string>() };
        if (d is AlertDialog a)
        {
            info.Message = a.Message; info.Items = a.Items;
            info.Buttons = a.Buttons.ToDictionary(b => App.DialogButton.Name(b.Key), b => b.Value.text);
        }
        return info;
    }

    public static string IdName(int id) => id == View.NoId ? null : ResTable.Name(id) is string n && (ResTable.IsFramework(id) || ResTable.KindOf(id) == "id") ? n : null;
    public static int IdOf(string name) => ResTable.IdOf(name);

    static IEnumerable<View> Roots()
    {
        var d = OpenDialog;
        if (d != null) { yield return d.ContentRoot; yield break; }
        if (TopActivity != null) yield return TopActivity.ContentFrame;
    }

    /// <summary>The view with this id on the screen: in the open dialog if there is one (dialogs are modal), else in the top activity.</summary>
    public static View FindView(string idName) => RunOnUi(() => FindViewCore(idName, true));
    static View FindViewCore(string idName, bool required, int row = -1)
    {
        int id = IdOf(idName);
        if (id == 0) { if (required) throw new HostException("no view id named '" + idName + "'"); return null; }
        RenderAll();
        var all = Roots().SelectMany(r => r.Walk()).Where(v => v.Id == id && (row < 0 || RowIndex(v) == row)).ToList();
        if (row >= 0 && all.Count == 0) throw new HostException("no row " + row + " of a list holds #" + idName);
        var v = all.FirstOrDefault(IsShown) ?? all.FirstOrDefault();
        if (v == null && required)
            throw new HostException(OpenDialog != null && TopActivity?.ContentFrame.FindViewById(id) != null ? "a dialog is open: answer it first" : "no view #" + idName + " on the screen");
        return v;
    }

    /// <summary>The row (as Screen prints it, [N]) of the list that holds the view; -1 outside a list.</summary>
    static int RowIndex(View v)
    {
        for (var u = v; u.ParentGroup != null; u = u.ParentGroup)
            if (u.ParentGroup is AdapterView av && !(av is Spinner)) return av.IndexOfChild(u);
        return -1;
    }

    public static IEnumerable<View> Walk(View root) => root?.Walk() ?? Enumerable.Empty<View>();

    /// <summary>Visible all the way up, attached, not inside a closed drawer, in the top activity or an open dialog.</summary>
    public static bool IsShown(View v)
    {
        for (var u = v; u != null; u = u.ParentGroup)
        {
            if (u.Visibility != ViewStates.Visible) return false;
            if (u.ParentGroup is DrawerLayout dl && dl.IsDrawer(u) && !dl.IsDrawerOpen(u)) return false;
        }
        var root = v.RootView;
        return root == TopActivity?.ContentFrame || OpenDialogs.Any(d => d.ContentRoot == root);
    }

    public static void RenderAll() => Ui.Invoke(() =>
    {
        var roots = OpenDialogs.Select(d => (View)d.ContentRoot).ToList();
        if (TopActivity != null) roots.Add(TopActivity.ContentFrame);
        // Adapter views get rows only when RenderAll or Rows is called, not on Android's own
        // layout pass. The loop stops after five passes, so views still dirty after that stay
        // unrendered. An adapter that throws is marked clean and reported rather than crashing the
        // app.
        for (int pass = 0; pass < 5; pass++)
        {
            var dirty = roots.SelectMany(r => r.Walk()).OfType<AdapterView>().Where(a => a.Dirty).ToList();
            if (dirty.Count == 0) break;
            foreach (var a in dirty) try { a.Render(); } catch (Exception e) { a.Dirty = false; ReportError(e, a.GetType().Name + " adapter"); }
        }
    });
    public static IReadOnlyList<View> Rows(AdapterView adapterView) => RunOnUi(() =>
    {
        if (adapterView.Dirty) adapterView.Render();
        return (IReadOnlyList<View>)Enumerable.Range(0, adapterView.ChildCount).Select(adapterView.GetChildAt).ToList();
    });
    public static IReadOnlyList<View> DropDownRows(Spinner spinner) => RunOnUi(() => { if (spinner.Dirty) spinner.Render(); return (IReadOnlyList<View>)spinner.DropDownRows.ToList(); });

    public static IReadOnlyList<IMenuItem> MenuItems() => RunOnUi(() => (IReadOnlyList<IMenuItem>)NavigationViews().SelectMany(n => ((MenuImpl)n.Menu).Items).Where(i => i.IsVisible).Cast<IMenuItem>().ToList());
    static IEnumerable<NavigationView> NavigationViews() => TopActivity?.ContentFrame.Walk().OfType<NavigationView>() ?? Enumerable.Empty<NavigationView>();

    /// <summary>What a view shows as text (passwords masked, pickers as dates/times, a spinner its selected row).</summary>
    public static string TextOf(View v)
    {
        switch (v)
        {
            case Spinner s: return s.SelectedView?.Walk().OfType<TextView>().Select(t => t.Text).FirstOrDefault() ?? s.SelectedItem?.ToString();
            case DatePicker d: return d.DateTime.ToString("yyyy-MM-dd");
            case TimePicker t: return t.CurrentHour.ToString("00") + ":" + t.CurrentMinute.ToString("00");
            case Android.Webkit.WebView w: return w.Url;
            case TextView tv:
                var masked = tv.TransformationMethod is Android.Text.Method.PasswordTransformationMethod || ((int)tv.InputType & 0xff0) == 0x80 && ((int)tv.InputType & 0xf) == 1 || ((int)tv.InputType & 0xff) == 0x12;
                return masked ? new string('*', tv.Text.Length) : tv.Text;
            default: return null;
        }
    }
    static string RowText(View row)
    {
        if (!(row is ViewGroup)) return Quote(row);
        // A row's views that can be tapped or checked show their ids, for tap ID N / check ID N.
        var parts = row.Walk().Where(v => !(v is ViewGroup) && IsVisibleIn(v, row))
            .Select(v => (v.Clickable || v is ICheckable) && IdName(v.Id) is string n ? ("#" + n + " " + Quote(v)).TrimEnd() : Quote(v)).Where(s => s != null).ToList();
        return parts.Count == 0 ? "(empty row)" : string.Join(" | ", parts);
    }
    static bool IsVisibleIn(View v, View root) { for (var u = v; u != null && u != root; u = u.ParentGroup) if (u.Visibility != ViewStates.Visible) return false; return true; }
    static string Quote(View v)
    {
        var t = TextOf(v);
        bool box = v is ICheckable && (!(v is CheckedTextView) || v.ParentGroup is AbsListView l && l.ChoiceMode != ChoiceMode.None);
        var s = box ? (((ICheckable)v).Checked ? "[x] " : "[ ] ") : "";
        if (string.IsNullOrEmpty(t)) return v is ImageView && v.DrawableName != null ? "[" + v.DrawableName + "]" : s == "" ? null : s.Trim();
        return s + "\"" + t.Replace("\n", "\\n") + "\"";
    }

    /// <summary>#idName Type "text" (state...)</summary>
    public static string Describe(View v)
    {
        var sb = new StringBuilder();
        var name = IdName(v.Id);
        if (name != null) sb.Append('#').Append(name).Append(' ');
        sb.Append(v.GetType().Name);
        var text = TextOf(v);
        if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
        if (v is TextView tv && string.IsNullOrEmpty(tv.Text) && !string.IsNullOrEmpty(tv.Hint)) sb.Append(" (hint: ").Append(tv.Hint).Append(')');
        if (v is ICheckable c && !(v is AdapterView)) sb.Append(c.Checked ? " (checked)" : " (unchecked)");
        if (v is ImageView && v.DrawableName != null) sb.Append(" [").Append(v.DrawableName).Append(']');
        if (!v.Enabled) sb.Append(" (disabled)");
        if (v.Visibility == ViewStates.Gone) sb.Append(" (gone)"); else if (v.Visibility == ViewStates.Invisible) sb.Append(" (hidden)");
        if (v is TextView t2 && t2.Error != null) sb.Append(" (error: ").Append(t2.Error).Append(')');
        if (v is Support.V4.Widget.SwipeRefreshLayout sr && sr.Refreshing) sb.Append(" (refreshing)");
        return sb.ToString();
    }

    /// <summary>The screen as text: activity, views with ids in tree order, rows, the open dialog, then the toasts,
    /// new notifications, started outside intents and errors since the last call.</summary>
    public static string Screen() => RunOnUi(() =>
    {
        RenderAll();
        var sb = new StringBuilder();
        var top = TopActivity;
        if (top == null) sb.AppendLine("(no activity: the app is closed)");
        else { sb.AppendLine("[" + top.GetType().Name + "] \"" + top.Title + "\""); Dump(top.ContentFrame, 1, sb); }
        var d = OpenDialog;
        if (d != null)
        {
            var i = DescribeDialog(d);
            sb.AppendLine("(dialog " + d.GetType().Name + ")" + (i.Title != null ? " \"" + i.Title + "\"" : ""));
            if (i.Message != null) sb.AppendLine("  message: " + i.Message.Replace("\n", "\\n"));
            if (i.Items != null) for (int k = 0; k < i.Items.Count; k++) sb.AppendLine("  item " + k + ": \"" + i.Items[k] + "\"");
            if (i.Content != null) Dump(d.ContentRoot, 1, sb);
            if (i.Buttons.Count > 0) sb.AppendLine("  buttons: " + string.Join(", ", i.Buttons.Select(b => b.Key + " \"" + b.Value + "\"")));
        }
        foreach (var t in TakeToasts()) sb.AppendLine("toast: \"" + t + "\"");
        List<NotificationRecord> fresh;
        lock (Sync) { fresh = State.Notifications.Where(n => !n.Seen).ToList(); fresh.ForEach(n => n.Seen = true); }
        foreach (var n in fresh) sb.AppendLine("notification: " + n);
        foreach (var e in TakeExternalIntents()) sb.AppendLine("started: " + DescribeIntent(e));
        foreach (var e in TakeErrors()) sb.AppendLine("error: " + e.GetType().Name + ": " + e.Message);
        return sb.ToString();
    });

    static void Dump(View v, int depth, StringBuilder sb)
    {
        bool shown = v.Visibility == ViewStates.Visible && !(v.ParentGroup is DrawerLayout dl && dl.IsDrawer(v) && !dl.IsDrawerOpen(v));
        bool print = v.Id != View.NoId && v.Id != Android.Resource.Id.Content || v is AdapterView || v is DatePicker || v is TimePicker;
        var pad = new string(' ', depth * 2);
        if (print) sb.Append(pad).Append(Describe(v)).AppendLine(shown || v.Visibility != ViewStates.Visible ? "" : " (closed drawer)");
        if (!shown) return;
        int inner = print ? depth + 1 : depth;
        switch (v)
        {
            case Spinner s:
                var rows = s.DropDownRows;
                for (int k = 0; k < rows.Count; k++) sb.Append(pad).Append("  ").Append(k == s.SelectedItemPosition ? "> " : "  ").Append(k).Append(": ").AppendLine(RowText(rows[k]));
                return;
            case AdapterView a:
                if (a.ChildCount == 0) sb.Append(pad).AppendLine("  (no rows)");
                for (int k = 0; k < a.ChildCount; k++) sb.Append(pad).Append("  [").Append(k).Append("] ").AppendLine(RowText(a.GetChildAt(k)));
                return;
            case NavigationView n:
                foreach (var item in ((MenuImpl)n.Menu).Items.Where(x => x.IsVisible))
                    sb.Append(new string(' ', inner * 2)).Append("- ").Append(IdName(item.ItemId) is string nm ? "#" + nm + " " : "").Append('"').Append(item.Title).Append('"')
                      .AppendLine(item.IsChecked ? " (checked)" : item.IsEnabled ? "" : " (disabled)");
                break;
        }
        if (v is ViewGroup g) for (int k = 0; k < g.ChildCount; k++) Dump(g.GetChildAt(k), inner, sb);
    }

    public static List<string> TakeToasts() { lock (Sync) { var l = State.Toasts.ToList(); State.Toasts.Clear(); return l; } }
    public static List<Intent> TakeExternalIntents() { lock (Sync) { var l = State.External.ToList(); State.External.Clear(); return l; } }
    public static List<Exception> TakeErrors() { lock (Sync) { var l = State.Errors.ToList(); State.Errors.Clear(); return l; } }
    public static IReadOnlyList<NotificationRecord> Notifications { get { lock (Sync) return State.Notifications.ToList(); } }
    public static IReadOnlyList<AlarmRecord> Alarms { get { lock (Sync) return State.Alarms.OrderBy(a => a.TriggerTime).ToList(); } }
    public static IReadOnlyList<LogEntry> LogEntries { get { lock (Sync) return State.Log.ToList(); } }

    /// <summary>"ACTION data extras" (a chooser shows its target).</summary>
    public static string DescribeIntent(Intent i)
    {
        if (i == null) return "";
        if (i.Action == Intent.ActionChooser && i.ExtrasOrNull?.Get(Intent.ExtraIntent) is Intent target)
            return "chooser \"" + i.ExtrasOrNull.GetString(Intent.ExtraTitle) + "\": " + DescribeIntent(target);
        var parts = new List<string> { i.Action ?? "(no action)" };
        if (i.Data != null) parts.Add(i.Data.ToString());
        if (i.Type != null) parts.Add("type=" + i.Type);
        if (i.ComponentType != null) parts.Add(i.ComponentType.Name);
        if (i.ExtrasOrNull != null && !i.ExtrasOrNull.IsEmpty) parts.Add(i.ExtrasOrNull.Describe());
        return string.Join(" ", parts).Replace("\n", "\\n");
    }

    // ---------------- actions ----------------
    /// <summary>Taps the view with this id; with a row number, the one in that row of the list that holds it.</summary>
    public static void Tap(string idName, int row = -1) => Act(() =>
    {
        var v = FindViewCore(idName, false, row);
        if (v != null) { TapCore(v); return; }
        int id = IdOf(idName);
        if (id != 0 && OpenDialog == null)
            foreach (var nav in NavigationViews())
                if (nav.Menu.FindItem(id) is IMenuItem item)
                {
                    if (!item.IsVisible || !item.IsEnabled) throw new HostException("menu item #" + idName + " is " + (item.IsVisible ? "disabled" : "hidden"));
                    nav.Select(item);
                    return;
                }
        FindViewCore(idName, true);
    });
    public static void Tap(View view) => Act(() => TapCore(view));

    static void Usable(View v)
    {
        if (!IsShown(v)) throw new HostException(Label(v) + " is not shown");
        if (!v.Enabled) throw new HostException(Label(v) + " is disabled");
    }
    static string Label(View v) => IdName(v.Id) is string n ? "#" + n : v.GetType().Name;

    // A touch goes to the first clickable view from the one touched upwards; a row that nothing takes is the list's item click.
    static void TapCore(View v)
    {
        Usable(v);
        if (v is SwipeRefreshLayout srl) { srl.PerformRefresh(); return; }
        if (v is Spinner) throw new HostException("a spinner is picked: pick " + Label(v) + " N");
        if (v.FocusableInTouchMode) v.RequestFocus();
        for (var u = v; u != null; u = u.ParentGroup)
        {
            if (u.Clickable) { u.PerformClick(); return; }
            if (u.ParentGroup is AdapterView av && !(av is Spinner)) { ItemClick(av, u); return; }
        }
        WriteLog("D", "Host", "tap on " + Label(v) + ": nothing takes it");
    }

    static void ItemClick(AdapterView av, View row)
    {
        int pos = av.RowPosition(row);
        if (av is ListView lv && !lv.IsFixedRow(pos) && lv.Adapter != null && !lv.Adapter.IsEnabled(pos - lv.HeaderViewsCount)) throw new HostException("row " + pos + " is disabled");
        if (!(av is ListView) && av.RawAdapter is IListAdapter la && !la.IsEnabled(pos)) throw new HostException("row " + pos + " is disabled");
        av.PerformItemClick(row, pos, av.RowId(pos));
    }

    public static void Type(string idName, string text) => Act(() =>
    {
        var v = FindViewCore(idName, true);
        Usable(v);
        if (!(v is EditText et)) throw new HostException(Label(v) + " is not a text field");
        et.RequestFocus();
        if (et.Text.Length > 0) et.Replace(0, et.Text.Length, "", true);
        foreach (var c in text ?? "") et.Replace(et.Text.Length, et.Text.Length, c.ToString(), true);
    });

    public static void Check(string idName, int row = -1) => Act(() =>
    {
        var v = FindViewCore(idName, true, row);
        Usable(v);
        if (v is CompoundButton cb) { cb.PerformClick(); return; }
        if (!(v is ICheckable c)) throw new HostException(Label(v) + " cannot be checked");
        for (var u = v; u.ParentGroup != null; u = u.ParentGroup) if (u.ParentGroup is AbsListView av) { ItemClick(av, u); return; }
        c.Toggle();
    });

    public static void Pick(string idName, int position) => Act(() =>
    {
        var v = FindViewCore(idName, true);
        Usable(v);
        if (v is Spinner s)
        {
            if (s.Adapter == null || position < 0 || position >= s.Adapter.Count) throw new HostException(Label(v) + " has no item " + position);
            s.SetSelection(position);
            s.CheckSelectionChanged();
            return;
        }
        if (!(v is AdapterView av)) throw new HostException(Label(v) + " is not a list or spinner");
        if (av.Dirty) av.Render();
        if (position < 0 || position >= av.ChildCount) throw new HostException(Label(v) + " has no row " + position);
        ItemClick(av, av.GetChildAt(position));
    });

    static AlertDialog Alert()
    {
        var d = OpenDialog ?? throw new HostException("no dialog is open");
        return d as AlertDialog ?? throw new HostException("the dialog has no buttons or items of its own: tap its views");
    }
    public static void DialogButton(string which) => Act(() =>
    {
        int w = which == "positive" ? App.DialogButton.Positive : which == "negative" ? App.DialogButton.Negative : which == "neutral" ? App.DialogButton.Neutral
            : throw new HostException("dialog buttons are positive, negative and neutral");
        Alert().Press(w);
    });
    public static void DialogItem(int index) => Act(() => Alert().PressItem(index));
    public static void DialogDate(int year, int month, int day) => Act(() =>
    {
        var d = OpenDialog ?? throw new HostException("no dialog is open");
        var picker = d is DatePickerDialog dp ? dp.DatePicker : d.ContentRoot.Walk().OfType<DatePicker>().FirstOrDefault() ?? throw new HostException("the dialog has no date picker");
        picker.SetByUser(new DateTime(year, month, day));
        Confirm(d, picker);
    });
    public static void DialogTime(int hour, int minute) => Act(() =>
    {
        var d = OpenDialog ?? throw new HostException("no dialog is open");
        var picker = d.ContentRoot.Walk().OfType<TimePicker>().FirstOrDefault() ?? throw new HostException("the dialog has no time picker");
        picker.SetByUser(hour, minute);
        Confirm(d, picker);
    });
    // A picker dialog (framework, or an alert whose whole view is the picker) is answered with its positive button.
    static void Confirm(Dialog d, View picker)
    {
        if (d is AlertDialog a && (d is DatePickerDialog || d is TimePickerDialog || a.CustomView == picker) && a.Buttons.ContainsKey(App.DialogButton.Positive))
            a.Press(App.DialogButton.Positive);
    }

    public static void Back() => Act(() =>
    {
        var d = OpenDialog;
        if (d != null) { d.OnBackPressed(); return; }
        var top = TopActivity ?? throw new HostException("no activity");
        var drawer = top.ContentFrame.Walk().OfType<DrawerLayout>().FirstOrDefault(x => x.AnyOpen);
        if (drawer != null) { drawer.CloseDrawers(); return; }
        top.OnBackPressed();
    });

    public static void FireAlarm(int index) => Act(() =>
    {
        var list = Alarms;
        if (index < 0 || index >= list.Count) throw new HostException("no alarm " + index);
        var a = list[index];
        // The chosen alarm fires at once, whatever its trigger time, whereas AlarmManager delivers
        // only when that time comes. A repeating alarm is moved on by exactly one interval from
        // its old trigger time, not from now, so one whose time has passed may still lie in the
        // past after firing.
        lock (Sync) { if (a.IntervalMillis > 0) a.TriggerAtMillis += a.IntervalMillis; else State.Alarms.Remove(a); }
        a.Operation.Perform();
    });

    public static void OpenNotification(int index) => Act(() =>
    {
        var list = Notifications;
        if (index < 0 || index >= list.Count) throw new HostException("no notification " + index);
        var n = list[index];
        if ((n.Notification.Flags & NotificationFlags.AutoCancel) != 0) lock (Sync) State.Notifications.Remove(n);
        if (n.ContentIntent == null) WriteLog("W", "Host", "the notification has no content intent");
        else n.ContentIntent.Perform();
    });

    public static void SendBroadcast(string action) => SendBroadcast(new Intent(action));
    public static void SendBroadcast(Intent intent) => Act(() => Broadcasts.Send(intent, false));

    public static void FollowLink(string webViewIdName, string url) => Act(() =>
    {
        var v = FindViewCore(webViewIdName, true) as Android.Webkit.WebView ?? throw new HostException("#" + webViewIdName + " is not a WebView");
        v.FollowLink(url);
    });
}
