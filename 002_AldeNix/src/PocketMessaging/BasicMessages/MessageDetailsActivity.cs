/*
 * Shows one message on a detail screen. Show serializes the message to JSON and passes it as an
 * intent extra. The activity parses it back in OnCreate and fills four text views, with the date
 * formatted like "Mar 5 2:07 PM".
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Content;
using AldeNix.Core.Extensions;

namespace AldeNix.PocketMessaging.BasicMessages
{
	[Activity (Label = "MessageDetailsActivity", Theme="@android:style/Theme.Light.NoTitleBar", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.KeyboardHidden, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	public class MessageDetailsActivity : Activity
	{
		private const string DataKey = "data";

		public MessageDetailsActivity ()
		{
		}

		public static void Show(Context context, Message message)
		{
			Intent intent = new Intent (context, typeof(MessageDetailsActivity));
			intent.PutExtra (DataKey, message.ToJson ());
			context.StartActivity (intent);
		}

		/// <summary>
		/// Parses the extra again on every read; OnCreate reads it only once.
		/// </summary>
		private Message Message
		{
			get
			{
				return Json.Parse<Message> (Intent.GetStringExtra (DataKey));
			}
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.message_details);

			SetupViews (Message);
		}

		private void SetupViews(Message message)
		{
			FindViewById<TextView>(Resource.Id.tv_messageFrom).Text = message.sender;
			FindViewById<TextView>(Resource.Id.tv_messageSubject).Text = message.subject;
			FindViewById<TextView>(Resource.Id.tv_messageContent).Text = message.content;
			// Formatting uses the device's current culture and the stored DateTime as is, with no
			// time-zone conversion.
			FindViewById<TextView>(Resource.Id.tv_messageTime).Text = message.send_date.ToString("MMM d h:mm tt");
		}
	}
}
