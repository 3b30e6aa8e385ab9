/*
 * Supplies one fixed set of app settings through IAppConfig, exposed as the shared instance i
 * because the constructor is private. Most values are constants returned by getters: field length
 * limits, lockout attempts, feature switches and a terms page bundled with the app. The web
 * service base comes from an environment variable with a built-in fallback, and the push
 * subscription address is built from it. The question lists and the repeat rewards map start
 * empty, and one dialog refill response handler is created per instance.
 */
using System;
using RalsaNexBusiness;
using System.Collections.Generic;
using RalsaNexBusiness.Domain;
using AldeNix.PocketRefills.RefillResponseHandlers;

namespace AldeNix
{
	public class AppConfig : IAppConfig
	{
		/// <summary>
		/// The only instance, built when the type loads; the private constructor stops other code
		/// from making more.
		/// </summary>
		public static readonly IAppConfig i = new AppConfig();
		private string companyFileLocation;
		private IRefillResponseHandler _refillHandler = new DialogRefillResponseHandler(SuccessMessages.Default);

		/// <summary>
		/// Read on every access, so a change to the variable applies on the next call; an unset
		/// variable yields the fallback.
		/// </summary>
		public string BaseWebServiceUrl { get { return Environment.GetEnvironmentVariable("RALSANEX_BASE_URL") ?? "https://ralsanex.example/"; } }
		public string[] FeedbackEmailRecipients { get { return new string[] { "support@ralsanex.example" }; } }

		public object ActivityArguments { get; set; }

		private AppConfig()	{ RepeatRewards = new Dictionary<string, string>(); }

		/// <summary>
		/// Joined without a separator, so the base must end in a slash for the result to end in
		/// "/push_subscriber".
		/// </summary>
		public Uri PushSubscriptionUri { get { return new Uri(String.Format("{0}{1}", this.BaseWebServiceUrl, "push_subscriber")); } }
		public bool AllowsCharactersInRxNumber { get { return false; } }
		public int FIRST_NAME_MAX_LENGTH { get { return 20; } }
		public int LAST_NAME_MAX_LENGTH { get { return 20; } }
		public int PHONE_MAX_LENGTH { get { return 10; } }
		public int USER_NAME_MAX_LENGTH { get { return 8; } }
		public int PIN_MAX_LENGTH { get { return 4; } }
		public int RX_NUMBER_MAX { get { return 13; } }
		public int PATIENT_AUTH_MAX_LENGTH { get { return 20; } }
		public string CompanyFileLocation { get { return companyFileLocation; } set { companyFileLocation = value; } }
		public int LockoutAttempts { get { return 5; } }
		public bool UsesTelneviaInterofficeDelivery { get { return false; } }
		private IList<Question> _telneviaDeliveryQuestions;
		public IList<Question> TelneviaDeliveryQuestions
		{
			get
			{
				// Created on first read and then reused, so items that callers add persist across
				// reads.
				if (_telneviaDeliveryQuestions == null)
					_telneviaDeliveryQuestions = new List<Question>();
				return _telneviaDeliveryQuestions;
			}
		}

		private IList<Question> questions;
		public IList<Question> Questions
		{
			get
			{
				if (questions == null)
					questions = new List<Question>();
				return questions;
			}
		}

		public IDictionary<string, string> RepeatRewards { get; private set; }
		public string RefillSummaryNote { get { return String.Empty; } }
		public IRefillResponseHandler RefillResponseHandler { get { return _refillHandler; } }

		public bool RequiresTerms { get { return true; } }
		public string TermsUrl { get { return "file:///android_asset/rxterms.html"; } }
	}
}
