/*
 * Turns a service response into a SubmissionResult. A failed call becomes one failure message
 * carrying the service's text. Otherwise the text is parsed as a PerPrescriptionResponseDTO. If
 * every code counts as a success, one "Refill Submitted" message is returned. If not,
 * prescriptions are grouped by code, all failure codes go under COULD_NOT_REFILL, and only groups
 * that are not empty are kept.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.WebService.Services;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.Utils.PrescriptionMatcher;

namespace RalsaNexBusiness.WebService {
    public class PerPrescriptionResponseHandler : ISubmissionResponseHandler
    {
        public SubmissionResult Handle(IBinaryResult responseFromService)
        {
            var result = new SubmissionResult();
            if (!responseFromService.Result)
            {
                result.AllSucceeded = false;
                result.SingleResult = true;
                result.SingleResultMessage = responseFromService.Message;
                result.RefillResults = null;
                return result;
            }
            // Creates one empty list per code in SubmissionResult.CodeList, so the grouping below
            // can add to any of those codes directly.
            var responseDictionary = SubmissionResult.CodeList.Keys.ToDictionary(key => key, key => new List<DTOs.PrescriptionResponseDTO>());

            var outerResult = fastJson.JSON.Instance.ToObject<DTOs.PerPrescriptionResponseDTO>(responseFromService.Message);
            // A missing RXRefill counts as an empty list, and All over an empty list is true, so
            // such a response reports success.
            var prescriptionResults = outerResult.RXRefill ?? new DTOs.PrescriptionResponseDTO[0];
            var shouldProceed = prescriptionResults.All(dto => SubmissionResult.IsASuccessCode(dto.Code));
            result.AllSucceeded = shouldProceed;
            // SingleResult matches the outcome: one message when everything succeeded, and
            // per-code groups otherwise.
            result.SingleResult = shouldProceed;
            if (shouldProceed) {
                result.SingleResultMessage = "Refill Submitted";
                result.RefillResults = null;
                return result;
            }

            foreach(var rx in prescriptionResults)
            {
                if(SubmissionResult.IsAFailureCode(rx.Code))
                {
                    responseDictionary[SubmissionResult.COULD_NOT_REFILL].Add(rx);
                    continue;
                }

                // A code that is not a failure code must be a key of CodeList, or the indexer
                // throws.
                responseDictionary[rx.Code].Add(rx);   
            }

            // let's only pay attention to the rx numbers that have a status for them
            result.RefillResults = responseDictionary.Where(kvp => kvp.Value.Count > 0).ToDictionary(p => p.Key, p => p.Value);   
                        
            return result;
        }
    }
}
