// The stand-in device that starts the app off-device: it boots 002_AldeNix on the stand-in Android host as Android
// would (the [Application] class, then the [Activity(MainLauncher = true)] activity), prints the screen, and reads
// commands, one per line, from standard input, printing the screen again after each. `help` lists the commands.
//
// usage: Device [--fresh] [--data DIR] [--log]
//   --data DIR  the device's data folder (databases, prefs, company.json, reminders.json); kept between starts.
//               Default: .device-data/ under the repo root (else ~/.ralsanex-device). Setting: RALSANEX_DEVICE_DATA.
//   --fresh     wipe the data folder first (a first start). Setting: RALSANEX_DEVICE_FRESH=1.
//   --log       echo the device's log (logcat) to standard error.
// The app reads the pharmacy web service's address from RALSANEX_BASE_URL (see start.sh).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using AldeNix.PocketMessaging.GCM.GcmSharp;
using ZXing.Mobile;

namespace Device;

public static class Program
{
    const string Help = @"commands:
  tap ID [N]                  tap a view, a menu or drawer item (ID without '#'); N: the view in list row [N]
  type ID TEXT                type TEXT into a field (replaces its text)
  check ID [N]                toggle a check box / switch / radio button (N: in list row [N])
  pick ID N                   select spinner item N, or click list row N
  dialog positive|negative|neutral|N   press a dialog button, or its item N
  dialog date YYYY-MM-DD      set the dialog's date picker (and confirm)
  dialog time HH:MM           set the dialog's time picker (and confirm)
  back                        the back key (closes the camera while a scan is open)
  drawer                      open or close the activity's drawer (the swipe from the screen's edge)
  scan TEXT                   what the camera reads (now, or at the next scan)
  push KEY=VALUE...           a push message to the app (a word without '=' continues the last value)
  alarms | fire N             list the alarms | alarm N goes off
  notifications | open N      list the notifications | tap notification N
  boot                        the BOOT_COMPLETED broadcast
  launch                      tap the app's icon (when the app is closed)
  screen | log [N] | help     print the screen again | the last N log lines (20) | this list
  quit                        (also the end of input)";

    public static int Main(string[] args)
    {
        bool fresh = Environment.GetEnvironmentVariable("RALSANEX_DEVICE_FRESH") is "1" or "true";
        bool log = false;
        string data = Environment.GetEnvironmentVariable("RALSANEX_DEVICE_DATA");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--fresh") fresh = true;
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--log") log = true;
            else { Console.Error.WriteLine("usage: Device [--fresh] [--data DIR] [--log]"); return 2; }
        }
        data = Path.GetFullPath(string.IsNullOrEmpty(data) ? DefaultDataDir() : data);
        if (log) AndroidHost.LogWriter = Console.Error;

        Console.WriteLine("Stand-in device: data " + data + (fresh ? " (fresh)" : "") + ", web service "
            + (Environment.GetEnvironmentVariable("RALSANEX_BASE_URL") ?? "(RALSANEX_BASE_URL not set: the app's default)"));
        try { AndroidHost.Boot(typeof(AldeNix.RalsaNexApplication).Assembly, data, fresh); }
        catch (Exception e) { PrintException(e, "boot"); }
        PrintScreen();

        bool echo = Console.IsInputRedirected;
        while (true)
        {
            if (!echo) { Console.Write("> "); Console.Out.Flush(); }
            var line = Console.ReadLine();
            if (line == null) break;
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("//")) continue;
            if (echo) Console.WriteLine("> " + line);
            if (line == "quit" || line == "exit") break;
            bool show;
            try { show = Run(line); }
            catch (HostException e) { Console.WriteLine("error: " + e.Message); continue; }
            catch (UsageException e) { Console.WriteLine("error: " + e.Message); continue; }
            catch (Exception e) { PrintException(e, "the command"); show = true; }
            if (show) PrintScreen();
        }
        try { AndroidHost.Shutdown(); } catch (Exception) { }
        return 0;
    }

    sealed class UsageException : Exception { public UsageException(string m) : base(m) { } }

    /// <summary>Runs one command; true when the screen is to be printed after it.</summary>
    static bool Run(string line)
    {
        var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string cmd = w[0].ToLowerInvariant();
        string Arg(int i, string what) => i < w.Length ? w[i].TrimStart('#') : throw new UsageException(cmd + ": " + what + " missing");
        int Num(int i) => int.TryParse(Arg(i, "a number"), out var n) ? n : throw new UsageException(cmd + ": '" + w[i] + "' is not a number");
        string Rest(int words) => RestOf(line, words);
        switch (cmd)
        {
            case "tap": AndroidHost.Tap(Arg(1, "ID"), w.Length > 2 ? Num(2) : -1); return true;
            case "type": Arg(1, "ID"); AndroidHost.Type(w[1].TrimStart('#'), Rest(2)); return true;
            case "check": AndroidHost.Check(Arg(1, "ID"), w.Length > 2 ? Num(2) : -1); return true;
            case "pick": AndroidHost.Pick(Arg(1, "ID"), Num(2)); return true;
            case "back":
                // The camera's screen is on top while a scan is open: back closes it.
                if (MobileBarcodeScanner.CancelScan()) AndroidHost.WaitIdle(); else AndroidHost.Back();
                return true;
            case "drawer": Drawer(); return true;
            case "dialog": Dialog(w); return true;
            case "scan":
                {
                    var text = Rest(1);
                    if (text.Length == 0) throw new UsageException("scan: TEXT missing");
                    bool now = MobileBarcodeScanner.CameraReads(text);
                    if (!now) Console.WriteLine("(no scan is open: the camera keeps \"" + text + "\" for the next one)");
                    AndroidHost.WaitIdle();
                    return true;
                }
            case "push":
                {
                    var extras = PushExtras(Rest(1));
                    if (extras.Count == 0) throw new UsageException("push: KEY=VALUE missing");
                    if (AndroidHost.Application == null) throw new UsageException("the app is not running");
                    // The message reaches the app's intent service even when the app holds no
                    // registration id, unlike GCM, which delivers a message only to a registration
                    // id its sender addresses.
                    bool ok = AndroidHost.RunOnUi(() => GCMRegistrar.DeliverMessage(null, extras));
                    if (!ok) Console.WriteLine("(the app has no push message service: the message is dropped)");
                    AndroidHost.WaitIdle();
                    return true;
                }
            case "alarms":
                {
                    var list = AndroidHost.Alarms;
                    if (list.Count == 0) Console.WriteLine("(no alarms)");
                    for (int i = 0; i < list.Count; i++) Console.WriteLine("alarm " + i + ": " + list[i]);
                    return false;
                }
            case "fire": AndroidHost.FireAlarm(Num(1)); return true;
            case "notifications":
                {
                    var list = AndroidHost.Notifications;
                    if (list.Count == 0) Console.WriteLine("(no notifications)");
                    for (int i = 0; i < list.Count; i++) Console.WriteLine("notification " + i + ": " + list[i]);
                    return false;
                }
            case "open": AndroidHost.OpenNotification(Num(1)); return true;
            // The broadcast goes out whenever this command runs, even with the app open, whereas
            // Android sends BOOT_COMPLETED only once after the device starts and lets no app send
            // it.
            case "boot": AndroidHost.SendBroadcast(Android.Content.Intent.ActionBootCompleted); return true;
            // With an activity still open this refuses with an error, whereas on Android tapping
            // the icon of an app that is already open brings its task to the front.
            case "launch":
                if (AndroidHost.Application == null) throw new UsageException("the app is not booted");
                if (AndroidHost.TopActivity != null) throw new UsageException("the app is open already");
                AndroidHost.LaunchMain();
                return true;
            case "screen": return true;
            case "log":
                {
                    int n = w.Length > 1 ? Num(1) : 20;
                    foreach (var e in AndroidHost.LogEntries.TakeLast(n)) Console.WriteLine("log: " + e.ToString().Replace("\n", "\n     "));
                    return false;
                }
            case "help": case "?": Console.WriteLine(Help); return false;
            default: throw new UsageException("unknown command '" + w[0] + "' (help lists them)");
        }
    }

    static void Dialog(string[] w)
    {
        if (w.Length < 2) throw new UsageException("dialog: positive|negative|neutral|N|date YYYY-MM-DD|time HH:MM");
        switch (w[1].ToLowerInvariant())
        {
            case "positive": case "negative": case "neutral": AndroidHost.DialogButton(w[1].ToLowerInvariant()); return;
            case "date":
                if (w.Length < 3 || !DateTime.TryParseExact(w[2], "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var d))
                    throw new UsageException("dialog date: YYYY-MM-DD");
                AndroidHost.DialogDate(d.Year, d.Month, d.Day);
                return;
            case "time":
                var hm = w.Length > 2 ? w[2].Split(':') : new string[0];
                if (hm.Length != 2 || !int.TryParse(hm[0], out var h) || !int.TryParse(hm[1], out var m) || h < 0 || h > 23 || m < 0 || m > 59)
                    throw new UsageException("dialog time: HH:MM");
                AndroidHost.DialogTime(h, m);
                return;
            default:
                if (!int.TryParse(w[1], out var n)) throw new UsageException("dialog: positive|negative|neutral|N|date YYYY-MM-DD|time HH:MM");
                AndroidHost.DialogItem(n);
                return;
        }
    }

    static IEnumerable<NavigationView> Drawers() =>
        AndroidHost.Walk(AndroidHost.ContentView(AndroidHost.TopActivity)).OfType<NavigationView>().Where(n => n.Parent is DrawerLayout);

    /// <summary>Opens the first drawer, or closes it when open.</summary>
    static void Drawer()
    {
        if (AndroidHost.OpenDialog != null) throw new UsageException("a dialog is open: answer it first");
        AndroidHost.RunOnUi(() =>
        {
            var nav = Drawers().FirstOrDefault() ?? throw new UsageException("this screen has no drawer");
            var layout = (DrawerLayout)nav.Parent;
            if (layout.IsDrawerOpen(nav)) layout.CloseDrawers(); else layout.OpenDrawer(nav);
        });
        AndroidHost.WaitIdle();
    }

    /// <summary>The visible items of a closed drawer, so that they can be tapped (the host prints an open drawer's items).</summary>
    static string ClosedDrawers() => AndroidHost.RunOnUi(() =>
    {
        var sb = new System.Text.StringBuilder();
        if (AndroidHost.OpenDialog != null) return "";
        foreach (var nav in Drawers().Where(n => !((DrawerLayout)n.Parent).IsDrawerOpen(n)))
        {
            var items = new List<string>();
            for (int i = 0; i < nav.Menu.Size(); i++)
            {
                var item = nav.Menu.GetItem(i);
                if (!item.IsVisible) continue;
                var id = AndroidHost.IdName(item.ItemId);
                items.Add((id != null ? "#" + id + " " : "") + "\"" + item.Title + "\"" + (item.IsChecked ? " (checked)" : !item.IsEnabled ? " (disabled)" : ""));
            }
            sb.AppendLine("drawer #" + (AndroidHost.IdName(nav.Id) ?? "?") + " (closed): " + string.Join(", ", items));
        }
        return sb.ToString();
    });

    /// <summary>The line after its first n words, spacing kept.</summary>
    static string RestOf(string line, int n)
    {
        int i = 0;
        for (int k = 0; k < n; k++)
        {
            while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
            while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
        }
        return line.Substring(i).Trim();
    }

    /// <summary>KEY=VALUE words; a word without '=' continues the value before it (so values may hold spaces).</summary>
    static List<KeyValuePair<string, string>> PushExtras(string text)
    {
        var list = new List<KeyValuePair<string, string>>();
        foreach (var word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = word.IndexOf('=');
            if (eq > 0) list.Add(new KeyValuePair<string, string>(word.Substring(0, eq), word.Substring(eq + 1)));
            else if (list.Count > 0) list[^1] = new KeyValuePair<string, string>(list[^1].Key, list[^1].Value + " " + word);
            else throw new UsageException("push: '" + word + "' is not KEY=VALUE");
        }
        return list;
    }

    static void PrintScreen()
    {
        if (!AndroidHost.WaitIdle()) Console.WriteLine("(the app is still busy after " + AndroidHost.IdleTimeout.TotalSeconds + " s)");
        // The app's exceptions first, with their top frames, as a crash dialog would show them; the device keeps going.
        foreach (var e in AndroidHost.TakeErrors()) PrintException(e, "the app");
        string screen;
        try { screen = AndroidHost.Screen(); }
        catch (Exception e) { PrintException(e, "drawing the screen"); return; }
        Console.Write(screen);
        try { Console.Write(ClosedDrawers()); } catch (Exception e) { PrintException(e, "drawing the drawer"); }
        if (MobileBarcodeScanner.IsScanning) Console.WriteLine("(the camera is open: scan TEXT reads a code, back closes it)");
        Console.WriteLine("----");
        Console.Out.Flush();
    }

    static void PrintException(Exception e, string where)
    {
        while ((e is System.Reflection.TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
        Console.WriteLine("crash in " + where + ": " + e.GetType().FullName + ": " + e.Message);
        var frames = (e.StackTrace ?? "").Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0).Take(6);
        foreach (var f in frames) Console.WriteLine("    " + f);
        if (e.InnerException != null) Console.WriteLine("  inner: " + e.InnerException.GetType().FullName + ": " + e.InnerException.Message);
    }

    /// <summary>.device-data/ under the repo root (found from the working folder or the program's), else ~/.ralsanex-device.</summary>
    static string DefaultDataDir()
    {
        foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "RalsaNex.sln"))) return Path.Combine(dir.FullName, ".device-data");
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ralsanex-device");
    }
}
