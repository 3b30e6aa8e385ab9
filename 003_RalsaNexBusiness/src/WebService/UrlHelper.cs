/*
 * Builds web service addresses by joining the configured base address with relative paths, kept in
 * a map keyed by private constants. Each getter looks up its path, fills any {0} or {1}
 * placeholders and returns a new Uri. The two public constants are fixed addresses that do not use
 * the base.
 */
using System;
using System.Collections.Generic;
using RalsaNexBusiness.Domain;

namespace RalsaNexBusiness.WebService
{
    public class UrlHelper : IUrlHelper
    {
        private readonly Dictionary<string, string> _relativeUriMap;

        private string _baseUri;
        public const string MEDLINE_PLUS_DRUG_HELPER = "http://m.medlineplus.gov/druginformation.html";
        public const string PRIVACY_POLICY = "http://www.pharmacyapp.example/patient-privacy-policy/";
        private const string COMPANY_DETAILS_URI_KEY = "company_details";
        private const string GET_PROFILE_URI_KEY = "profile";
        private const string REFILL_REQUEST_URI_KEY = "refill_request";
        private const string VERSION_CHECK_URI_KEY = "version";
        private const string NEW_PATIENTS_URI_KEY = "new_patient";
        private const string PRESCRIPTION_TRANSFERS_URI_KEY = "prescription_transfer";
        private const string PHARMACIST_QUESTION_URI_KEY = "pharmacist_question";
        private const string MESSAGES_URI_KEY = "messages";
        private const string DEVICE_IDS_URI_KEY = "device_ids";

        public UrlHelper(IAppConfig config)
        {
            // Read once here, so later config changes are not seen. Paths are appended with no
            // separator, so the base must end with '/': '/api/' plus 'fill_request/?' gives
            // '/api/fill_request/?'.
            this._baseUri = config.BaseWebServiceUrl;
            this._relativeUriMap = new Dictionary<string, string>();
            this._relativeUriMap.Add(COMPANY_DETAILS_URI_KEY, "companies/{0}/detail.json");
            this._relativeUriMap.Add(GET_PROFILE_URI_KEY, "request_profile/?");
            this._relativeUriMap.Add(REFILL_REQUEST_URI_KEY, "fill_request/?");
            this._relativeUriMap.Add(VERSION_CHECK_URI_KEY, @"companies/version.json?company={0}");
            this._relativeUriMap.Add(NEW_PATIENTS_URI_KEY, @"new_patients");
            this._relativeUriMap.Add(PRESCRIPTION_TRANSFERS_URI_KEY, @"prescription_transfers");
            this._relativeUriMap.Add(PHARMACIST_QUESTION_URI_KEY, @"pharmacist_questions");
            // Two placeholders, company name then sent_since. The company name is escaped by the
            // getter; sent_since is not, apart from what Uri itself escapes.
            this._relativeUriMap.Add(MESSAGES_URI_KEY, @"companies/{0}/messages.json?sent_since={1}");
            this._relativeUriMap.Add(DEVICE_IDS_URI_KEY, @"companies/{0}/device_ids/{1}");
        }

        public Uri GetRefillSubmissionUrl()
        {
            // Every getter needs its key to be added in the constructor. A base that is not an
            // absolute address makes new Uri throw UriFormatException.
            return new Uri(string.Format("{0}{1}", _baseUri, _relativeUriMap[REFILL_REQUEST_URI_KEY]));
        }

        public Uri GetProfileRetrievalUrl()
        {
            return new Uri(string.Format("{0}{1}", _baseUri, _relativeUriMap[GET_PROFILE_URI_KEY]));
        }

        public Uri GetCompanyInfoRetrievalUrl(int companyId)
        {
            // For example, companyId 42 gives base plus 'companies/42/detail.json'.
            return new Uri(string.Format("{0}{1}", _baseUri, string.Format(_relativeUriMap[COMPANY_DETAILS_URI_KEY], companyId)));
        }

        public Uri GetVersionCheckUrl(string companyName)
        {
            // The company name fills the query escaped, so 'Main St' gives 'company=Main%20St'.
            return new Uri(string.Format("{0}{1}", _baseUri, string.Format(_relativeUriMap[VERSION_CHECK_URI_KEY], Uri.EscapeDataString(companyName ?? string.Empty))));
        }

        public Uri GetNewPatientsUrl()
        {
            return new Uri(string.Format("{0}{1}", _baseUri, _relativeUriMap[NEW_PATIENTS_URI_KEY]));
        }

        public Uri GetPrescriptionTransfersUrl()
        {
            return new Uri(string.Format("{0}{1}", _baseUri, _relativeUriMap[PRESCRIPTION_TRANSFERS_URI_KEY]));
        }

        public Uri GetPharmacistQuestionsUrl()
        {
            return new Uri(string.Format("{0}{1}", _baseUri, _relativeUriMap[PHARMACIST_QUESTION_URI_KEY]));
        }

        #region push messages
        public Uri GetMessagesUrl(string companyName, string sentSince)
        {
            string relativeUrl = string.Format(this._relativeUriMap[MESSAGES_URI_KEY], Uri.EscapeDataString(companyName ?? string.Empty), sentSince);
            return new Uri(string.Format("{0}{1}", this._baseUri, relativeUrl));
        }

        public Uri GetDeviceIdUrl(string companyName, string uuid)
        {
            // Names 'x' and 'y' give 'companies/x/device_ids/y'.
            string relativeUrl = string.Format(this._relativeUriMap[DEVICE_IDS_URI_KEY], Uri.EscapeDataString(companyName ?? string.Empty), uuid);
            return new Uri(string.Format("{0}{1}", this._baseUri, relativeUrl));
        }
        #endregion
    }
}
