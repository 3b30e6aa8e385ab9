/*
 * Adjusts the default profile-based post for one back end in three ways: dates are sent without a
 * time, a trimmed patient record number is appended when present, and the pickup type Pickup is
 * renamed.
 */
using System;
using System.Collections.Generic;

namespace RalsaNexBusiness.WebService.DataCreators
{
    public class MevesiPostDataCreator : DefaultProfileBasedDataCreator
    {
        public MevesiPostDataCreator(IHttpUtility httpUtility) : base(httpUtility) {}

        protected override string FormattedDateTime(DateTime input)
        {
            // The output is a four-digit year, month and day joined by hyphens, with the time part
            // dropped.
            return input.ToString("yyyy-MM-dd");
        }

        protected override string AdditionalSubmissionParameters(Dictionary<string, object> optional_json)
        {
            string ret = string.Empty;
            // Appends only when the key exists. The value is trimmed and URL-encoded, so ' 123
            // ' gives &record_number=123.
            if (optional_json.ContainsKey("patient_record_number"))
            {
                ret += string.Format("&record_number={0}", _httpUtility.UrlEncode(optional_json["patient_record_number"].ToString().Trim()));
            }
            return ret;
        }

        protected override string GetPickupTypeValue(RefillRequestData request)
        {
            string ret = base.GetPickupTypeValue(request);
            // Only the exact base value Pickup is replaced. Every other pickup type passes through
            // unchanged.
            if (ret == "Pickup")
            {
                ret = "PickupAtStore";
            }
            return ret;
        }
    }
}
