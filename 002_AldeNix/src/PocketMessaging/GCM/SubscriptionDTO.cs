namespace AldeNix.PocketMessaging.GCM
{
	/// <summary>
	/// The body GCMPushSubscriber sends to the push_subscriber endpoint; its field names are the
	/// JSON keys.
	/// </summary>
	public class SubscriptionDTO
	{
		public string subscription_token;
		public string company_name;
		public string location_id;
		public string protocol;

		public SubscriptionDTO()
		{
		}
	}
}
