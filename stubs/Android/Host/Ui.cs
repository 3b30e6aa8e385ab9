// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// the one UI thread ("main") with its queue, and the app's other threads the idle wait knows about.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Host;

internal static class Ui
{
    static readonly object _lock = new object();
    static readonly Queue<Action> _queue = new();
    static Thread _thread;
    static volatile bool _executing;
    static int _busy;
    internal static int PoolBaseline;
    internal static long TimerBaseline;
    internal static readonly SynchronizationContext Context = new UiContext();

    sealed class UiContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Ui.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    public static bool IsUiThread => Thread.CurrentThread == _thread;

    public static void EnsureStarted()
    {
        lock (_lock)
        {
            if (_thread != null) return;
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }
    }

    static void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(Context);
        while (true)
        {
            Action a;
            lock (_lock)
            {
                while (_queue.Count == 0) Monitor.Wait(_lock);
                a = _queue.Dequeue();
                _executing = true;
            }
            Execute(a);
            _executing = false;
        }
    }

    static void Execute(Action a)
    {
        try { a(); }
        catch (Exception e) { AndroidHost.ReportError(e, "UI thread"); }
    }

    public static void Post(Action a) { lock (_lock) { _queue.Enqueue(a); Monitor.PulseAll(_lock); } }
    /// <summary>Activity.RunOnUiThread: at once when already on the UI thread, else queued.</summary>
    public static void Run(Action a) { if (IsUiThread) a(); else Post(a); }


    /// <summary>Runs on the UI thread and waits for it; exceptions come back to the caller.</summary>
    public static void Invoke(Action a)
    {
        if (IsUiThread) { a(); return; }
        EnsureStarted();
        Exception error = null;
        using var done = new ManualResetEventSlim();
        Post(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
        done.Wait();
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }
    public static T Invoke<T>(Func<T> f) { T r = default; Invoke(() => { r = f(); }); return r; }

    public static void BusyInc() => Interlocked.Increment(ref _busy);
    public static void BusyDec() => Interlocked.Decrement(ref _busy);

    /// <summary>Thread-pool threads running work (the app's own background work), less the caller's.</summary>
    static int PoolBusy()
    {
        ThreadPool.GetMaxThreads(out var max, out _);
        ThreadPool.GetAvailableThreads(out var avail, out _);
        return max - avail - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
    }
    internal static int PoolBusyNow() => PoolBusy();

    static bool Busy(bool onUi)
    {
        lock (_lock) if (_queue.Count > 0 || (!onUi && _executing) || Volatile.Read(ref _busy) > 0) return true;
        return ThreadPool.PendingWorkItemCount > 0 || PoolBusy() > PoolBaseline || HttpWatch.InFlight > 0;
    }

    /// <summary>
    /// Processes queued UI work (on the UI thread itself, or by letting it run) until the app is idle:
    /// nothing queued or running on the UI thread, no IntentService / AsyncTask / broadcast in progress,
    /// no thread-pool work running, no HTTP request in flight; while more timers than at boot
    /// are pending (e.g. an awaited Task.Delay), it must stay quiet for 300 ms rather than 60 ms. Returns false on timeout.
    /// </summary>
    public static bool WaitIdle(TimeSpan timeout)
    {
        var deadline = Environment.TickCount64 + (long)timeout.TotalMilliseconds;
        long quietSince = -1;
        bool onUi = IsUiThread;
        while (true)
        {
            if (onUi)
            {
                Action a = null;
                lock (_lock) if (_queue.Count > 0) a = _queue.Dequeue();
                if (a != null) { Execute(a); quietSince = -1; continue; }
            }
            long now = Environment.TickCount64;
            if (!Busy(onUi)) { if (quietSince < 0) quietSince = now; else if (now - quietSince >= (Timer.ActiveCount > TimerBaseline ? 300 : 60)) return true; }
            else quietSince = -1;
            if (now > deadline) return false;
            if (onUi) { lock (_lock) if (_queue.Count == 0) Monitor.Wait(_lock, 10); }
            else Thread.Sleep(10);
        }
    }

    internal static void Reset() { lock (_lock) _queue.Clear(); Interlocked.Exchange(ref _busy, 0); }
}

/// <summary>Counts the app's HTTP requests in flight (HttpClient, WebClient) from the runtime's diagnostic events.</summary>
internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    internal static int InFlight;
    static int _started;
    internal static void Start() { if (Interlocked.Exchange(ref _started, 1) == 0) DiagnosticListener.AllListeners.Subscribe(new HttpWatch()); }
    public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
    }
    public void OnError(Exception error) { }
    public void OnCompleted() { }
}

/// <summary>The serial background thread of AsyncTask (Android's SERIAL_EXECUTOR).</summary>
internal static class Background
{
    static readonly Queue<Action> _q = new();
    static Thread _t;
    public static void Enqueue(Action a)
    {
        lock (_q)
        {
            _q.Enqueue(a);
            if (_t == null) { _t = new Thread(Loop) { IsBackground = true, Name = "AsyncTask" }; _t.Start(); }
            Monitor.PulseAll(_q);
        }
    }
    static void Loop()
    {
        while (true)
        {
            Action a;
            lock (_q) { while (_q.Count == 0) Monitor.Wait(_q); a = _q.Dequeue(); }
            a();
        }
    }
}
