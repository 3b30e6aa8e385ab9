/*
 * Stores a location id string in an intent under "location_id" and reads it back; a missing extra
 * reads as null.
 */
using Android.Content;

namespace AldeNix.Core.Bundlers
{
	public class PharmacyBundler : IBundler<string>
	{
		private readonly Intent _intent;
		const string KEY = "location_id";

		public PharmacyBundler(Intent intent)
		{
			_intent = intent;
		}

		public void Bundle(string options)
		{
			_intent.PutExtra(KEY, options);
		}

		public string UnBundle()
		{
			return _intent.GetStringExtra(KEY);
		}
	}
}
