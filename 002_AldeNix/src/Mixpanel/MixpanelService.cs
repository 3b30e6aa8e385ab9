/*
 * Sends analytics events to Mixpanel through one shared instance, which Initialize must create
 * before Track can succeed. The constructor builds the client, installs this class's JSON
 * serializer and HTTP post on the global Mixpanel config, and fills the static DefaultProperties
 * with device and app details. Each MixpanelEvent copies those properties when it is constructed,
 * so events made before Initialize start empty. Track returns at once and does its work on a
 * thread-pool thread: it adds the Wifi property, sends the event, and reports any exception to
 * Raygun instead of throwing.
 */
using Android.Runtime;
using AldeNix.Properties;

namespace AldeNix.Mixpanel
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;

    using Android.Content;
    using Android.Content.PM;
    using Android.Net.Wifi;
    using Android.OS;
    using Android.Telephony;
    using Android.Views;

    using global::Mixpanel;

    using Mindscape.Raygun4Net;

    using RalsaNexBusiness.fastJson;
    using RalsaNexBusiness.Preferences;
	using RalsaNexBusiness.Repositories;

    /// <summary>
    /// Service for Mixpanel
    /// </summary>
    public class MixpanelService
    {
        private static MixpanelService _instance;
        private readonly MixpanelClient _client;

        /// <summary>
        /// Null until Initialize runs, and replaced each time Initialize runs again.
        /// </summary>
        public static Dictionary<String, Object> DefaultProperties;

        /// <summary>
        /// Constructs a new Mixpanel Service
        /// </summary>
        /// <param name="context">The application context</param>
        /// <param name="preferences">The current shared preferences</param>
        private MixpanelService(Context context, IPreferences preferences)
        {
            _client = new MixpanelClient(MixpanelKeys.MixpanelApiKey());
            // Set on the global config rather than on _client; ToJson is bound to this instance.
            MixpanelConfig.Global.SerializeJsonFn = ToJson;
            MixpanelConfig.Global.HttpPostFn = Post;

            var wm = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var display = wm.DefaultDisplay;
            var size = new Android.Graphics.Point();
            // GetSize fills the Point with the display's width in X and height in Y.
            display.GetSize(size);

            var telephoneManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);

            // A collection initializer calls Add for each entry, so a repeated key would throw
            // ArgumentException here.
            DefaultProperties = new Dictionary<string, object>
                {
                    {"Manufacturer", Build.Manufacturer},
                    {"Carrier", telephoneManager.NetworkOperatorName},
                    {"Model", Build.Model},
                    {"DeviceModel", Build.Device},
                    {"App Release", context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName},
                    {"App Version", context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode},
                    {"Screen Height", size.Y},
                    {"Screen Width", size.X},
                    {"Mixpanel Library", "Xamarin Android"},
                    {"Device ID", preferences.UUID},
                    {"Library Version", "3.0.0"},
                    {String.Empty, String.Empty},
                    {"AppCode", CompanyRepository.i.Company.name},
                    {"Operating System", "Android" },
                    {"OS Version", Build.VERSION.SdkInt }
                };
        }

        /// <summary>
        /// Returns the current instance of Mixpanel service
        /// </summary>
        public static MixpanelService Instance
        {
            get
            {
                // Track reads this on a pool thread, so an uninitialized service is reported to
                // Raygun there rather than thrown to the caller.
                if (_instance == null)
                    throw new InvalidOperationException("Mixpanel Service has not been initialized");
                return _instance;
            }
        }

        /// <summary>
        /// Initializes the Mixpanel service
        /// </summary>
        /// <param name="context">The application context</param>
        /// <param name="preferences">The current shared preferences</param>
        public static void Initialize(Context context, IPreferences preferences)
        {
            _instance = new MixpanelService(context, preferences);
        }

        /// <summary>
        /// Track's an <see cref="MixpanelEvent"/>
        /// </summary>
        /// <param name="mEvent">The <see cref="MixpanelEvent"/> to track</param>
        /// <param name="context">The application context</param>
        public static void Track(MixpanelEvent mEvent, Context context)
        {
            // The queued work captures the application context rather than the context passed in.
            var appContext = context.ApplicationContext;
            ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        // Properties.Add throws on a duplicate key, so tracking the same event
                        // object twice fails here and the second attempt is reported to Raygun.
                        AddDynamicProperties(mEvent, appContext);
                        Instance._client.Track(mEvent.Name, mEvent.Properties);
                    }
                    catch (Exception e)
                    {
                        RaygunClient.Current.Send(e);
                    }
                });
        }

        /// <summary>
        /// Track an <see cref="MixpanelEvent"/> by name
        /// </summary>
        /// <param name="name">The name of the event</param>
        /// <param name="context">The application context</param>
        public static void Track(String name, Context context)
        {
            Track(new MixpanelEvent(name), context);
        }

        public static void AddDynamicProperties(MixpanelEvent mEvent, Context context)
        {
            var wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            mEvent.AddProperty("Wifi", wifiManager.IsWifiEnabled);
        }

        /// <summary>
        /// Serializes an object into JSON
        /// </summary>
        public String ToJson(Object content)
        {
            return JSON.Instance.ToJSON(content, false, true, false, false);
        }

        /// <summary>
        /// Posts an event to Mixpanel, returning whether it succeeded synchronously
        /// </summary>
        private static bool Post(string url, string content)
        {
            // Blocks until the upload finishes. The call counts as a success only when the
            // response body is exactly "1", and network failures come out as WebClient exceptions
            // rather than false.
            var response = new WebClient().UploadString(url, content);
            return response == "1";
        }
    }
}
