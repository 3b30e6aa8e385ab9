/*
 * Sets up a submit-only refill service for this backend. NoBackendPostDataCreator builds requests,
 * PerPrescriptionResponseHandler reads per-prescription codes, and rx numbers match after
 * trimming.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;

using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory {
    public class BestRxCommunicator : IWebServiceCommunicator
    {
        public BestRxCommunicator(ILogger logger, IHttpUtility httpUtility, IUrlHelper urlHelper, RefillRequest refillRequest)
        {
            var dataCreator = new NoBackendPostDataCreator(httpUtility);
            var postResponseHandler = new PerPrescriptionResponseHandler();
            var prescriptionMatcher = new DefaultPrescriptionMatcher();
            Service = new SubmitOnlyRalsaNexService(logger, dataCreator, refillRequest, urlHelper,
                postResponseHandler, prescriptionMatcher);
        }

        /// <summary>
        /// A fixed false for this configuration, unlike the profile-based ones, which report true.
        /// </summary>
        public bool IsIntegrated
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Built once in the constructor; only this class can replace it.
        /// </summary>
        public IRalsaNexService Service { get; private set; }
    }
}
