/*
 * Defines the per-app settings that shared code reads. These cover maximum lengths for names,
 * phone, user name, PIN, patient authorisation and prescription numbers, plus whether prescription
 * numbers may contain characters. They also cover the web service and push endpoints, feedback
 * recipients, lockout attempts, delivery and other question lists, repeat rewards, refill note,
 * terms requirements and the refill response handler. Only ActivityArguments and
 * CompanyFileLocation can also be set.
 */
using System;
using System.Collections.Generic;
using RalsaNexBusiness.Domain;

namespace RalsaNexBusiness
{
	public interface IAppConfig
	{
		int FIRST_NAME_MAX_LENGTH { get; }

		int LAST_NAME_MAX_LENGTH { get; }

		int PHONE_MAX_LENGTH { get; }

		int USER_NAME_MAX_LENGTH { get; }

		int PIN_MAX_LENGTH { get; }

		int RX_NUMBER_MAX { get; }

        int PATIENT_AUTH_MAX_LENGTH { get; }

        string BaseWebServiceUrl { get;}

        Uri PushSubscriptionUri { get; }

        string[] FeedbackEmailRecipients { get; }

		bool AllowsCharactersInRxNumber { get; }

        object ActivityArguments { get; set; }
      
        string CompanyFileLocation { get; set; }

        int LockoutAttempts { get; }

        bool UsesTelneviaInterofficeDelivery { get; }

        IList<Question> TelneviaDeliveryQuestions { get; }

        IList<Question> Questions { get; }

        IDictionary<string, string> RepeatRewards { get; }

        string RefillSummaryNote { get; }

		IRefillResponseHandler RefillResponseHandler { get; }

        string TermsUrl { get; }

        bool RequiresTerms { get; }
	}
}
