/*
 * Supplies the Uri for each web service call. These are refill submission, profile retrieval,
 * company info by id, version check and messages by company name, new patients, prescription
 * transfers, pharmacist questions, and device id by company and UUID. PharmacyType lists the
 * string names of the supported pharmacy backend types.
 */
using System;

namespace RalsaNexBusiness.WebService
{
    public interface IUrlHelper
    {
        Uri GetRefillSubmissionUrl();

        Uri GetProfileRetrievalUrl();

        Uri GetCompanyInfoRetrievalUrl(int companyId);

        Uri GetVersionCheckUrl(string companyName);

        Uri GetNewPatientsUrl();

        Uri GetPrescriptionTransfersUrl();

        Uri GetPharmacistQuestionsUrl();
        
        Uri GetMessagesUrl(string companyName, string sentSince);

        Uri GetDeviceIdUrl(string companyName, string uuid);
    }

    public static class PharmacyType
    {
        /// <summary>
        /// Compare incoming values against these strings, not the constant names; for example, QS1
        /// maps to "Qs1Pharmacy".
        /// </summary>
        public const string NO_BACKEND = "NobackendPharmacy";

        public const string NEW_TECH = "NewtechPharmacy";

        public const string CERNER = "CernerPharmacy";

        public const string BEST_RX = "BestrxPharmacy";

        public const string SPEEDSCRIPT = "SpeedscriptPharmacy";

        public const string VOICE_TECH = "VoicetechPharmacy";

        public const string MEVESI = "MevesiPharmacy";

        public const string CAREPOINT = "CarepointPharmacy";

        public const string QS1 = "Qs1Pharmacy";

        public const string KEYCENTRIX = "KeycentrixPharmacy";

        public const string TELNEVIA = "TelneviaPharmacy";
 
        public const string VOICETECHV2 = "Voicetechv2Pharmacy";

        public const string VIP = "VipPharmacy";

        public const string TELEMANAGER = "TelemanagerPharmacy";
        
    }
}
