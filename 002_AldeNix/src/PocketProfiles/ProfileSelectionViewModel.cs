/*
 * Lets the user pick a stored profile to go with prescriptions handed over through a
 * PrescriptionsBundler. GetProfiles loads and caches the profile list, and GetProfileAtIndex reads
 * from that cache. FilterPrescriptionPassedInFor adjusts the first handed-over prescription's rx
 * number for the chosen profile's pharmacy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.Core.Filters;

namespace AldeNix.PocketProfiles
{
    public class ProfileSelectionViewModel : BaseViewModel
    {
        private readonly IAppConfig _appConfig;
        private readonly ILogger _logger;
        private readonly ProfileRepository _profileRepository;
        private readonly PharmacyRepository _pharmacyRepository;
        private List<Profile> _profiles;
        private List<Prescription> _prescriptionsPassedIn;

        public ProfileSelectionViewModel(IAppConfig appConfig, INumbersOnly numbersOnly, PrescriptionsBundler bundler, ILogger logger, PharmacyRepository pharmacyRepository, ProfileRepository profileRepository)
        {
            NumbersOnlyFilter = numbersOnly;
            _prescriptionsPassedIn = bundler.UnBundle();
            _appConfig = appConfig;
            _logger = logger;
            _pharmacyRepository = pharmacyRepository;
            _profileRepository = profileRepository;
        }

        public List<Prescription> PrescriptionsPassedIn
        {
            get { return _prescriptionsPassedIn; }
            private set { _prescriptionsPassedIn = value; }
        }

        public int MaxPinLength
        {
            get { return _appConfig.PIN_MAX_LENGTH; }
        }

        public INumbersOnly NumbersOnlyFilter { get; private set; }

        /// <summary>
        /// Reloads from the repository on each call and replaces the cache; GetProfileAtIndex
        /// depends on this having been called first.
        /// </summary>
        public IList<Profile> GetProfiles()
        {
            _profiles = _profileRepository.GetAllProfiles();
            return _profiles;
        }

        /// <summary>
        /// Out-of-range positions return null rather than throwing, for example -1 or a position
        /// equal to the count.
        /// </summary>
        public Profile GetProfileAtIndex(int position)
        {
            if (position < 0) return null;
            if (position >= _profiles.Count) return null;
            return _profiles[position];
        }

        /// <summary>
        /// Only the first prescription is filtered, using the pharmacy stored for the profile's
        /// location_id; an empty list is left unchanged.
        /// </summary>
        internal void FilterPrescriptionPassedInFor(Profile profile)
        {
            if (PrescriptionsPassedIn.Count == 0)
            {
                return;
            }
            PrescriptionsPassedIn.First().rx_number =
                _pharmacyRepository.GetPharmacyFor(profile.location_id).FilterRxNumber(PrescriptionsPassedIn.First().rx_number);
        }
    }
}
