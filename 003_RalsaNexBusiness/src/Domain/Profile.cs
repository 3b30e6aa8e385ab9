/*
 * A patient profile: a row of the Profiles table (read with select *, written by ProfileRepository's SQL)
 * and the JSON carried between screens. A profile not yet saved has profileId -1. ConfirmPin is not a
 * column; the repository copies pin into it on reading.
 */
using System;

namespace RalsaNexBusiness.Domain
{
    public class Profile
    {
        public Profile()
        {
            profileId = -1;
        }

        public int profileId { get; set; }

        public string firstName { get; set; }

        public string lastName { get; set; }

        public DateTime? dateOfBirth { get; set; }

        public string userName { get; set; }

        public string pin { get; set; }

        public string ConfirmPin { get; set; }

        public string rxNumber { get; set; }

        public string phoneNumber { get; set; }

        public string email { get; set; }

        public string location_id { get; set; }

        public string patient_auth_code { get; set; }

        /// <summary>
        /// A JSON object of extra values from the pharmacy, e.g. { "patient_record_number":"42" }.
        /// </summary>
        public string optional_json { get; set; }
    }
}
