// Stand-in of the pharmacy web service for local runs: starts BackendServer on 127.0.0.1 and runs until
// killed, Ctrl-C, a "quit" line, or the end of standard input (when stdin is a pipe or terminal, not /dev/null).
using System;
using System.IO;
using System.Threading;

namespace Backend;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 5080; string data = null; bool watchStdin = true;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--no-stdin") watchStdin = false;
            else { Console.Error.WriteLine("usage: Backend [--port N (default 5080, 0 = any free)] [--data DIR] [--no-stdin]"); return 2; }
        }
        data = data ?? BackendServer.DefaultDataDir();
        if (!File.Exists(Path.Combine(data, "company.json"))) { Console.Error.WriteLine("no company.json in " + data); return 2; }
        var stop = new ManualResetEventSlim();
        using (var server = new BackendServer(data, port))
        {
            server.Start();
            Console.WriteLine("Backend stand-in listening on " + server.BaseUrl + " (data: " + server.DataDir + ")");
            Console.Out.Flush();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            if (watchStdin && !StdinIsDevNull())
                new Thread(() =>
                {
                    try { string line; while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { } } catch { }
                    stop.Set();
                }) { IsBackground = true }.Start();
            stop.Wait();
            Console.WriteLine("Backend stand-in stopped");
        }
        return 0;
    }

    static bool StdinIsDevNull()
    {
        try { return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null"; } catch { return false; }
    }
}
