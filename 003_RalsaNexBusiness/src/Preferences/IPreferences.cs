/*
 * Defines the stored user settings: default delivery option, service URL, preferred location,
 * terms and health-log-sharing acceptance, message sync state and a device UUID. PreferenceKeys
 * holds one string constant per setting name.
 */
namespace RalsaNexBusiness.Preferences
{
    public interface IPreferences
    {
		void setDefaultDeliveryOption(string deliveryOption);

		string getDefaultDeliveryOption();

		void setServiceUrl(string serviceUrl);

		string getServiceUrl();

	    /// <summary>
	    /// Read-only here, unlike the other properties.
	    /// </summary>
	    bool IsMultiLocation { get; }

        string PreferredLocation { get; set; }

        bool TermsAccepted { get; set; }

        string LastMessageSync { get; set; }

        string MessageJson { get; set; }

        string UUID { get; set; }

        /// <summary>
        /// Offered as a get/set method pair rather than a property, like the delivery option and
        /// service URL members.
        /// </summary>
        bool getAcceptsHealthLogSharingTermsAndConditions();

        void setAcceptsHealthLogSharingTermsAndConditions(bool accepts);
    }

    public static class PreferenceKeys
	{
		public const string SERVICE_URL = "serviceurl";
		public const string DELIVERY_OPTION = "deliveryOption";
        public const string PREFERRED_LOCATION = "preferred_locations";
        public const string TERMS_ACCEPTED = "terms_accepted";
        public const string LAST_MESSAGE_SYNC = "last_message_sync";
        public const string MESSAGE_JSON = "message_json";
        public const string UUID = "uuid";
        public const string HEALTH_LOG_SHARING_TERMS_AND_CONDITIONS = "healthLogSharingTermsAndConditions";
	}
}
