/*
 * Builds request bodies for a refill backend: a JSON document to submit refills and a URL query
 * string to retrieve them. Submission fills a RefillSubmissionDTO from the request's company,
 * profile, pickup type, method and comment, then adds one RefillDTO per prescription. Retrieval
 * URL-encodes the text fields through the injected IHttpUtility and drops the empty ones. Headers
 * declares a JSON body in UTF-8 for whatever sends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.fastJson;

namespace RalsaNexBusiness.WebService.DataCreators {
    public class CernerDataCreator : IPostDataCreator
    {
        private readonly IHttpUtility http;

        public CernerDataCreator(IHttpUtility http)
        {
            this.http = http;
            // The header set is fixed at construction, and callers can only read it.
            Headers = new Dictionary<string, string> {
                {"Content-Type", "application/json;charset=utf-8"}
            };
        }

        public IEnumerable<KeyValuePair<string, string>> Headers { get; private set; }

        public string CreateStringForSubmissionOf(RefillRequestData requestData)
        {
            var profile = requestData.Profile;

            // PickupTypeSelected is trimmed, so it must not be null. The device field is always
            // "Android".
            var refillList = new RefillSubmissionDTO
            {
                company_name = requestData.Company.name,
                location_id = requestData.LocationId,
                last_name = profile.lastName,
                pickup_type = requestData.PickupTypeSelected.Trim(),
                phone_number = profile.phoneNumber,
                device = "Android",
                method = requestData.Method.MethodName,
                comment = requestData.Comment,
                email = profile.email
            };

            // refills starts out null on a new DTO, so the list is created before anything is
            // appended.
            refillList.refills = refillList.refills ?? new List<RefillDTO>();
            // Each prescription's store falls back to the profile's location_id, not to
            // requestData.LocationId.
            var newRefills = requestData.Prescriptions.Select(x => CreateRefill(x, profile.location_id));
            refillList.refills.AddRange(newRefills);

            return JSON.Instance.ToJSON(refillList);
        }

        private RefillDTO CreateRefill(Domain.Prescription rx, string defaultStore) {
            var rxNumber = rx.rx_number;
            // Only a null store_no falls back, so an rx with no store and profile location "12"
            // gets origin_store "12". An empty store_no is kept as it is.
            var originStore = rx.store_no ?? defaultStore;
            return new RefillDTO(rxNumber, originStore);
        }

        public string GetPrescriptionsString(RefillRequestData refillRequestData)
        {
            // Uses the same per-prescription mapping as a submission, serialised on its own as a
            // JSON array.
            var refills = refillRequestData.Prescriptions.Select(x => CreateRefill(x, refillRequestData.Profile.location_id)).ToList();
            return JSON.Instance.ToJSON(refills);
        }

        public string CreateStringForRetrievalOf(RefillRequestData requestData)
        {
            var profile = requestData.Profile;
            
            // Each text value goes through ?? string.Empty before encoding, so a null becomes
            // empty and is dropped later. date_of_birth and method are added without encoding.
            var urlParams = new Dictionary<string, string>
            {
                {"company_name", http.UrlEncode(requestData.Company.name ?? string.Empty)},
                {"location_id", http.UrlEncode(requestData.LocationId ?? string.Empty)},
                {"last_name", http.UrlEncode(profile.lastName ?? string.Empty)},
                {"rxnumber", http.UrlEncode(requestData.InitialRxNumber ?? string.Empty)},
                {"first_name", http.UrlEncode(profile.firstName ?? string.Empty)},
                {"email", http.UrlEncode(profile.email ?? string.Empty)},
                {"date_of_birth", GetDateOfBirthString(profile.dateOfBirth)},
                {"method", requestData.Method.MethodName}
            };

            return BuildParamString(urlParams);
        }

        string GetDateOfBirthString(DateTime? dob) {
            if (!dob.HasValue) {
                return null;
            }

            // The invariant culture keeps the output as two-digit month, two-digit day and
            // four-digit year with slashes, whatever the device culture.
            return dob.Value.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        private string BuildParamString(IEnumerable<KeyValuePair<string, string>> urlParams)
        {
            // Entries whose value is null, empty or whitespace are left out, so an absent date of
            // birth adds nothing. Two kept entries give "key1=v1&key2=v2", and none gives an empty
            // string.
            var paramsArray = urlParams.Where(x => !string.IsNullOrWhiteSpace(x.Value)).Select(x => x.Key + "=" + x.Value).ToArray();
            return string.Join("&", paramsArray);
        }
    }

    /// <summary>
    /// The property names as written become the JSON field names sent to the backend.
    /// </summary>
    public class RefillDTO {
        public RefillDTO(string rx_number, string origin_store)
        {
            this.rx_number = rx_number;
            this.origin_store = origin_store;
        }
        public string rx_number {get;set;}
        public string origin_store {get;set;}
    }

    /// <summary>
    /// Field names are the JSON keys of a submission, and refills is serialised as an array of
    /// RefillDTO.
    /// </summary>
    public class RefillSubmissionDTO {
        public string company_name {get;set;}
        public string location_id {get;set;}
        public string last_name {get;set;}
        public string pickup_type {get;set;}
        public string phone_number {get;set;}
        public string device {get;set;}
        public string method {get;set;}
        public string email { get; set; }
        public List<RefillDTO> refills {get;set;}
        public string comment {get;set;}
    }
}
