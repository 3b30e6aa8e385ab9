/*
 * Runs the app's HTTP calls and carries the data for one refill. GETs go through WebDownload and
 * POSTs through WebClient, and both return a ValidationResult whose Message holds the body or the
 * exception message. Headers queued with AddHeaders are sent only on POSTs. RefillRequestData
 * holds what the data creators turn into request bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.WebService
{
    public class RefillRequest
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Headers pending for the next POST, one value per key.
        /// </summary>
        private Dictionary<string, string> headers;
        public RefillRequest(ILogger logger)
        {
            this._logger = logger;
            headers = new Dictionary<string, string>();
        }

        public void AddHeaders(IEnumerable<KeyValuePair<string, string>> headers)
        {
            if (headers == null)
            {
                return;
            }

            foreach (var header in headers)
            {
                // Indexer assignment makes a repeated key keep the last value instead of throwing.
                this.headers[header.Key] = header.Value;
            }
        }

        private void ApplyHeaders(WebClient client)
        {
            foreach (var header in headers)
            {
                client.Headers.Add(header.Key, header.Value);
            }
        }

        public IBinaryResult ExecuteGETRequest(Uri url)
        {
            var response = string.Empty;
            try
            {
                // Uses a 20-second timeout and sends none of the queued headers, but still clears
                // them after a success.
                using (var client = new WebDownload(20000))
                {
                    response = client.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a timeout or an HTTP error, becomes a false result with
                // the exception kept in SpecificException. Queued headers stay in place.
                IValidationResult retVal = new ValidationResult(false, ex.Message);
                retVal.SpecificException = ex;
                return retVal;
            }
            this.headers.Clear();
            return new ValidationResult(true, response);
        }
        public IBinaryResult ExecuteRequest(Uri url, string dataString = null)
        {
            var response = string.Empty;
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    ApplyHeaders(client);
                    // WebClient keeps its own default timeout here, unlike the 20 seconds on the
                    // GET path.
                    response = client.UploadString(url, "POST", dataString);
                }
            }
            catch (Exception ex)
            {
                IValidationResult retVal = new ValidationResult(false, ex.Message);
                retVal.SpecificException = ex;
                return retVal;
            }
            // Headers are cleared only after success, so headers from a failed post are sent again
            // with the next one.
            this.headers.Clear();
            return new ValidationResult(true, response);
        }
    }

    public class RefillRequestData
    {
        public RefillRequestData()
        {
            // New data uses QuickRefill until a caller sets another method.
            Method = SubmissionMethod.QuickRefill;
        }

        public Company Company { get; set; }

        public Profile Profile { get; set; }

        public bool Confirmed { get; set; }

        public IList<Answer> AdditionalQuestions { get; set; }


        public string InitialRxNumber
        {
            get
            {
                // The profile's rx number wins when it has text other than spaces, and Profile
                // must be set. Otherwise the first prescription is used, and a null or empty list
                // gives null.
                if (!string.IsNullOrWhiteSpace(Profile.rxNumber))
                {
                    return Profile.rxNumber;
                }
                return (Prescriptions == null || Prescriptions.Count == 0 ? null : Prescriptions.First().rx_number);
            }
        }

        public List<Prescription> Prescriptions { get; set; }

        public string LocationId { get; set; }

        public string PickupTypeSelected { get; set; }

        public string Comment { get; set; }

        public SubmissionMethod Method { get; set; }

        /// <summary>
        /// A shallow copy: Company, Profile and Prescriptions are the same objects. Confirmed and
        /// AdditionalQuestions are not copied, so the copy is unconfirmed.
        /// </summary>
        public RefillRequestData Copy()
        {
            return new RefillRequestData
                       {
                           Company = this.Company,
                           Profile = this.Profile,
                           Prescriptions = this.Prescriptions,
                           LocationId = this.LocationId,
                           PickupTypeSelected = this.PickupTypeSelected,
                           Comment = this.Comment,
                           Method = this.Method
                       };
        }

        public class Builder
        {
            public Builder() {}
        }
    }
}
