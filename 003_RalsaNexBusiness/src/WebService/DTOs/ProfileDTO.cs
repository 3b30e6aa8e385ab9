/*
 * Holds the profile reply: the two flags stay raw strings and profile holds the nested JSON
 * object.
 */
using System;
using RalsaNexBusiness.Domain;

namespace RalsaNexBusiness.WebService.DTOs
{
    [Serializable]
    public class ProfileDTO
    {
        public ProfileDTO() {}

        /// <summary>
        /// A literal JSON fragment for a profile sent as the string nil instead of an object.
        /// </summary>
        public const string NIL_PROFILE_STRING = "\"profile\":\"nil\"";

        public string confirmed { get; set; }
        public string auth_code_success { get; set; }
        public ProfileJsonDTO profile { get; set; }
    }
}
