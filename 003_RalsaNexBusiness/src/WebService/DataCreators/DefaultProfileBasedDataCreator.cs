/*
 * Builds the form bodies for back ends that look the patient's profile up before a refill. Submission has
 * the layout of NoBackendPostDataCreator, with three points that subclasses adjust: the pickup type, the
 * date format, and parameters taken from the profile's optional_json, appended at the end. Retrieval sends
 * the patient's details as CernerDataCreator does, dropping empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalsaNexBusiness.fastJson;

namespace RalsaNexBusiness.WebService.DataCreators
{
    public class DefaultProfileBasedDataCreator : IPostDataCreator
    {
        protected readonly IHttpUtility _httpUtility;

        public DefaultProfileBasedDataCreator(IHttpUtility httpUtility)
        {
            _httpUtility = httpUtility;
        }

        /// <summary>
        /// Never assigned, so it stays null: the bodies go without a content type, as NoBackend's do.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Headers { get; private set; }

        public string GetPrescriptionsString(RefillRequestData refillRequestData)
        {
            var builder = new StringBuilder();
            foreach (var prescription in refillRequestData.Prescriptions)
            {
                builder.AppendFormat("refills[]={0}&", prescription.rx_number);
            }
            return builder.ToString();
        }

        public string CreateStringForSubmissionOf(RefillRequestData refillRequestData)
        {
            var profile = refillRequestData.Profile;
            var ret = string.Format(
                "{0}{9}company_name={1}&location_id={2}&first_name={3}&last_name={4}&phone_number={5}&pickup_type={6}&comment={7}&device=Android&method={8}",
                                    GetPrescriptionsString(refillRequestData),
                                    _httpUtility.UrlEncode(refillRequestData.Company.name ?? string.Empty),
                                    _httpUtility.UrlEncode(refillRequestData.LocationId ?? string.Empty),
                                    _httpUtility.UrlEncode(profile.firstName ?? string.Empty),
                                    _httpUtility.UrlEncode(profile.lastName ?? string.Empty),
                                    profile.phoneNumber,
                                    GetPickupTypeValue(refillRequestData),
                                    _httpUtility.UrlEncode(refillRequestData.Comment ?? string.Empty),
                                    refillRequestData.Method,
                                    DataCreatorUtils.GetAnswersString(refillRequestData));
            if (profile.dateOfBirth != null)
            {
                ret += string.Format("&dob={0}", FormattedDateTime(profile.dateOfBirth.Value));
            }
            if (!string.IsNullOrWhiteSpace(profile.email))
            {
                ret += string.Format("&email={0}", _httpUtility.UrlEncode(profile.email.Trim()));
            }
            return ret + AdditionalSubmissionParameters(GetOptionalValues(profile.optional_json));
        }

        public string CreateStringForRetrievalOf(RefillRequestData refillRequestData)
        {
            var profile = refillRequestData.Profile;
            var urlParams = new Dictionary<string, string>
            {
                {"company_name", _httpUtility.UrlEncode(refillRequestData.Company.name ?? string.Empty)},
                {"location_id", _httpUtility.UrlEncode(refillRequestData.LocationId ?? string.Empty)},
                {"last_name", _httpUtility.UrlEncode(profile.lastName ?? string.Empty)},
                {"rxnumber", _httpUtility.UrlEncode(refillRequestData.InitialRxNumber ?? string.Empty)},
                {"first_name", _httpUtility.UrlEncode(profile.firstName ?? string.Empty)},
                {"email", _httpUtility.UrlEncode(profile.email ?? string.Empty)},
                {"dob", profile.dateOfBirth.HasValue ? FormattedDateTime(profile.dateOfBirth.Value) : null},
                {"patient_auth_code", _httpUtility.UrlEncode(profile.patient_auth_code ?? string.Empty)},
                {"method", refillRequestData.Method.MethodName}
            };
            var paramsArray = urlParams.Where(x => !string.IsNullOrWhiteSpace(x.Value)).Select(x => x.Key + "=" + x.Value).ToArray();
            return string.Join("&", paramsArray);
        }

        /// <summary>
        /// The date of birth as sent; the sortable form, with the time.
        /// </summary>
        protected virtual string FormattedDateTime(DateTime input)
        {
            return input.ToString("s");
        }

        /// <summary>
        /// Extra '&key=value' pairs from the profile's optional values; none by default.
        /// </summary>
        protected virtual string AdditionalSubmissionParameters(Dictionary<string, object> optional_json)
        {
            return string.Empty;
        }

        protected virtual string GetPickupTypeValue(RefillRequestData request)
        {
            return request.PickupTypeSelected;
        }

        private static Dictionary<string, object> GetOptionalValues(string optionalJson)
        {
            if (string.IsNullOrWhiteSpace(optionalJson))
            {
                return new Dictionary<string, object>();
            }
            return JSON.Instance.Parse(optionalJson) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }
    }
}
