/*
 * Holds the creator of the refill communicators. It is a class rather than the namespace of the same name,
 * so that the app reaches WebServiceConfigurationFactory.WebServiceConfigurationCommunicatorCreator with only
 * RalsaNexBusiness.WebService.Services imported.
 */
using RalsaNexBusiness.WebService.WebServiceConfigurationFactory;

namespace RalsaNexBusiness.WebService.Services
{
    /// <summary>
    /// A static container with no members of its own; callers create the nested creator with the
    /// shared dependencies.
    /// </summary>
    public static class WebServiceConfigurationFactory
    {
        /// <summary>
        /// Builds one communicator per pharmacy type, all sharing the logger, URL helper and RefillRequest.
        /// </summary>
        public class WebServiceConfigurationCommunicatorCreator
        {
            /// <summary>
            /// These four dependencies go unchanged into every communicator this creator builds, so
            /// all of those communicators share the same instances.
            /// </summary>
            private readonly ILogger _logger;
            private readonly IHttpUtility _httpUtility;
            private readonly IUrlHelper _urlHelper;
            private readonly RefillRequest _refillRequest;

            /// <summary>
            /// There are no null checks here; a null dependency is handed on as is to every
            /// communicator built.
            /// </summary>
            public WebServiceConfigurationCommunicatorCreator(ILogger logger, IHttpUtility httpUtility, IUrlHelper urlHelper, RefillRequest refillRequest)
            {
                _logger = logger;
                _httpUtility = httpUtility;
                _urlHelper = urlHelper;
                _refillRequest = refillRequest;
            }

            /// <summary>
            /// Each call builds a new NoBackendCommunicator and nothing is cached here;
            /// WebServiceConfiguration keeps one communicator per type.
            /// </summary>
            public IWebServiceCommunicator GetNoBackend()
            {
                return new NoBackendCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
            }

            /// <summary>
            /// A new communicator for a PharmacyType, or null for a type that has none.
            /// </summary>
            public IWebServiceCommunicator Create(string pharmacyType)
            {
                // The switch matches the PharmacyType constants exactly and case-sensitively, so a
                // type that differs only in case, an unknown type, or null falls to the default.
                // For example, "cerner" returns null unless it equals PharmacyType.CERNER.
                switch (pharmacyType)
                {
                    // NO_BACKEND goes through GetNoBackend, so both routes build that communicator
                    // the same way.
                    case PharmacyType.NO_BACKEND:
                        return GetNoBackend();
                    case PharmacyType.BEST_RX:
                        return new BestRxCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.SPEEDSCRIPT:
                        return new SpeedScriptCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.VOICE_TECH:
                        return new VoicetechCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.VIP:
                        return new VipCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.TELNEVIA:
                        return new TelneviaCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.TELEMANAGER:
                        return new TelemanagerCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.CERNER:
                        return new CernerCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.NEW_TECH:
                        return new NewtechCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.MEVESI:
                        return new MevesiCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.QS1:
                        return new Qs1Communicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.KEYCENTRIX:
                        return new KeycentrixCommunicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    case PharmacyType.VOICETECHV2:
                        return new VoiceTechV2Communicator(_logger, _httpUtility, _urlHelper, _refillRequest);
                    // Returning null lets WebServiceConfiguration.GetCommunicatorFor store the
                    // miss and fall back to its DefaultCommunicator. Any other caller must check
                    // for null itself.
                    default:
                        return null;
                }
            }
        }
    }
}
