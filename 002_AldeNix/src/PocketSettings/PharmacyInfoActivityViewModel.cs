/*
 * Gathers the details of one pharmacy for an info screen. The location id from the bundler selects
 * the pharmacy and its store hours. The phone, the name and a one-line address are copied at
 * construction. Store hours are condensed so that adjacent days with the same opening times become
 * one entry. The website properties read the pharmacy each time they are asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;
using AldeNix.Core.Bundlers;

namespace AldeNix.PocketSettings
{
    public class PharmacyInfoActivityViewModel : BaseViewModel
    {
        private readonly IAppConfig _config;
        private readonly ILogger _logger;
        private readonly PharmacyRepository _pharmacyRepository;
        private readonly List<StoreHours> _storeHours;
        readonly Pharmacy _pharmacy;

        public PharmacyInfoActivityViewModel(IAppConfig config, ILogger logger, 
            PharmacyRepository pharmacyRepository, PharmacyBundler pharmacyBundler, StoreHoursRepository storeHoursRepository)
        {
            _config = config;
            _logger = logger;
            _pharmacyRepository = pharmacyRepository;
            var locationId = pharmacyBundler.UnBundle();
            _pharmacy = _pharmacyRepository.GetPharmacyFor(locationId);
            PharmacyPhoneNumber = _pharmacy.contact_phone;
            // Address format is "address, city state zip" in one line.
            PharmacyAddress = string.Format("{0}, {1} {2} {3}", _pharmacy.address, _pharmacy.city, _pharmacy.state, _pharmacy.zip);
            PharmacyName = _pharmacy.display_name;
            // Hours are condensed once here, and StoreHours returns this list.
            _storeHours = CondenseStoreHours(storeHoursRepository.GetStoreHoursFor(locationId));
        }

        public string PharmacyPhoneNumber { get; set; }
        public string PharmacyAddress { get; set; }
        public string PharmacyName { get; set; }

        List<StoreHours> CondenseStoreHours(List<StoreHours> hours)
        {
            var result = new List<StoreHours>();
            // Entries are copied first, so the merging below changes the copies, not the
            // repository's objects.
            var ordered = hours.Select(x => new StoreHours { day_of_week = x.day_of_week, open_between = x.open_between })
                            .OrderBy(x => x.day_of_week)
                            .ToList();
            // No hours gives an empty list rather than an error.
            if (ordered.Count == 0)
                return result;

            // The lowest day is moved to the end, so the list starts from the second-lowest day. A
            // single entry stays as it is.
            var firstStoreHour = ordered[0];
            ordered.Remove(firstStoreHour);
            ordered.Add(firstStoreHour);
            result.Add(ordered[0]);

            for (int index = 1; index < ordered.Count; index++)
            {
                // A day whose open_between equals the last result entry's is merged into it by
                // overwriting that entry's day_of_week, so each entry ends with the last day of
                // its run. For example, if days 1 to 5 share hours, 6 differs and 0 is closed, the
                // order becomes 1 to 6 then 0, and the result holds days 5, 6 and 0.
                if (ordered[index].open_between.Equals(result[result.Count - 1].open_between))
                {
                    result[result.Count - 1].day_of_week = ordered[index].day_of_week;
                }
                else
                {
                    result.Add(ordered[index]);
                }
            }

            return result;
        }

        public bool ShowWebSite
        {
            // The website link is shown only when the URL is not blank.
            get { return !String.IsNullOrWhiteSpace(_pharmacy.website_url); }
        }

        public string WebsiteUrl
        {
            get
            {
                var alreadyPrefixed = _pharmacy.website_url.StartsWith("http");
                return alreadyPrefixed ? _pharmacy.website_url : String.Format("http://{0}", _pharmacy.website_url);
            }
        }

        public List<StoreHours> StoreHours
        {
            get { return _storeHours; }
        }
    }
}
