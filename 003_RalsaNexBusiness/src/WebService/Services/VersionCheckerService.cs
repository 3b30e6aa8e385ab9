/*
 * Asks the web service for a company's version record through a GET on the shared RefillRequest
 * and parses the JSON body with fastJSON.
 */
using RalsaNexBusiness.fastJson;
using RalsaNexBusiness.WebService.DTOs;

namespace RalsaNexBusiness.WebService.Services
{
    public class VersionCheckerService
    {
        private readonly ILogger _logger;
        private readonly IUrlHelper _urlHelper;
        private readonly RefillRequest _refillRequest;

        public VersionCheckerService(ILogger logger, RefillRequest refillRequest, IUrlHelper urlHelper)
        {
            this._logger = logger;
            _urlHelper = urlHelper;
            _refillRequest = refillRequest;
        }

        public CompanyVersionDTO GetVersionFor(string companyName)
        {
            var url = _urlHelper.GetVersionCheckUrl(companyName);
            var result = _refillRequest.ExecuteGETRequest(url);
            if (!result.Result)
            {
                // A failure returns an object with id -1 and version 1 instead of null, so callers
                // always get a value. A parse error is not caught.
                return new CompanyVersionDTO() { id = -1, version = 1 };
            }
            return JSON.Instance.ToObject<CompanyVersionDTO>(result.Message);
        }
    }
}
