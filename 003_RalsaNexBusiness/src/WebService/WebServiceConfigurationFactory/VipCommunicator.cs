/*
 * Builds a submit-only refill service. A NoBackendPostDataCreator makes the form post, a
 * TransactionalResponseHandler reads the reply and a DefaultPrescriptionMatcher is passed along,
 * all inside a SubmitOnlyRalsaNexService that shares the caller's logger, URL helper and
 * RefillRequest.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory
{
    public class VipCommunicator : IWebServiceCommunicator
    {
        public VipCommunicator(ILogger logger,
                               IHttpUtility httpUtility,
                               IUrlHelper urlHelper,
                               RefillRequest refillRequest)
        {
            var dataCreator = new NoBackendPostDataCreator(httpUtility);
            // The transactional handler is the only part that differs from TelneviaCommunicator
            // and TelemanagerCommunicator, which read replies per prescription.
            var responseHandler = new TransactionalResponseHandler();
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
            // Always false, like every SubmitOnlyRalsaNexService setup, whose profile retrieval
            // throws.
            get { return false; }
        }
    }
}
