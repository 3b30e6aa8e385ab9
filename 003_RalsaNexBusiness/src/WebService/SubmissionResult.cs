/*
 * Describes the outcome of a refill submission and maps back-end status codes to messages for the
 * patient. When SingleResult is set, one message covers the whole request, as
 * RetrieveResult.GetSubmissionResult builds it. Otherwise RefillResults groups the replies per
 * prescription. CodeList is filled once by the static constructor, and IsASuccessCode and
 * IsAFailureCode classify codes without reading it.
 */
using System.Collections.Generic;
using RalsaNexBusiness.WebService.DTOs;

namespace RalsaNexBusiness.WebService
{
    public class SubmissionResult
    {
        /// <summary>
        /// A public, mutable static shared by the whole app. An indexer lookup of a code that is
        /// not listed throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> CodeList;
        /// <summary>
        /// Matching is on the whole string, so T and TR, and R and RS, are separate codes.
        /// </summary>
        public const string RX_SUBMITTED = "R";
        public const string REFILL_TO_SOON = "T";
        public const string RX_CANNOT_BE_FILLED = "N";
        public const string COULD_NOT_REFILL = "O";
        public const string TRANSFERRED_RX = "TR";
        public const string NO_REFILL_LEFT = "NR";
        public const string ALREADY_IN_QUEUE = "IQ";
        public const string INVALID = "IR";
        public const string SUBMITTED = "OK";
        public const string DISCOUNTINUED_INACTIVE_RX = "DS";
        public const string SUBMITTED_BUT_NOT_APPROVED = "RS";
        /// <summary>
        /// Codes with this prefix cannot clash with the short codes. TELNEVIA::REFILL_TOO_SOON is a
        /// different key from T.
        /// </summary>
        public const string TELNEVIA_PREFIX = "TELNEVIA::";
        public const string TELNEVIA_REFILL_AVAILABLE = TELNEVIA_PREFIX + "REFILL_AVAILABLE";
        public const string TELNEVIA_CALL_DOCTOR = TELNEVIA_PREFIX + "CALL_DOCTOR";
        public const string TELNEVIA_SCRIPT_ON_HOLD = TELNEVIA_PREFIX + "SCRIPT_ON_HOLD";
        public const string TELNEVIA_REFILL_TOO_SOON = TELNEVIA_PREFIX + "REFILL_TOO_SOON";
        public const string TELNEVIA_BEING_PROCESSED = TELNEVIA_PREFIX + "BEING_PROCESSED";
        public const string TELNEVIA_SCRIPT_EXPIRED = TELNEVIA_PREFIX + "SCRIPT_EXPIRED";
        public const string TELNEVIA_SCRIPT_NO_REFILLS = TELNEVIA_PREFIX + "SCRIPT_NO_REFILLS";
        public const string TELNEVIA_SCRIPT_INACTIVE = TELNEVIA_PREFIX + "SCRIPT_INACTIVE";
        public const string TELNEVIA_CONTROLLED_RX_NOT_ALLOWED = TELNEVIA_PREFIX + "CONTROLLED_RX_NOT_ALLOWED";
        public const string TELNEVIA_CONTROLLED_RX_NO_LOCAL_FILL = TELNEVIA_PREFIX + "CONTROLLED_RX_NO_LOCAL_FILL";
        public const string TELNEVIA_CONTROLLED_RX_XFER_LIMIT = TELNEVIA_PREFIX + "CONTROLLED_RX_XFER_LIMIT";
        public const string TELNEVIA_NOT_ELIGIBLE = TELNEVIA_PREFIX + "NOT_ELIGIBLE";
        public const string TELNEVIA_INVALID_SCRIPT_LOCATION = TELNEVIA_PREFIX + "INVALID_SCRIPT_LOCATION";
        public const string TELNEVIA_INVALID_TRANSFER_REGION = TELNEVIA_PREFIX + "INVALID_TRANSFER_REGION";
        public const string TELNEVIA_ACTIVE_SCRIPT_REQUIRED = TELNEVIA_PREFIX + "ACTIVE_SCRIPT_REQUIRED";
        public const string TELNEVIA_TRANSFER_REGION_RESTRICTED = TELNEVIA_PREFIX + "TRANSFER_REGION_RESTRICTED";
        public const string TELNEVIA_INVALID_PICKUP_PAYMENT = TELNEVIA_PREFIX + "INVALID_PICKUP_PAYMENT";

