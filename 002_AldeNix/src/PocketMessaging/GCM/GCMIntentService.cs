/*
 * Handles push callbacks from the GCM base service. Registration and unregistration tokens are
 * logged and handed to the resolved push subscriber, and errors are logged. Each incoming message
 * posts a constant system notification that opens the home screen. Dependencies come from the
 * current TinyIoC container when the service is constructed, so IPreferences and IPushSubscriber
 * must already be registered before the service is created.
 */
using Android.Content;
using Android.App;
using Android.Util;
using AldeNix.PocketHome;
using RalsaNexBusiness.Preferences;

namespace AldeNix.PocketMessaging.GCM
{
    public class GCMIntentService : GcmSharp.GCMBaseIntentService
	{
        /// <summary>
        /// Looked up again on every message rather than once at construction.
        /// </summary>
        NotificationManager nm;
        /// <summary>
        /// Every message is posted under this same id, so a new notification replaces the one still
        /// shown instead of adding another.
        /// </summary>
        const int uniqueID = 2637352;
        const string TAG = ".GCMIntentService";
        IPreferences preferences;
        IPushSubscriber pushSubscriber;

		public GCMIntentService () 
            : base(RalsaNexGCMConstants.SENDER_ID)
		{
			var container = TinyIoCContainer.Current;
            preferences = container.Resolve<IPreferences>();
            pushSubscriber = container.Resolve<IPushSubscriber>();
		}
					
		protected override void OnMessage (Context context, Intent intent)
		{
            Android.Util.Log.Info("RalsaNex", "Received a message");
            string some = intent.GetStringExtra("some_data");
			nm = (NotificationManager) GetSystemService(NotificationService);
			
			Intent notIntent = new Intent(this,typeof(HomeScreenActivity));
			// With request code 0 and no flags, repeated messages get back the existing matching
			// PendingIntent for the same home-screen intent.
			PendingIntent notPendIntent = PendingIntent.GetActivity(this,0,notIntent,0);
			
			string subject = "This is a message.";
			string title = "RalsaNex";
			
			// Uses the older Notification constructor and SetLatestEventInfo; Defaults set to All
			// adds the default sound, vibration and lights.
			Notification notification = new Notification(Resource.Drawable.icon, "RalsaNex Message");
			notification.SetLatestEventInfo(this,title,subject,notPendIntent);
			notification.Defaults = NotificationDefaults.All;

            nm.Notify(uniqueID, notification);
		}
		
		protected override void OnError (Context context, string errorId)
		{
            Log.Error(TAG, "Push registration error [" + errorId + "]");
		}

        protected override void OnRegistered(Context context, string subscriptionToken)
        {
            Log.Info(TAG, "Successfully registered device to Google with DeviceToken[" + subscriptionToken + "]");
            // The token is passed on only after logging, and nothing else is done with it here.
            pushSubscriber.OnSubscribed(subscriptionToken);
        }

        protected override void OnUnRegistered(Context context, string subscriptionToken)
        {
            Log.Info(
                TAG, "Successfully un-registered device from Google with DeviceToken["
                + subscriptionToken + "]");
            pushSubscriber.OnUnsubscribed(subscriptionToken);
        }
	}

	public class RalsaNexGCMConstants
	{
		public const string SENDER_ID = "YOUR_GCM_SENDER_ID";
	}

}
