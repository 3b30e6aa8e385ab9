/*
 * Sets up a submit-only refill service. NoBackendPostDataCreator builds requests, and
 * TransactionalResponseHandler reads each reply as one pass or fail message. Rx numbers are
 * compared after trimming.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;

using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory {
    public class NoBackendCommunicator : IWebServiceCommunicator
    {
        public NoBackendCommunicator(ILogger logger, IHttpUtility httpUtility, IUrlHelper urlHelper, RefillRequest refillRequest)
        {
            var dataCreator = new NoBackendPostDataCreator(httpUtility);
            var postResponseHandler = new TransactionalResponseHandler();
            var prescriptionMatcher = new DefaultPrescriptionMatcher();
            Service = new SubmitOnlyRalsaNexService(logger, dataCreator, refillRequest, urlHelper,
                postResponseHandler, prescriptionMatcher);
        }

        /// <summary>
        /// A constant false for this configuration, which goes with the submit-only service.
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
