/*
 * Builds request body strings from RefillRequestData for submission, for retrieval and for its
 * prescriptions, and supplies the HTTP headers to send with them.
 */
using System.Collections.Generic;
using RalsaNexBusiness.WebService.DataCreators;

namespace RalsaNexBusiness.WebService.DataCreators
{
    public interface IPostDataCreator
    {
        string CreateStringForSubmissionOf(RefillRequestData requestData);

        string CreateStringForRetrievalOf(RefillRequestData requestData);

        string GetPrescriptionsString(RefillRequestData refillRequestData);

		IEnumerable<KeyValuePair<string, string>> Headers { get; }
    }
}
