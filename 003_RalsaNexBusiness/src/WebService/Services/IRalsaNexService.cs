/*
 * Service contract for fetching a profile with its prescriptions and submitting refill requests
 * with or without validation, exposing its PrescriptionMatcher.
 */
using RalsaNexBusiness.Utils.PrescriptionMatcher;

namespace RalsaNexBusiness.WebService.Services
{
    public interface IRalsaNexService
    {
        PrescriptionMatcher Matcher { get; }

        RetrieveResult GetProfileWithPrescriptions(RefillRequestData refillRequestData);

        SubmissionResult SubmitRefillRequest(RefillRequestData refillRequestData);

        SubmissionResult ValidateAndSubmitRefillRequest(RefillRequestData refillRequestData);
    }
}
