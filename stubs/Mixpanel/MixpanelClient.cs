// Stand-in for the Mixpanel .NET analytics client (namespace Mixpanel: MixpanelClient, MixpanelConfig)
// that the app's Mixpanel/MixpanelService builds. It sends nothing anywhere: each tracked event
// (name and properties, as the JSON message the client would post) is written to the device's log
// (Android.Util.Log, tag "Mixpanel"). The app's HttpPostFn is kept but never called.
// Inside namespace Mixpanel the log is named global::Android, as Mixpanel.Android would shadow it.
using System;
using System.Collections.Generic;

namespace Mixpanel
{
    public class MixpanelConfig
    {
        static readonly MixpanelConfig global = new MixpanelConfig();

        /// <summary>Settings every client uses.</summary>
        public static MixpanelConfig Global
        {
            get { return global; }
        }

        /// <summary>Turns a message into JSON; when unset the client uses System.Text.Json.</summary>
        public Func<object, string> SerializeJsonFn { get; set; }

        /// <summary>(url, body) → success. Kept for the app; the stand-in posts nothing.</summary>
        public Func<string, string, bool> HttpPostFn { get; set; }
    }

    public class MixpanelClient
    {
        const string LogTag = "Mixpanel";
        readonly string token;

        public MixpanelClient(string token)
        {
            this.token = token;
        }

        /// <summary>
        /// Records one event: its properties plus the project token and the time, logged as the JSON
        /// message. Returns true once it is logged; a failing serializer throws to the caller.
        /// </summary>
        public bool Track(string @event, IDictionary<string, object> props)
        {
            if (string.IsNullOrEmpty(@event))
                throw new ArgumentException("An event needs a name", nameof(@event));

            var properties = props == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(props);
            properties["token"] = token;
            properties["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var message = new Dictionary<string, object>
            {
                { "event", @event },
                { "properties", properties },
            };

            var serialize = MixpanelConfig.Global.SerializeJsonFn;
            var json = serialize != null
                ? serialize(message)
                : System.Text.Json.JsonSerializer.Serialize(message);
            global::Android.Util.Log.Info(LogTag, "Tracked \"" + @event + "\" (not sent): " + json);
            return true;
        }
    }
}
