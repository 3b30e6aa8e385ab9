/*
 * Registers the device for Google Cloud Messaging and mirrors that registration on a subscription
 * server. Subscribe and Unsubscribe start the GCM registration or unregistration. OnSubscribed and
 * OnUnsubscribed store the token, set GCMRegistrar's on-server flag and run a background task that
 * posts or deletes a JSON subscription at the stored URI. companyName is saved by Subscribe or
 * Unsubscribe and read later by SendRequest, so one of them has to run before the server request
 * is sent.
 */
using System;
using System.Net;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using RalsaNexBusiness.fastJson;
using AldeNix.PocketMessaging.GCM.GcmSharp;

namespace AldeNix.PocketMessaging.GCM
{
	public class GCMPushSubscriber : IPushSubscriber
	{
		private const string TAG = "GCMPushSubscriber";
		private static GCMPushSubscriber i;

		private Context context;
		private readonly Uri subscriptionUri;
		private string companyName;
		private string subscriptionToken;

		private GCMPushSubscriber(Context context, Uri subscriptionUri)
		{
			this.context = context;
			this.subscriptionUri = subscriptionUri;
		}

		/// <summary>
		/// Only the first call creates the instance; later calls return it and ignore their
		/// arguments, while the Instance setter can still replace it.
		/// </summary>
		public static GCMPushSubscriber initialize(Context context, Uri subscriptionUri)
		{
			if (i == null)
			{
				Instance = new GCMPushSubscriber(context, subscriptionUri);
			}
			return i;
		}

		public static GCMPushSubscriber Instance
		{
			get { return i; }
			set { i = value; }
		}

		public void Subscribe(string companyName)
		{
			this.companyName = companyName;
			GCMRegistrar.CheckManifest(context);
			GCMRegistrar.CheckDevice(context);

			var registrationId = GCMRegistrar.GetRegistrationId(context);
			// An empty id means the device has no GCM registration yet, so registration is
			// requested with the sender id; otherwise nothing is sent.
			if (registrationId.Equals(string.Empty))
			{
				Log.Info(TAG, string.Format("Attempting to register device to Google"));
				GCMRegistrar.Register(context, new string[] { RalsaNexGCMConstants.SENDER_ID });
			}
			else
			{
				Log.Info(TAG, string.Format("Already registered device with DeviceToken[{0}] to Google", registrationId));
			}
		}

		public void Unsubscribe(string companyName)
		{
			this.companyName = companyName;
			if (GCMRegistrar.IsRegistered(context))
			{
				Log.Debug(TAG, "Device registration state: true");
				// Unregistration is requested only when the server flag is also set; a device
				// registered with Google but not with the server is left as it is.
				if (GCMRegistrar.IsRegisteredOnServer(context))
				{
					Log.Debug(TAG, "Server registration state: true");
					Log.Info(TAG, string.Format("Attempting to unregister device with DeviceId[{0}] from server",
						GCMRegistrar.GetRegistrationId(context)));

					GCMRegistrar.UnRegister(context);
				}
			}
			else
			{
				Log.Debug(TAG, "Device registration state: false");
				Log.Info(TAG, "Cannot unregister: device is already unregistered");
			}
		}

		public void OnSubscribed(string subscriptionToken)
		{
			this.subscriptionToken = subscriptionToken;
			GCMRegistrar.SetRegisteredOnServer(context, true /* registered to RalsaNex server */);
			new SyncWithServerAsyncTask(context, this).Execute(true);
		}

		public void OnUnsubscribed(string subscriptionToken)
		{
			this.subscriptionToken = subscriptionToken;
			GCMRegistrar.SetRegisteredOnServer(context, false /* registered to RalsaNex server */);
			new SyncWithServerAsyncTask(context, this).Execute(false);
		}

		public bool AddToServer()
		{
			return SendRequest("POST");
		}

		public bool RemoveFromServer()
		{
			return SendRequest("DELETE");
		}

		/// <summary>
		/// Sends the subscription token, company name, an empty location id and the gcm protocol as
		/// JSON with the given HTTP method, and returns true unless an exception is thrown.
		/// </summary>
		private bool SendRequest(string action)
		{
			Log.Debug(TAG, String.Format("{0}ing device[{1}] to RalsaNex server", action,
				GCMRegistrar.GetRegistrationId(context)));

			var response = string.Empty;
			try
			{
				using (var client = new WebClient())
				{
					client.Headers["Content-type"] = "application/json";
					client.Encoding = Encoding.UTF8;
					var dto = new SubscriptionDTO
					{
						subscription_token = subscriptionToken,
						company_name = companyName,
						location_id = string.Empty,
						protocol = "gcm"
					};
					var json = JSON.Instance.ToJSON(dto);
					response = client.UploadString(subscriptionUri, action, json);
				}
			}
			catch (Exception e)
			{
				Log.Error(TAG, string.Format("{0} to RalsaNex server failed: {1}", action, e.Message));
				// On failure the flag goes back to its state before the attempt: a failed DELETE
				// leaves it true, and a failed POST leaves it false.
				GCMRegistrar.SetRegisteredOnServer(context, action == "DELETE");
				return false;
			}

			return true;
		}

		private class SyncWithServerAsyncTask : AsyncTask
		{
			private readonly Context context;
			private readonly GCMPushSubscriber pushSubscriber;

			public SyncWithServerAsyncTask(Context context, GCMPushSubscriber pushSubscriber)
			{
				this.context = context;
				this.pushSubscriber = pushSubscriber;
			}

			protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
			{
				// The single argument picks the direction: true from OnSubscribed adds the
				// subscription, false from OnUnsubscribed removes it.
				bool subscribe = (bool)@params[0];
				return subscribe ? pushSubscriber.AddToServer() : pushSubscriber.RemoveFromServer();
			}

			protected override void OnPostExecute(Java.Lang.Object result)
			{
				Log.Debug(TAG, string.Format("Result: {0}", result.ToString()));
			}
		}
	}
}
