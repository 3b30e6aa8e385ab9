/*
 * Backs a screen for creating or editing a stored profile and choosing its pharmacy. The
 * constructor loads the pharmacy list and unbundles the incoming profile. It then builds a
 * ProfileViewModel and a BasicInfoViewModel that share that profile and list. Save validates the
 * profile, then either writes it to the repository or, for pharmacies whose communicator is
 * integrated, raises RetrieveProfile and leaves the next step to its handlers;
 * RetrieveProfileFromService fetches service data for the profile. Results reach the view only
 * through the UpdateUI, ProfileSaved, RetrieveProfile and DisplayError events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Filters;
using AldeNix.Core.ViewModels;

namespace AldeNix.PocketProfiles
{
    public class ProfileEditorViewModel : BaseViewModel
    {
        private readonly ILogger _logger;
        private readonly ProfileRepository _profileRepository;
        private readonly WebServiceConfiguration _webServiceConfiguration;
        private RalsaNexBusiness.Repositories.ICompanyRepository _companyRepository;
        /// <summary>
        /// Holds the NotSetPharmacy placeholder at index 0, followed by every repository pharmacy
        /// whose location_id does not start with "display_only"; RefreshPharmacyList rebuilds it.
        /// </summary>
        private List<Pharmacy> _pharmacies;
        private readonly ProfileViewModel _profileViewModel;
        private readonly PharmacyRepository _pharmacyRepository;
        private readonly BasicInfoViewModel _basicInfoViewModel;

        /// <summary>
        /// These events are the only channel back to the view: UpdateUI asks it to redraw,
        /// ProfileSaved carries success and a message, and DisplayError carries one message per
        /// invalid field.
        /// </summary>
        public event Action UpdateUI;
        public event Action<bool, string> ProfileSaved;
        public event Action RetrieveProfile;
        public event Action<Dictionary<ProfileValidator.Field, string>> DisplayError;

        public ProfileEditorViewModel(IAppConfig appConfig,
            ProfileBundler bundler,
            ILogger logger,
            INumbersOnly numbersOnlyFilter,
            ICharactersAndNumbersOnlyInputFilter charactersAndNumbersOnlyInputFilter,
            IPersonNameInputFilter personNameInputFilter, ICompanyRepository companyRepository, ProfileRepository profileRepository,
            PharmacyRepository pharmacyRepository, WebServiceConfiguration webServiceConfiguration, IPreferences preferences)
        {
            AppConfig = appConfig;
            NumbersOnlyFilter = numbersOnlyFilter;
            CharactersAndNumbersOnlyInputFilter = charactersAndNumbersOnlyInputFilter;
            _logger = logger;
            _profileRepository = profileRepository;
            _webServiceConfiguration = webServiceConfiguration;
            _companyRepository = companyRepository;
            _pharmacyRepository = pharmacyRepository;
            Preferences = preferences;

            // This must run first, because both branches below read _pharmacies and
            // BasicInfoViewModel is given the same list.
            RefreshPharmacyList();

            var profile = bundler.UnBundle();
            // A bundled profile with a user name is an existing one, so the name is locked, the
            // stored version is loaded, and its pharmacy is found by location_id.
            if (!string.IsNullOrWhiteSpace(profile.userName))
            {
                AllowUserNameToBeEdited = false;
                var fullProfile = _profileRepository.GetProfileFor(profile.userName);
                _profileViewModel = new ProfileViewModel(fullProfile, _pharmacies.FirstOrDefault(p => p.location_id == fullProfile.location_id));
            }
            else
            {
                AllowUserNameToBeEdited = true;
                // A new profile preselects a pharmacy only when exactly one real pharmacy exists.
                // The placeholder sits at index 0, so a count of 2 means one pharmacy at index 1;
                // with 1 entry, or 3 or more, the placeholder is used.
                var pharmacy = _pharmacies.Count == 2 ? _pharmacies[1] :  Pharmacy.NotSetPharmacy;
                _profileViewModel = new ProfileViewModel(profile, pharmacy);
            }

            _basicInfoViewModel = new BasicInfoViewModel(_profileViewModel, companyRepository, _pharmacies, numbersOnlyFilter, charactersAndNumbersOnlyInputFilter, personNameInputFilter);
        }

        public IAppConfig AppConfig { get; private set; }
        public INumbersOnly NumbersOnlyFilter { get; private set; }
        public ICharactersAndNumbersOnlyInputFilter CharactersAndNumbersOnlyInputFilter { get; private set; }

        public ProfileViewModel ProfileViewModel
        {
            get { return _profileViewModel; }
        }

        public BasicInfoViewModel BasicInfoViewModel
        {
            get { return _basicInfoViewModel; }
        }

        public bool AllowUserNameToBeEdited { get; private set; }

        public string ProfileSavedMessage
        {
            get { return "Profile Saved"; }
        }

        public IPreferences Preferences { get; private set; } 

        /// <summary>
        /// The preferred location is applied only while the profile still has the placeholder, so a
        /// pharmacy already chosen is kept.
        /// </summary>
        public void InitializeLocation()
        {
            if (DoesNotHavePharmacy())
            {
                SetPharmacyWith(Preferences.PreferredLocation);
            }
        }

        public void Reset()
        {
            // Clears basic info first, then the PIN, its confirmation and the user name through
            // one chained assignment, and asks the view to redraw.
            _basicInfoViewModel.ResetBasicInfo();
            _profileViewModel.Profile.ConfirmPin = 
                _profileViewModel.Profile.pin =
                _profileViewModel.Profile.userName = string.Empty;
            UpdateUI.RaiseIfNotNull();
        }

        public void Save()
        {
            // Rx-number proof is required only when the pharmacy's communicator is integrated and
            // the pharmacy also sets needs_rxnumber_proof; either condition alone is not enough.
            var validator = new ProfileValidator(_profileViewModel.Pharmacy);
            var validationResult = validator.IsValid(_profileViewModel.Profile,
                _webServiceConfiguration.GetCommunicatorFor(_profileViewModel.Pharmacy.type).IsIntegrated
                && _profileViewModel.Pharmacy.needs_rxnumber_proof);

            if (!validationResult.Result)
            {
                DisplayErrors(validator);
                return;
            }

            // Pharmacies that are not integrated are saved locally straight away. Integrated ones
            // are not saved here; only RetrieveProfile is raised.
            if (!_webServiceConfiguration.GetCommunicatorFor(_profileViewModel.Pharmacy.type).IsIntegrated)
            {
                SaveToDatabase();
                return;
            }

            RetrieveProfile.RaiseIfNotNull();
        }

        private void DisplayErrors(ProfileValidator validator)
        {
            DisplayError.RaiseIfNotNull(validator.ErrorMessages);
        }

        /// <summary>
        /// The repository message is always shown as a toast. On success ProfileSaved gets the
        /// fixed ProfileSavedMessage, and on failure it gets the repository message.
        /// </summary>
        public void SaveToDatabase()
        {
            Preferences = Preferences;
            var saved = _profileRepository.SaveProfile(_profileViewModel.Profile);
            RaiseToast(saved.Message, false);
            if (saved.Result)
            {
                ProfileSaved.RaiseIfNotNull(true, ProfileSavedMessage);
            }
            else
            {
                ProfileSaved.RaiseIfNotNull(false, saved.Message);
            }
        }

        /// <summary>
        /// Sends the profile, its location, the company and the ViaProfile method to the service
        /// for the pharmacy's type. On success only optional_json is copied into the local profile;
        /// nothing is persisted, and the caller receives the full result.
        /// </summary>
        public RetrieveResult RetrieveProfileFromService()
        {
            var data = new RalsaNexBusiness.WebService.RefillRequestData
            {
                Profile = _profileViewModel.Profile,
                LocationId = _profileViewModel.Pharmacy.location_id,
                Company = _companyRepository.Company,
                Method = SubmissionMethod.GetSubmissionMethodFor("ViaProfile"),
            };

            var retrieveResult = _webServiceConfiguration.GetCommunicatorFor(_profileViewModel.Pharmacy.type).Service.GetProfileWithPrescriptions(data);
            if (retrieveResult.Result)
            {
                _profileViewModel.Profile.optional_json = retrieveResult.RefillRequestData.Profile.optional_json;
            }
            return retrieveResult;
        }

        /// <summary>
        /// Delegates to BasicInfoViewModel, which was built around the same _profileViewModel, then
        /// asks the view to redraw.
        /// </summary>
        public void SetPharmacyWith(string locationId)
        {
            BasicInfoViewModel.SetPharmacyWithLocationId(locationId);
            UpdateUI.RaiseIfNotNull();
        }

        public bool DoesNotHavePharmacy()
        {
            return BasicInfoViewModel.ProfileVM.Pharmacy == Pharmacy.NotSetPharmacy;
        }

        internal void RefreshPharmacyList()
        {
            // Builds a new list rather than clearing the old one. The placeholder is inserted
            // after filtering so it always sits at index 0, which the constructor's Count == 2
            // check relies on.
            _pharmacies = new List<Pharmacy>();
            _pharmacies.AddRange(_pharmacyRepository.GetAllPharmacies().Where(x => !x.location_id.StartsWith("display_only")));
            _pharmacies.Insert(0, Pharmacy.NotSetPharmacy);
            UpdateUI.RaiseIfNotNull();
        }
    }
}
