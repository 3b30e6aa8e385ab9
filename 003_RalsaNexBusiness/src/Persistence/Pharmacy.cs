/*
 * Describes one pharmacy location as a mutable data object. It stores raw text and exposes
 * unescaped names and addresses. Yes/no settings are read from a loose list of Configuration pairs
 * instead of typed fields. It also trims a scanned prescription number using the pharmacy's
 * scan_map, builds display and search strings, and maps delivery options to those flags. A shared
 * NotSetPharmacy instance stands for "no pharmacy chosen".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNexBusiness.Persistence
{
    public class Pharmacy
    {
        /// <summary>
        /// These backing fields keep the text exactly as assigned; only the matching getters turn
        /// doubled apostrophes back into single ones.
        /// </summary>
        private string DisplayName;
        private string Address;
        private string City;
        public Pharmacy()
        {
        }

        public string location_id
        {
            get;
            set;
        }

        public string display_name
        {
            // For example, a stored "O''Brien Drug" reads back as "O'Brien Drug"; a null name
            // stays null.
            get { return DisplayName?.Replace("''", "'"); }
            set { DisplayName = value; }
        }

        public string contact_email
        {
            get;
            set;
        }

        public string contact_phone
        {
            get;
            set;
        }

        public string address
        {
            get { return Address?.Replace("''", "'"); }
            set { Address = value; }
        }

        public string city
        {
            get { return City?.Replace("''", "'"); }
            set { City = value; }
        }

        public string state
        {
            get;
            set;
        }

        public string zip
        {
            get;
            set;
        }

        public string website_url
        {
            get;
            set;
        }

        public string scan_map
        {
            get;
            set;
        }

        public string type
        {
            get;
            set;
        }

        /// <summary>
        /// Each entry covers one weekday; see StoreHours for how the day number is normalized.
        /// </summary>
        public List<StoreHours> store_hours
        {
            get;
            set;
        }

        public List<Configuration> configuration
        {
            get;
            set;
        }

        /// <summary>
        /// Every flag property below has no setter; its value comes only from the configuration
        /// list through GetPropertyValue.
        /// </summary>
        public bool allows_delivery_option
        {
            get { return GetPropertyValue("allows_delivery_option"); }
        }

        public bool is_integrated
        {
            get { return GetPropertyValue("is_integrated"); }
        }

        public bool needs_rxnumber_proof
        {
            get { return GetPropertyValue("needs_rxnumber_proof"); }
        }

        public bool needs_firstname
        {
            get { return GetPropertyValue("needs_firstname"); }
        }

        public bool needs_dob
        {
            get { return GetPropertyValue("needs_dob"); }
        }

        public bool needs_email
        {
            get { return GetPropertyValue("needs_email"); }
        }

        public bool allows_comments
        {
            get { return GetPropertyValue("allows_comments"); }
        }

        public bool allows_mail_option
        {
            get { return GetPropertyValue("allows_mail_option"); }
        }

        public bool allows_pickup_option
        {
            get { return GetPropertyValue("allows_pickup_option"); }
        }

        public bool enable_scanning
        {
            get { return GetPropertyValue("enable_scanning"); }
        }

        public bool needs_profile_patient_auth_code
        {
            get { return GetPropertyValue("needs_profile_patient_auth_code"); }
        }

        public bool needs_lastname
        {
            get { return GetPropertyValue("needs_lastname"); }
        }

        public bool needs_phone_number
        {
            get { return GetPropertyValue("needs_phone_number"); }
        }

        /// <summary>
        /// Returns false when the list is null, when no entry has the attribute, or when the value
        /// is anything but exactly "true". Matching is case-sensitive, so "True" counts as false.
        /// </summary>
        private bool GetPropertyValue(string property)
        {
            if (configuration == null)
            {
                return false;
            }
            // If an attribute appears more than once, only the first entry counts.
            var result = configuration.Where(x => x.attribute == property).FirstOrDefault();
            return result != null && result.value == "true";
        }

        /// <summary>
        /// Cuts a substring out of a scanned value using scan_map in "start,length" form. For
        /// example, scan_map "2,5" on "AB1234567" gives "12345". On "AB123" the length is clipped
        /// to the 3 remaining characters, giving "123".
        /// </summary>
        public string FilterRxNumber(string value)
        {
            // With no map or no input, the value passes through unchanged.
            if (string.IsNullOrWhiteSpace(scan_map) || string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            var sections = scan_map.Split(',');
            // A map without exactly one comma also leaves the value untouched.
            if (sections.Length != 2)
            {
                return value;
            }
            int start = 0;
            int len = 15;
            int.TryParse(sections[0], out start);
            int.TryParse(sections[1], out len);
            // When start equals the value's length, the count becomes 0 and the result is an empty
            // string.
            if (value.Length >= start)
            {
                int count = ((start + len) > value.Length) ? (value.Length - start) : len;
                return value.Substring(start, count);
            }
            return value;
        }

        /// <summary>
        /// Two pharmacies count as equal when both location_id and the unescaped display name
        /// match. A null argument gives false. The same instance gives true without comparing
        /// fields.
        /// </summary>
        public bool Equals(Pharmacy other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return this.location_id.Equals(other.location_id) && display_name.Equals(other.display_name);
        }

        public string CityStateZip
        {
            get
            {
                // Null parts become empty, so city "Austin", state "TX" and zip "78701" give
                // "Austin, TX 78701". With only a city set, the result is "Austin,  ".
                return string.Format("{0}, {1} {2}", city ?? string.Empty, state ?? string.Empty, zip ?? string.Empty);
            }
        }


        public string SearchTags
        {
            get
            {
                // Each field is lowercased and trimmed. Empty fields still keep their comma slot,
                // so the string always has five positions.
                return string.Format("{0},{1},{2},{3},{4}", SanitizedValue(display_name), SanitizedValue(address), SanitizedValue(city), SanitizedValue(state), SanitizedValue(zip));
            }
        }

        private string SanitizedValue(string input)
        {
            return string.IsNullOrWhiteSpace(input) ? string.Empty : input.ToLower().Trim();
        }

        /// <summary>
        /// Pickup, Mail and Delivery each map to their own flag. NotSet is true only when the
        /// pharmacy offers none of the three. Any other option gives false.
        /// </summary>
        public bool HasDeliveryMethod(RalsaNexBusiness.Domain.DeliveryOptions method)
        {
            if (method.Equals(RalsaNexBusiness.Domain.DeliveryOptions.Pickup))
            {
                return allows_pickup_option;
            }
            if (method.Equals(RalsaNexBusiness.Domain.DeliveryOptions.Mail))
            {
                return allows_mail_option;
            }
            if (method.Equals(RalsaNexBusiness.Domain.DeliveryOptions.Delivery))
            {
                return allows_delivery_option;
            }
            if (method.Equals(RalsaNexBusiness.Domain.DeliveryOptions.NotSet))
            {
                return !(allows_delivery_option || allows_mail_option || allows_pickup_option);
            }
            return false;
        }

        public bool IsNoDisplay
        {
            // A display name prefix works as a marker here, checked on the unescaped name.
            get { return display_name.StartsWith("no_display"); }
        }

        public bool IsDisplayOnly
        {
            get { return display_name.StartsWith("display_only"); }
        }

        /// <summary>
        /// One static instance is shared by every caller, so it is returned by reference when a
        /// repository lookup finds no match.
        /// </summary>
        public static readonly Pharmacy NotSetPharmacy = new Pharmacy()
                                                             {
                                                                 location_id = "Select Pharmacy",
                                                                 display_name = "Select Pharmacy"
                                                             };
    }
}
