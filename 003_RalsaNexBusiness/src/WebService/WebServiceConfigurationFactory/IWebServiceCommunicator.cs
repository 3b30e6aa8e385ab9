/*
 * Exposes the active IRalsaNexService and whether it is integrated.
 */
using RalsaNexBusiness.WebService.Services;

namespace RalsaNexBusiness.WebService.WebServiceConfigurationFactory
{
    public interface IWebServiceCommunicator
    {
        IRalsaNexService Service { get; }

        bool IsIntegrated { get; }
    }
}
