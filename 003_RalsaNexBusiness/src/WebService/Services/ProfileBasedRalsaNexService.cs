/*
 * Looks the patient's profile up at the pharmacy before a refill is sent. Retrieval posts the data creator's
 * retrieval string to the profile URL and reads the ProfileDTO reply: the patient's prescriptions and
 * optional values when the pharmacy confirms the details, an unconfirmed result when it does not, and a
 * plain failure when it has no such patient. Submission is as in SubmitOnlyRalsaNexService, but sends the
 * data creator's headers with the post.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.fastJson;
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.DTOs;

namespace RalsaNexBusiness.WebService.Services
{
    public class ProfileBasedRalsaNexService : IRalsaNexService
    {
        private readonly ILogger _logger;
        private readonly IPostDataCreator _creator;
        private readonly RefillRequest _requestor;
        private readonly IUrlHelper _urlHelper;
        private readonly ISubmissionResponseHandler _responseHandler;

        public ProfileBasedRalsaNexService(ILogger logger,
                                           IPostDataCreator creator,
                                           RefillRequest requestor,
                                           IUrlHelper urlHelper,
                                           ISubmissionResponseHandler responseHandler,
                                           PrescriptionMatcher matcher)
        {
            _logger = logger;
            _creator = creator;
            _requestor = requestor;
            _urlHelper = urlHelper;
            _responseHandler = responseHandler;
            this.Matcher = matcher;
        }

        /// <summary>
        /// Matches the rx numbers asked for against the pharmacy's own before submission.
        /// </summary>
        public PrescriptionMatcher Matcher { get; private set; }

        /// <summary>
        /// A failed request gives a result with no data (so AuthenticationRequired is true). Otherwise the
        /// data is a copy of the request's, with the pharmacy's prescriptions, Confirmed as the pharmacy
        /// answered, and the profile's optional_json set from the reply when it has optional values.
        /// </summary>
        public RetrieveResult GetProfileWithPrescriptions(RefillRequestData refillRequestData)
        {
            var url = _urlHelper.GetProfileRetrievalUrl();
            var requestString = _creator.CreateStringForRetrievalOf(refillRequestData);
            var response = _requestor.ExecuteRequest(url, requestString);
            if (!response.Result)
            {
                return new RetrieveResult(false, response.Message, null);
            }

            var data = refillRequestData.Copy();
            if (response.Message.Contains(ProfileDTO.NIL_PROFILE_STRING))
            {
                // the pharmacy answered that it has no such patient: there is nothing to confirm
                data.Confirmed = true;
                data.Prescriptions = new List<Prescription>();
                return new RetrieveResult(false, "No patient with these details was found at the pharmacy", data);
            }

            var profileDto = JSON.Instance.ToObject<ProfileDTO>(response.Message);
            data.Confirmed = profileDto.confirmed == "true" && profileDto.auth_code_success != "false";
            var profileJson = profileDto.profile ?? new ProfileJsonDTO();
            data.Prescriptions = (profileJson.GetPrescriptions() ?? new Prescription[0]).ToList();
            if (!string.IsNullOrEmpty(profileJson.optionalString))
            {
                data.Profile.optional_json = profileJson.optionalString;
            }
            if (!data.Confirmed)
            {
                var message = profileDto.auth_code_success == "false"
                    ? "The patient authorization code was not accepted by the pharmacy"
                    : "The pharmacy could not confirm these details";
                return new RetrieveResult(false, message, data);
            }
            return new RetrieveResult(true, "Profile confirmed", data);
        }

        /// <summary>
        /// Looks the profile up first; an unconfirmed or failed lookup is the result. Otherwise each rx number
        /// asked for that matches one of the patient's is sent in the pharmacy's own form.
        /// </summary>
        public SubmissionResult ValidateAndSubmitRefillRequest(RefillRequestData refillRequestData)
        {
            var retrieved = GetProfileWithPrescriptions(refillRequestData);
            if (!retrieved.Result || retrieved.AuthenticationRequired)
            {
                return retrieved.GetSubmissionResult();
            }

            var onFile = retrieved.RefillRequestData.Prescriptions;
            refillRequestData.Confirmed = true;
            refillRequestData.Prescriptions = refillRequestData.Prescriptions.Select(rx =>
            {
                var match = onFile.FirstOrDefault(p => Matcher.MatchRxNumbers(p, rx));
                return match == null ? rx : new Prescription { rx_number = match.rx_number, store_no = rx.store_no ?? match.store_no };
            }).ToList();
            return SubmitRefillRequest(refillRequestData);
        }

        public SubmissionResult SubmitRefillRequest(RefillRequestData refillRequestData)
        {
            var url = _urlHelper.GetRefillSubmissionUrl();
            var requestString = _creator.CreateStringForSubmissionOf(refillRequestData);
            _requestor.AddHeaders(_creator.Headers);
            var response = _requestor.ExecuteRequest(url, requestString);

            return _responseHandler.Handle(response);
        }
    }
}
