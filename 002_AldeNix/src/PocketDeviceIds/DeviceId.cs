/*
 * Describes this install to the server as a JSON request body: a bundle id, a fixed platform name,
 * the Android release string read when the object is built, and a version number.
 */
using RalsaNexBusiness.fastJson;
using Android.OS;

namespace AldeNix.PocketDeviceIds
{
	public class DeviceId
	{
		public string bundle_id;
		public string platform;
		public string os_version;
		public int prx_version;

		public DeviceId(string bundle_id, int prx_version)
		{
			this.bundle_id = bundle_id;
			this.platform = "android";
			this.os_version = Build.VERSION.Release;
			this.prx_version = prx_version;
		}

		public string ToJson()
		{
			return JSON.Instance.ToJSON (this, false, true, false, false);
		}
	}
}
