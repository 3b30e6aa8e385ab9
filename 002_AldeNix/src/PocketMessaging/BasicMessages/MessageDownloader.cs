/*
 * Fetches messages sent since the last sync. When any arrive, it posts a notification, appends
 * them to the stored message JSON and moves the stored sync mark forward. DownloadMessages drives
 * the flow: it turns LastMessageSync into a UTC round-trip string, issues a blocking GET, and
 * parses the body only on a 200 response. Every exception is caught and reported as false.
 */
using System;
using Android.Content;
using Android.App;
using Android.Support.V4.App;
using RalsaNexBusiness;
using System.Net.Http;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.fastJson;
using System.Net;
using AldeNix.Core.Extensions;
using System.Linq;
using System.Collections.Generic;

namespace AldeNix.PocketMessaging.BasicMessages
{
	public class MessageDownloader
	{
		private readonly ILogger _logger;
		private readonly IPreferences _sharedPrefs;
		private readonly ICompanyRepository _companyRepo;
		private readonly IUrlHelper _urlHelper;

		public MessageDownloader (ILogger logger, IPreferences preferences, ICompanyRepository companyRepo, IUrlHelper urlHelper)
		{
			_logger = logger;
			_sharedPrefs = preferences;
			_companyRepo = companyRepo;
			_urlHelper = urlHelper;
		}

		public bool DownloadMessages()
		{
			try 
			{
				// DateTime.Parse throws if LastMessageSync is null or unreadable; the catch below
				// then returns false.
				var sentSince = DateTime.Parse(_sharedPrefs.LastMessageSync)
					.ToUniversalTime()
					.ToString("o");
				HttpResponseMessage response = SendRequest(sentSince);

				HttpStatusCode statusCode = response.StatusCode;
				_logger.Debug ("Messages", "Response:" + statusCode.ToString() + " - " + response.Content.ReadAsStringAsync().Result);
				// Only 200 OK reads messages. Other statuses fall through and return false, while
				// an OK with an empty list still returns true without touching storage.
				if (statusCode == HttpStatusCode.OK) 
				{
					var messageContents = response.Content.ReadAsStringAsync().Result;
					var newMessages = MessageHelper.DeserializeMessages (messageContents);
					if (newMessages.Count > 0) 
					{
						ShowNotification(newMessages.Count);
						SaveNewMessages (newMessages);
						UpdateLastSyncTime (newMessages);
					}
					return true;
				}
			} 
			catch(Exception e)
			{
				_logger.Debug ("Messages", "Could not submit: " + e.GetType() + " - " + e.StackTrace + e.Message);
			}
			return false;
		}

		public HttpResponseMessage SendRequest (string sentSince)
		{
			_logger.Info ("Messages", _urlHelper.GetMessagesUrl(_companyRepo.Company.name, sentSince).ToString ());
			using (HttpClient client = new HttpClient ()) 
			{
				return client.GetAsync (_urlHelper.GetMessagesUrl(_companyRepo.Company.name, sentSince)).Result;
			}
		}

		public void ShowNotification(int count)
		{
			Context context = TinyIoCContainer.Current.Resolve<Context>().ApplicationContext;
			Intent notificationIntent = new Intent(context, typeof(MessagesActivity));
			// OneShot lets the pending intent be used once; tapping the notification opens the
			// message list.
			PendingIntent intent = PendingIntent.GetActivity (context, 0, notificationIntent, PendingIntentFlags.OneShot);

			var builder = new NotificationCompat.Builder(context)
				.SetContentIntent(intent)
				.SetContentTitle("ElveTec Messages")
				.SetContentText("You have " + count + " new messages")
				.SetSmallIcon(Resource.Drawable.icon)
				.SetDefaults((int)NotificationDefaults.Vibrate | (int)NotificationDefaults.Sound)
				.SetLights ((int)Android.Graphics.Color.Red, 750, 2000)
				.SetPriority((int)NotificationPriority.Default)
				.SetAutoCancel (true);
			var notification = builder.Build();

			var notificationManager = context.GetSystemService (Context.NotificationService) as NotificationManager;
			// MessagesActivity cancels this same tag and id 0, and reusing them replaces an
			// earlier notification rather than adding a second one.
			notificationManager.Notify ("com.elvetec.messaging.basicnotification", 0, notification);
		}

		public void SaveNewMessages(List<Message> newMessages)
		{
			// No de-duplication is done, so a message received twice is stored twice.
			var messages = MessageHelper.CombineMessages (_sharedPrefs.MessageJson, newMessages);
			_sharedPrefs.MessageJson = messages.ToJson ();
		}

		private void UpdateLastSyncTime(List<Message> newMessages)
		{
			// Max needs a non-empty list, which the Count check in DownloadMessages ensures. For
			// example, a newest send_date of 10:00:00 gives a mark of 10:00:01, stored in UTC
			// round-trip format, so the next request starts after that message.
			_sharedPrefs.LastMessageSync = newMessages.Max(x => x.send_date).AddSeconds(1).ToUniversalTime().ToString("o");
		}
	}
}
