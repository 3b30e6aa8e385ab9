/*
 * Fetches one company's details. It builds the detail URL from the id, runs a GET through the
 * shared RefillRequest and parses the JSON body into a Company with fastJSON.
 */
using RalsaNexBusiness.fastJson;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.WebService.Services
{
    public class UpdateCompanyDetailsService
    {
        private readonly ILogger _logger;
        private readonly IUrlHelper _urlHelper;
        private readonly RefillRequest _refillRequest;

        public UpdateCompanyDetailsService(ILogger logger, RefillRequest refillRequest, IUrlHelper urlHelper)
        {
            this._logger = logger;
            _urlHelper = urlHelper;
            _refillRequest = refillRequest;
        }

        public Company DownloadDetailsFor(int companyId)
        {
            var url = _urlHelper.GetCompanyInfoRetrievalUrl(companyId);

            var downloadProfileResult = _refillRequest.ExecuteGETRequest(url);
            // A failed request returns null instead of throwing, so callers must check for null. A
            // parse error from ToObject is not caught.
            if (!downloadProfileResult.Result)
            {
                return null;
            }
            return JSON.Instance.ToObject<Company>(downloadProfileResult.Message);
        }
    }
}
