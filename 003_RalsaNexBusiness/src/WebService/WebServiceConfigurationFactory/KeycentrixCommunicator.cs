/*
 * Builds the refill service for one pharmacy back end. The constructor joins a
 * DefaultProfileBasedDataCreator, a PerPrescriptionResponseHandler and a
 * DefaultPrescriptionMatcher into a ProfileBasedRalsaNexService, which shares the caller's logger,
 * URL helper and RefillRequest. Service and IsIntegrated are fixed once the constructor returns.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory
{
    public class KeycentrixCommunicator : IWebServiceCommunicator
    {
        public KeycentrixCommunicator(ILogger logger,
                                      IHttpUtility httpUtility,
                                      IUrlHelper urlHelper,
                                      RefillRequest refillRequest)
        {
            var creator = new DefaultProfileBasedDataCreator(httpUtility);
            var responseHandler = new PerPrescriptionResponseHandler();
            // The default matcher is the one part that differs from Qs1Communicator.
            var matcher = new DefaultPrescriptionMatcher();
            this.Service = new ProfileBasedRalsaNexService(logger,
                                                           creator,
                                                           refillRequest,
                                                           urlHelper,
                                                           responseHandler,
                                                           matcher);
        }

        public bool IsIntegrated
        {
            // Always true here, while the SubmitOnlyRalsaNexService setups return false.
            get { return true; }
        }

        public IRalsaNexService Service { get; private set; }
    }
}
