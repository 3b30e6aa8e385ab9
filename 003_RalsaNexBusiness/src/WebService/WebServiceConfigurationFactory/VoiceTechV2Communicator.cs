/*
 * Builds the refill service for one pharmacy back end. The constructor joins a
 * DefaultProfileBasedDataCreator, a PerPrescriptionResponseHandler and a
 * DefaultPrescriptionMatcher into a ProfileBasedRalsaNexService, which shares the caller's logger,
 * URL helper and RefillRequest. The parts are the same as in KeycentrixCommunicator.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory
{
    public class VoiceTechV2Communicator : IWebServiceCommunicator
    {
        public VoiceTechV2Communicator(ILogger logger,
                                       IHttpUtility httpUtility,
                                       IUrlHelper urlHelper,
                                       RefillRequest refillRequest)
        {
            // Same creator as the Qs1 and Keycentrix setups, so the posted body has the same
            // shape.
            var dataCreator = new DefaultProfileBasedDataCreator(httpUtility);
            var responseHandler = new PerPrescriptionResponseHandler();
            var matcher = new DefaultPrescriptionMatcher();
            this.Service = new ProfileBasedRalsaNexService(logger,
                                                           dataCreator,
                                                           refillRequest,
                                                           urlHelper,
                                                           responseHandler,
                                                           matcher);
        }

        public bool IsIntegrated
        {
            // Always true, as for the other ProfileBasedRalsaNexService setups.
            get { return true; }
        }

        public IRalsaNexService Service { get; private set; }
    }
}
