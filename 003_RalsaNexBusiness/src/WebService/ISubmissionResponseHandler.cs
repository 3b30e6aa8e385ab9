/*
 * Turns a pass/fail IBinaryResult into a SubmissionResult.
 */
namespace RalsaNexBusiness.WebService
{
    public interface ISubmissionResponseHandler
    {
        SubmissionResult Handle(IBinaryResult result);
    }
}
