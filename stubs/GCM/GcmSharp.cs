// Stand-in for the GCM push client the app's PocketMessaging/GCM files use (namespace
// AldeNix.PocketMessaging.GCM.GcmSharp: GCMRegistrar and GCMBaseIntentService, in the style of
// Google's GCM client library). There is no Google service here: registration makes an id on the
// device and, like the real client, hands it to the app's intent service with an intent; messages
// come from the stand-in device.
//
// How it goes, as with the real client:
//   GCMRegistrar.Register(context, senderIds)  -> a REGISTRATION intent with "registration_id"
//       (sender ids + ":" + a new random GUID) started on the app's GCMBaseIntentService subclass,
//       which keeps the id in the "com.google.android.gcm" shared preferences and calls
//       OnRegistered(context, id); a blank sender id gives "error" = "INVALID_SENDER" -> OnError.
//   GCMRegistrar.UnRegister(context)           -> a REGISTRATION intent with "unregistered" = the
//       old id; the service forgets the id and calls OnUnRegistered(context, oldId).
// The app's service class is found by scanning the app's assemblies (the host's app assembly and
// the given context's first, then any loaded assembly referencing this one) for a non-abstract
// GCMBaseIntentService subclass.
//
// Device-facing hook (static):
//   bool GCMRegistrar.DeliverMessage(Context context, IEnumerable<KeyValuePair<string, string>> extras)
//       The device's `push KEY=VALUE...`: a RECEIVE intent carrying those string extras is started
//       on the app's intent service, which calls OnMessage(context, intent). `context` is any app
//       context; null means the host's Application (AndroidHost.Application). The message is
//       delivered whether or not the app holds a registration id (the app never subscribes on its
//       own); the log says which. Returns false (and logs) when the app has no
//       GCMBaseIntentService subclass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

namespace AldeNix.PocketMessaging.GCM.GcmSharp
{
    public abstract class GCMBaseIntentService : IntentService
    {
        internal const string ActionRegistration = "com.google.android.c2dm.intent.REGISTRATION";
        internal const string ActionMessage = "com.google.android.c2dm.intent.RECEIVE";
        internal const string ExtraRegistrationId = "registration_id";
        internal const string ExtraUnregistered = "unregistered";
        internal const string ExtraError = "error";

        readonly string[] senderIds;

        protected GCMBaseIntentService(params string[] senderIds)
            : base("GCMIntentService")
        {
            this.senderIds = senderIds ?? new string[0];
        }

        protected abstract void OnMessage(Context context, Intent intent);

        protected abstract void OnError(Context context, string errorId);

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected override void OnHandleIntent(Intent intent)
        {
            switch (intent == null ? null : intent.Action)
            {
                case ActionMessage:
                    OnMessage(this, intent);
                    break;
                case ActionRegistration:
                    HandleRegistration(intent);
                    break;
                default:
                    Log.Warn(GCMRegistrar.LogTag, "Intent service got an intent it does not handle: " + (intent == null ? "null" : intent.Action));
                    break;
            }
        }

        void HandleRegistration(Intent intent)
        {
            var error = intent.GetStringExtra(ExtraError);
            var unregistered = intent.GetStringExtra(ExtraUnregistered);
            var registrationId = intent.GetStringExtra(ExtraRegistrationId);
            if (error != null)
            {
                OnError(this, error);
            }
            else if (unregistered != null)
            {
                GCMRegistrar.StoreRegistrationId(this, string.Empty);
                OnUnRegistered(this, unregistered);
            }
            else if (registrationId != null)
            {
                GCMRegistrar.StoreRegistrationId(this, registrationId);
                Log.Info(GCMRegistrar.LogTag, "Registered for senders [" + string.Join(",", senderIds) + "]");
                OnRegistered(this, registrationId);
            }
        }
    }

    public static class GCMRegistrar
    {
        internal const string LogTag = "GCMRegistrar";
        const string PrefsName = "com.google.android.gcm";
        const string KeyRegistrationId = "regId";
        const string KeyOnServer = "onServer";

        /// <summary>Throws when the device has no push service (GCM needs Android 2.2, API 8).</summary>
        public static void CheckDevice(Context context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if ((int)Build.VERSION.SdkInt < 8)
                throw new NotSupportedException("Device must be at least API level 8 (instead of " + (int)Build.VERSION.SdkInt + ")");
        }

