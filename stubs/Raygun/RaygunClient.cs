// Stand-in for Raygun4Net (Mindscape.Raygun4Net), the crash-reporting client the app attaches at
// start. It sends nothing anywhere: each report, after the app's SendingMessage handlers have seen
// it, is written to the device's log (Android.Util.Log, tag "Raygun").
// Members are the ones the app calls: Attach(key), Current, SendingMessage (e.Message.Details.Tags),
// Send / SendInBackground with and without tags, and User.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        const string LogTag = "Raygun";
        static RaygunClient current;
        static int unhandledHooked;

        RaygunClient()
        {
        }

        /// <summary>The client made by the last Attach; null before any.</summary>
        public static RaygunClient Current
        {
            get { return current; }
        }

        /// <summary>
        /// Makes the client that Current returns and reports exceptions nobody caught. Attaching again
        /// (a new start of the app in the same process) replaces the client, not the hook.
        /// </summary>
        public static void Attach(string apiKey)
        {
            current = new RaygunClient();
            Android.Util.Log.Info(LogTag, string.IsNullOrEmpty(apiKey)
                ? "Attached without an API key"
                : "Attached; reports are written to this log and sent nowhere");
            if (Interlocked.Exchange(ref unhandledHooked, 1) == 0)
            {
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    var client = current;
                    if (client != null && e.ExceptionObject is Exception ex)
                        client.Send(ex, new List<string> { "UnhandledException" });
                };
            }
        }

        /// <summary>Raised with each report before it is written; handlers may change its details.</summary>
        public event EventHandler<RaygunSendingMessageEventArgs> SendingMessage;

        /// <summary>The user each later report is tied to.</summary>
        public string User { get; set; }

        public void Send(Exception exception)
        {
            Send(exception, null);
        }

        public void Send(Exception exception, IList<string> tags)
        {
            Deliver(BuildMessage(exception, tags));
        }

        public void SendInBackground(Exception exception)
        {
            SendInBackground(exception, null);
        }

        public void SendInBackground(Exception exception, IList<string> tags)
        {
            // The report is taken now (time, user, tags); only the handlers and the writing wait.
            var message = BuildMessage(exception, tags);
            ThreadPool.QueueUserWorkItem(_ => Deliver(message));
        }

        RaygunMessage BuildMessage(Exception exception, IList<string> tags)
        {
            return new RaygunMessage
            {
                OccurredOn = DateTime.UtcNow,
                Details = new RaygunMessageDetails
                {
                    Error = exception,
                    User = User,
                    Tags = tags == null ? null : new List<string>(tags),
                },
            };
        }

        void Deliver(RaygunMessage message)
        {
            // A crash reporter must never be the crash: failures here only reach the log.
            try
            {
                SendingMessage?.Invoke(this, new RaygunSendingMessageEventArgs(message));
                Android.Util.Log.Error(LogTag, Format(message));
            }
            catch (Exception e)
            {
                Android.Util.Log.Error(LogTag, "Could not write a crash report: " + e);
            }
        }

        static string Format(RaygunMessage message)
        {
            var d = message.Details;
            var tags = d.Tags == null ? "(none)" : string.Join(", ", d.Tags);
            var error = d.Error == null ? "(no exception)" : d.Error.ToString();
            return "Crash report " + message.OccurredOn.ToString("yyyy-MM-dd HH:mm:ss") + " UTC"
                + " (not sent)\nuser: " + (d.User ?? "(none)")
                + "\ntags: " + tags
                + "\n" + error;
        }
    }

    public class RaygunSendingMessageEventArgs : EventArgs
    {
        public RaygunSendingMessageEventArgs(RaygunMessage message)
        {
            Message = message;
        }

        public RaygunMessage Message { get; private set; }
    }

    public class RaygunMessage
    {
        internal DateTime OccurredOn { get; set; }

        public RaygunMessageDetails Details { get; internal set; }
    }

    public class RaygunMessageDetails
    {
        /// <summary>May be null when the report was sent without tags.</summary>
        public IList<string> Tags { get; set; }

        internal string User { get; set; }

        internal Exception Error { get; set; }
    }
}
