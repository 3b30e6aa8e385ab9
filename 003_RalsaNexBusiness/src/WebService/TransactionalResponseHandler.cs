/*
 * Reads a service response as a single pass or fail, decided by the message text alone: only text
 * equal to "success" ignoring case passes, so "SUCCESS" passes and " success" fails. The message
 * must be non-null. The result never has per-prescription details.
 */
namespace RalsaNexBusiness.WebService {
    public class TransactionalResponseHandler : ISubmissionResponseHandler
    {
        public SubmissionResult Handle(IBinaryResult responseFromService)
        {
            var result = new SubmissionResult();
            var isASuccess = responseFromService.Message.ToLowerInvariant().Equals("success");
            var message = isASuccess ? "Refill submitted" : "Could not submit";
            result.AllSucceeded = isASuccess;
            result.SingleResult = true;
            result.SingleResultMessage = message;
            result.RefillResults = null;
            return result;
        }
    }    
}