        /// <summary>Throws when the app has no intent service to receive registrations and messages.</summary>
        public static void CheckManifest(Context context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (FindService(context) == null)
                throw new InvalidOperationException("The app declares no GCMBaseIntentService subclass");
        }

        public static void Register(Context context, params string[] senderIds)
        {
            var intent = ServiceIntent(context, GCMBaseIntentService.ActionRegistration);
            if (intent == null)
                return;
            if (senderIds == null || senderIds.Length == 0 || senderIds.Any(string.IsNullOrWhiteSpace))
                intent.PutExtra(GCMBaseIntentService.ExtraError, "INVALID_SENDER");
            else
                intent.PutExtra(GCMBaseIntentService.ExtraRegistrationId, string.Join(",", senderIds) + ":" + Guid.NewGuid().ToString("N"));
            context.StartService(intent);
        }

        public static void UnRegister(Context context)
        {
            var intent = ServiceIntent(context, GCMBaseIntentService.ActionRegistration);
            if (intent == null)
                return;
            intent.PutExtra(GCMBaseIntentService.ExtraUnregistered, GetRegistrationId(context));
            SetRegisteredOnServer(context, false);
            context.StartService(intent);
        }

        /// <summary>The id the app holds, or "" when it is not registered.</summary>
        public static string GetRegistrationId(Context context)
        {
            return Prefs(context).GetString(KeyRegistrationId, string.Empty) ?? string.Empty;
        }

        public static bool IsRegistered(Context context)
        {
            return GetRegistrationId(context).Length > 0;
        }

        public static bool IsRegisteredOnServer(Context context)
        {
            return Prefs(context).GetBoolean(KeyOnServer, false);
        }

        public static void SetRegisteredOnServer(Context context, bool flag)
        {
            Prefs(context).Edit().PutBoolean(KeyOnServer, flag).Commit();
        }

        /// <summary>Device-facing: delivers a push message (see the top of this file).</summary>
        public static bool DeliverMessage(Context context, IEnumerable<KeyValuePair<string, string>> extras)
        {
            context = context ?? Android.Host.AndroidHost.Application;
            if (context == null)
                throw new InvalidOperationException("No app is running to deliver a push message to");
            var intent = ServiceIntent(context, GCMBaseIntentService.ActionMessage);
            if (intent == null)
                return false;
            if (extras != null)
                foreach (var pair in extras)
                    intent.PutExtra(pair.Key, pair.Value);
            var id = GetRegistrationId(context);
            Log.Info(LogTag, id.Length > 0
                ? "Push message for registration " + id
                : "Push message delivered although the app holds no registration id");
            context.StartService(intent);
            return true;
        }

        internal static void StoreRegistrationId(Context context, string registrationId)
        {
            var editor = Prefs(context).Edit();
            editor.PutString(KeyRegistrationId, registrationId);
            if (registrationId.Length == 0)
                editor.PutBoolean(KeyOnServer, false);
            editor.Commit();
        }

        static ISharedPreferences Prefs(Context context)
        {
            return context.GetSharedPreferences(PrefsName, FileCreationMode.Private);
        }

        static Intent ServiceIntent(Context context, string action)
        {
            var service = FindService(context);
            if (service == null)
            {
                Log.Error(LogTag, "No GCMBaseIntentService subclass in the app: nothing to hand " + action + " to");
                return null;
            }
            var intent = new Intent(context, service);
            intent.SetAction(action);
            return intent;
        }

        static Type FindService(Context context)
        {
            var own = typeof(GCMBaseIntentService).Assembly;
            var ownName = own.GetName().Name;
            var first = new[] { Android.Host.AndroidHost.AppAssembly, context.GetType().Assembly }.Where(a => a != null).ToList();
            var assemblies = first.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !first.Contains(a))).Distinct();
            foreach (var assembly in assemblies)
            {
                if (assembly == own || assembly.IsDynamic
                    || !assembly.GetReferencedAssemblies().Any(r => r.Name == ownName))
                    continue;
                var services = LoadableTypes(assembly)
                    .Where(t => !t.IsAbstract && typeof(GCMBaseIntentService).IsAssignableFrom(t))
                    .OrderBy(t => t.Name == "GCMIntentService" ? 0 : 1)
                    .ToList();
                if (services.Count > 0)
                    return services[0];
            }
            return null;
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