        /// <summary>
        /// Runs once, before SubmissionResult is first used. Dictionary.Add throws on a repeated
        /// key, so each constant can be added only once.
        /// </summary>
        static SubmissionResult()
        {
            CodeList = new Dictionary<string, string>();
            CodeList.Add(RX_SUBMITTED, "Rx Submitted");
            CodeList.Add(REFILL_TO_SOON, "Refill too soon");
            // N and O share this text, so the patient sees the same message for both.
            CodeList.Add(RX_CANNOT_BE_FILLED, "Rx cannot be refilled\n*Please contact pharmacy");
            CodeList.Add(COULD_NOT_REFILL, "Rx cannot be refilled\n*Please contact pharmacy");
            CodeList.Add(TRANSFERRED_RX, "Rx Transferred");
            CodeList.Add(NO_REFILL_LEFT, "No Refills Left");
            CodeList.Add(DISCOUNTINUED_INACTIVE_RX, "Discountinued/inactive Rx");
            CodeList.Add(INVALID, "Invalid Rx Number");
            // R and OK also share one message, and both count as success.
            CodeList.Add(SUBMITTED, "Rx Submitted");
            CodeList.Add(ALREADY_IN_QUEUE, "Already in Queue");
            CodeList.Add(SUBMITTED_BUT_NOT_APPROVED, "Submitted. Call Pharmacy to verify.");
            CodeList.Add(TELNEVIA_REFILL_AVAILABLE, "Refill Available");
            CodeList.Add(TELNEVIA_CALL_DOCTOR, "Call Doctor");
            CodeList.Add(TELNEVIA_SCRIPT_ON_HOLD, "Script on Hold");
            CodeList.Add(TELNEVIA_REFILL_TOO_SOON, "Refill too Soon");
            CodeList.Add(TELNEVIA_BEING_PROCESSED, "Being Processed");
            CodeList.Add(TELNEVIA_SCRIPT_EXPIRED, "Script Expired");
            CodeList.Add(TELNEVIA_SCRIPT_NO_REFILLS, "No Refills");
            CodeList.Add(TELNEVIA_SCRIPT_INACTIVE, "Script Inactive");
            CodeList.Add(TELNEVIA_CONTROLLED_RX_NOT_ALLOWED, "Controlled Rx: Not Allowed");
            CodeList.Add(TELNEVIA_CONTROLLED_RX_NO_LOCAL_FILL, "Controlled Rx: No Local Fill");
            CodeList.Add(TELNEVIA_CONTROLLED_RX_XFER_LIMIT, "Controlled Rx: Transfer Limit");
            CodeList.Add(TELNEVIA_NOT_ELIGIBLE, "Not Eligible");
            CodeList.Add(TELNEVIA_INVALID_SCRIPT_LOCATION, "Invalid Script Location");
            CodeList.Add(TELNEVIA_INVALID_TRANSFER_REGION, "Invalid Transfer Region");
            CodeList.Add(TELNEVIA_ACTIVE_SCRIPT_REQUIRED, "Active Script Required");
            CodeList.Add(TELNEVIA_TRANSFER_REGION_RESTRICTED, "Transfer Region Restricted");
            CodeList.Add(TELNEVIA_INVALID_PICKUP_PAYMENT, "Invalid Pickup Payment");
        }

        public SubmissionResult() {}

        public bool AllSucceeded { get; set; }
        /// <summary>
        /// When true, SingleResultMessage speaks for the whole request and RefillResults may be
        /// null.
        /// </summary>
        public bool SingleResult { get; set; }
        public string SingleResultMessage { get; set; }
        /// <summary>
        /// Per-prescription replies grouped under a string key, each key holding a list.
        /// </summary>
        public Dictionary<string, List<PrescriptionResponseDTO>> RefillResults { get; set; }

        /// <summary>
        /// Only four codes count as success: R, OK and the prefixed REFILL_AVAILABLE and
        /// CALL_DOCTOR. RS, null and every other code return false.
        /// </summary>
        public static bool IsASuccessCode(string code)
        {
            return code == RX_SUBMITTED ||
                   code == SUBMITTED ||
                   code == TELNEVIA_REFILL_AVAILABLE ||
                   code == TELNEVIA_CALL_DOCTOR;
        }

        /// <summary>
        /// True only for O, N and the bare code P, which has no CodeList entry. All other codes
        /// return false, so a code can be neither a success nor a failure.
        /// </summary>
        public static bool IsAFailureCode(string code)
        {
            return code == COULD_NOT_REFILL ||
                   code == RX_CANNOT_BE_FILLED ||
                   code == "P";
        }
    }
}
