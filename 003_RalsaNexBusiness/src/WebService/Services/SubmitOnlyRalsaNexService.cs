/*
 * Sends a refill request as one post, with no profile lookup first. Validation passes straight to
 * SubmitRefillRequest, which gets the URL from the URL helper and the body from the data creator,
 * posts through RefillRequest and hands the reply to the response handler.
 */
using System;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;

namespace RalsaNexBusiness.WebService.Services
{
    // no backend call before submission of prescription orders
    // typically a request that is a plain text post
    public class SubmitOnlyRalsaNexService : IRalsaNexService
    {
        private readonly ILogger _logger;
        private readonly IPostDataCreator _creator;
        /// <summary>
        /// Shared with the caller that built this service. It keeps queued headers until a
        /// successful request clears them.
        /// </summary>
        private readonly RefillRequest _requestor;
        private readonly IUrlHelper _urlHelper;
        private readonly ISubmissionResponseHandler _responseHandler;

        public SubmitOnlyRalsaNexService(ILogger logger,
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
        /// Only stored for callers to read. Submission never uses it.
        /// </summary>
        public PrescriptionMatcher Matcher { get; private set; }

        public RetrieveResult GetProfileWithPrescriptions(RefillRequestData refillRequestData)
        {
            // no backend call before submission of prescription orders
            throw new NotSupportedException();
        }

        public SubmissionResult ValidateAndSubmitRefillRequest(RefillRequestData refillRequestData)
        {
            // no backend call before submission of prescription orders
            // no client side validation
            return SubmitRefillRequest(refillRequestData);
        }

        public SubmissionResult SubmitRefillRequest(RefillRequestData refillRequestData)
        {
            var url = _urlHelper.GetRefillSubmissionUrl();
            var requestString = _creator.CreateStringForSubmissionOf(refillRequestData);
            // Network failures do not throw here. RefillRequest returns a failed result with the
            // exception message, and that result reaches the handler like any other.
            var response = _requestor.ExecuteRequest(url, requestString);

            return _responseHandler.Handle(response);
        }
    }
}
