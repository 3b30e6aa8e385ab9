/*
 * Supplies the Mixpanel API key as a compile-time constant through a static method.
 */
namespace AldeNix.Properties
{
	public class MixpanelKeys
	{
		const string MixpanelReleaseAPIKey = "YOUR_MIXPANEL_API_KEY";

		public MixpanelKeys ()
		{

		}

		public static string MixpanelApiKey()
		{
			return MixpanelReleaseAPIKey;
		}
	}
}
