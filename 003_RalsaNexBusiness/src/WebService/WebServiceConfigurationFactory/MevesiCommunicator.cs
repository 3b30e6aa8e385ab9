/*
 * Sets up a profile-based refill service for this backend. MevesiPostDataCreator builds requests,
 * and TransactionalResponseHandler turns each reply into one pass or fail message. Rx numbers are
 * compared after trimming.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;

using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory {
    public class MevesiCommunicator : IWebServiceCommunicator
    {
        public MevesiCommunicator(ILogger logger, IHttpUtility httpUtility, IUrlHelper urlHelper, RefillRequest refillRequest)
        {
            var dataCreator = new MevesiPostDataCreator(httpUtility);
            var postResponseHandler = new TransactionalResponseHandler();
            var prescriptionMatcher = new DefaultPrescriptionMatcher();
            Service = new ProfileBasedRalsaNexService(logger, dataCreator, refillRequest, urlHelper,
                postResponseHandler, prescriptionMatcher);
        }

        /// <summary>
        /// A constant true for this configuration, which goes with the profile-based service.
        /// </summary>
        public bool IsIntegrated
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Built once in the constructor; only this class can replace it.
        /// </summary>
        public IRalsaNexService Service { get; private set; }
    }
}
