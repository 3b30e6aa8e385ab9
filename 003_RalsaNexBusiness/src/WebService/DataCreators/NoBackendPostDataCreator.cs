/*
 * Builds the form-encoded body for back ends that need no profile lookup before submission. The
 * body holds the refills list, then the answers from DataCreatorUtils, then the fixed fields, then
 * dob and email when present. Retrieval always throws.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RalsaNexBusiness.WebService.DataCreators
{
    public class NoBackendPostDataCreator : IPostDataCreator
    {
        private readonly IHttpUtility _httpUtility;

        public NoBackendPostDataCreator(IHttpUtility httpUtility)
        {
            _httpUtility = httpUtility;
        }

        /// <summary>
        /// Never assigned in this class, so it stays null.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Headers { get; private set; }

        public string GetPrescriptionsString(RefillRequestData refillRequestData)
        {
            var builder = new StringBuilder();
            foreach (var prescription in refillRequestData.Prescriptions)
            {
                // Each item ends with '&', so rx numbers 111 and 222 give
                // refills[]=111&refills[]=222&. An empty list gives an empty string.
                builder.AppendFormat("refills[]={0}&", prescription.rx_number);
            }
            return builder.ToString();
        }

        public string CreateStringForSubmissionOf(RefillRequestData refillRequestData)
        {
            var profile = refillRequestData.Profile;
            // Placeholder {9} puts the answers between the refills and company_name. The company
            // name, location, names and comment are URL-encoded, with null sent as empty text. Phone,
            // pickup type and method go in as they are.
            var ret = string.Format(
                "{0}{9}company_name={1}&location_id={2}&first_name={3}&last_name={4}&phone_number={5}&pickup_type={6}&comment={7}&device=Android&method={8}",
                                    GetPrescriptionsString(refillRequestData),
                                    _httpUtility.UrlEncode(refillRequestData.Company.name ?? string.Empty),
                                    _httpUtility.UrlEncode(refillRequestData.LocationId ?? string.Empty),
                                    _httpUtility.UrlEncode(profile.firstName ?? string.Empty),
                                    _httpUtility.UrlEncode(profile.lastName ?? string.Empty),
                                    profile.phoneNumber,
                                    refillRequestData.PickupTypeSelected,
                                    _httpUtility.UrlEncode(refillRequestData.Comment ?? string.Empty),
                                    refillRequestData.Method,
                                    DataCreatorUtils.GetAnswersString(refillRequestData));
            // The birth date is sent in the sortable s form only when it has a value. Otherwise no
            // dob field is sent.
            if (profile.dateOfBirth != null)
            {
                ret += string.Format("&dob={0}", profile.dateOfBirth.Value.ToString("s"));
            }
            // Sent only when the email has text other than spaces, trimmed and URL-encoded.
            if (!string.IsNullOrWhiteSpace(refillRequestData.Profile.email))
            {
                ret += string.Format("&email={0}", _httpUtility.UrlEncode(profile.email.Trim()));
            }
            return ret;
        }

        public string CreateStringForRetrievalOf(RefillRequestData refillRequestData)
        {
            // this user does not require a profile retrieval
            throw new NotSupportedException();
        }
    }
}
