/*
 * Builds a submit-only refill service. A NoBackendPostDataCreator makes the form post, a
 * PerPrescriptionResponseHandler reads the reply and a DefaultPrescriptionMatcher is passed along,
 * all inside a SubmitOnlyRalsaNexService that shares the caller's logger, URL helper and
 * RefillRequest. That service throws NotSupportedException on profile retrieval, so callers must
 * go straight to submission.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory
{
    public class TelneviaCommunicator : IWebServiceCommunicator
    {
        public TelneviaCommunicator(ILogger logger,
                                 IHttpUtility httpUtility,
                                 IUrlHelper urlHelper,
                                 RefillRequest refillRequest)
        {
            var dataCreator = new NoBackendPostDataCreator(httpUtility);
            var responseHandler = new PerPrescriptionResponseHandler();
            var matcher = new DefaultPrescriptionMatcher();
            this.Service = new SubmitOnlyRalsaNexService(logger,
                                                         dataCreator,
                                                         refillRequest,
                                                         urlHelper,
                                                         responseHandler,
                                                         matcher);
        }

        public IRalsaNexService Service { get; private set; }

        public bool IsIntegrated
        {
            // Always false, matching the submit-only service, which has no profile step.
            get { return false; }
        }
    }
}
