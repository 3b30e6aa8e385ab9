/*
 * Runs the device-id upload on a background worker. Update builds an explicit intent for this
 * service and starts it. When the intent is handled, the service resolves a DeviceIdUpdate from
 * the container and sends it.
 */
using Android.Content;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using RalsaNexBusiness;
using System.Net.Http;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.fastJson;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.Preferences;


namespace AldeNix.PocketDeviceIds
{
	[Service]
	public class DeviceIdService : IntentService
	{
		const string pkgName = "com.elvetec.deviceid";
		const string ActionDeviceIdUpdate = pkgName + ".DEVICE_ID_UPDATE";

		public DeviceIdService () : base ("com.elvetec.deviceid.DeviceIdService") {}

		public static void Update(Context context)
		{
			var intent = new Intent (context, typeof(DeviceIdService));
			intent.SetAction (ActionDeviceIdUpdate);

			context.StartService (intent);
		}

		/// <summary>
		/// The intent's action is not checked, so any intent delivered here triggers a send.
		/// </summary>
		protected override void OnHandleIntent(Intent intent)
		{
			var deviceIdUpdater = TinyIoCContainer.Current.Resolve<DeviceIdUpdate> ();
			deviceIdUpdater.Send ();
		}
	}
}
