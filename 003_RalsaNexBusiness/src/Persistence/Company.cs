/*
 * The company: the root of company.json and of the company details download.
 */
using System.Collections.Generic;
using RalsaNexBusiness.Domain;

namespace RalsaNexBusiness.Persistence
{
    public class Company
    {
        /// <summary>
        /// Every property starts at its default until JSON or a caller fills it: pharmacies,
        /// feature_set and custom_colors are null, version is 0 and allows_pickup_location_change
        /// is false.
        /// </summary>
        public Company()
        {
        }

        public string name { get; set; }

        public string display_name { get; set; }

        public string phone_number { get; set; }

        public int version { get; set; }

        public bool allows_pickup_location_change { get; set; }

        public List<Pharmacy> pharmacies { get; set; }

        public SocialMediaLink social_media { get; set; }

        public FeatureSet feature_set { get; set; }

        public CustomColors custom_colors { get; set; }
    }
}
