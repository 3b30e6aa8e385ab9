/*
 * Builds the refill service for one pharmacy back end. The constructor joins a
 * DefaultProfileBasedDataCreator, a PerPrescriptionResponseHandler and a Qs1PrescriptionMatcher
 * into a ProfileBasedRalsaNexService, which shares the caller's logger, URL helper and
 * RefillRequest. After that, callers use only Service and IsIntegrated, and neither changes.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory
{
    public class Qs1Communicator : IWebServiceCommunicator
    {
        public Qs1Communicator(ILogger logger,
                               IHttpUtility httpUtility,
                               IUrlHelper urlHelper,
                               RefillRequest refillRequest)
        {
            var dataCreator = new DefaultProfileBasedDataCreator(httpUtility);
            var responseHandler = new PerPrescriptionResponseHandler();
            // The matcher is the only part that differs from KeycentrixCommunicator and
            // VoiceTechV2Communicator, which are otherwise built the same way.
            var matcher = new Qs1PrescriptionMatcher();
            this.Service = new ProfileBasedRalsaNexService(logger,
                                                           dataCreator,
                                                           refillRequest,
                                                           urlHelper,
                                                           responseHandler,
                                                           matcher);
        }

        public IRalsaNexService Service { get; private set; }

        public bool IsIntegrated
        {
            // Always true, as for every communicator built on ProfileBasedRalsaNexService.
            get { return true; }
        }
    }
}
