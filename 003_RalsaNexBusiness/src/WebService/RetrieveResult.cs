/*
 * Reports the outcome of a profile retrieval. It keeps the success flag, the message and the
 * request data, and it can turn itself into a single-message SubmissionResult.
 */
using System;

namespace RalsaNexBusiness.WebService
{
    public class RetrieveResult : IBinaryResult
    {
        public RetrieveResult(bool result, string message, RefillRequestData refillRequestData)
        {
            this.Result = result;
            this.Message = message;
            RefillRequestData = refillRequestData;
        }

        public bool Result { get; private set; }

        public bool AuthenticationRequired
        {
            // True when there is no request data or the data is not confirmed. Only a confirmed
            // RefillRequestData makes this false.
            get { return ((RefillRequestData == null) || (!RefillRequestData.Confirmed)); }
        }

        public string Message { get; private set; }

        public RefillRequestData RefillRequestData { get; set; }

        public override string ToString()
        {
            return string.Format("Result = : {0}, Message = {1}", this.Result, this.Message);
        }

        public Exception SpecificException { get; set; }

        /// <summary>
        /// The flag and message carry over, and RefillResults stays null because this result holds
        /// no per-prescription data.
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
