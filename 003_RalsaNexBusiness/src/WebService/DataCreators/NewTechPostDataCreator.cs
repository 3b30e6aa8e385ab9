/*
 * Adjusts the default profile-based post for one back end. Dates keep their time part, and a
 * trimmed record number and local status type are appended when present.
 */
using System;
using System.Collections.Generic;

namespace RalsaNexBusiness.WebService.DataCreators
{
    public class NewTechPostDataCreator : DefaultProfileBasedDataCreator
    {
        public NewTechPostDataCreator(IHttpUtility httpUtility) : base(httpUtility) {}

        protected override string FormattedDateTime(DateTime input)
        {
            // The sortable form keeps the time, unlike the date-only output of
            // MevesiPostDataCreator.
            return input.ToString("s");
        }

        protected override string AdditionalSubmissionParameters(Dictionary<string, object> optional_json)
        {
            string ret = string.Empty;
            if (optional_json.ContainsKey("patient_record_number"))
            {
                ret += string.Format("&record_number={0}", _httpUtility.UrlEncode(optional_json["patient_record_number"].ToString().Trim()));
            }
            // Each key is checked on its own, so none, one or both parameters are appended. When
            // both are present, the record number comes first.
            if (optional_json.ContainsKey("rx_local_status_type"))
            {
                ret += string.Format("&rx_local_status_type={0}", _httpUtility.UrlEncode(optional_json["rx_local_status_type"].ToString().Trim()));
            }
            return ret;
        }
    }
}
