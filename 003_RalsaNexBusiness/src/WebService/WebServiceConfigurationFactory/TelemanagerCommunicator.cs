/*
 * Builds a submit-only refill service. A NoBackendPostDataCreator makes the form post, a
 * PerPrescriptionResponseHandler reads the reply and a DefaultPrescriptionMatcher is passed along,
 * all inside a SubmitOnlyRalsaNexService that shares the caller's logger, URL helper and
 * RefillRequest. The parts are the same as in TelneviaCommunicator.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory
{
    public class TelemanagerCommunicator : IWebServiceCommunicator
    {
        public TelemanagerCommunicator(ILogger logger,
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

        /// <summary>
        /// Always false, because the submit-only service cannot retrieve a profile first.
        /// </summary>
        public bool IsIntegrated
        {
            get { return false; }
        }
    }
}
