/*
 * A plain pass/fail result with a message, as the repositories, the validator and RefillRequest return it.
 */
using System;
using RalsaNexBusiness.WebService;

namespace RalsaNexBusiness
{
    public class ValidationResult : IValidationResult
    {
        public ValidationResult(bool result, string message)
        {
            Result = result;
            Message = message;
        }

        public bool Result { get; private set; }

        public string Message { get; private set; }

        public Exception SpecificException { get; set; }

        /// <summary>
        /// One message for the whole request, as RetrieveResult.GetSubmissionResult builds it.
        /// </summary>
        public SubmissionResult GetSubmissionResult()
        {
            return new SubmissionResult
            {
                AllSucceeded = this.Result,
                SingleResult = true,
                RefillResults = null,
                SingleResultMessage = this.Message
            };
        }
    }
}
