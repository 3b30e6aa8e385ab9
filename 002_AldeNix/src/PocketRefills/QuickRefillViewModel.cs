/*
 * Drives the quick refill screen. The constructor unbundles the submission method, the profile and
 * the prescriptions passed in, then builds the pharmacy list and the delivery options that the
 * chosen pharmacy allows. Choosing a pharmacy, either from preferences through InitializeLocation
 * or through SetPharmacyWith, rebuilds those options and raises UpdateUI. RefillClicked checks
 * prescriptions, profile and delivery choice, and only then raises PerformRefillSubmission.
 * SubmitRefillRequest saves local refill records and sends the request through the communicator
 * for the pharmacy's type. RefillSuccess and GetRefillResultMessage read the result
 * SubmitRefillRequest leaves, so it must have run first.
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
using AldeNix.Core.Bundlers;
using AldeNix.Core.Filters;
using AldeNix.PocketProfiles;

namespace AldeNix.PocketRefills
{
    public class QuickRefillViewModel : BaseViewModel
    {
        private readonly IPreferences _preferences;
        private readonly ILogger _logger;

        private readonly ProfileRepository _profileRepository;
        private readonly ICompanyRepository _companyRepository;
        private readonly PharmacyRepository _pharmacyRepository;
        private readonly RefillRepository _refillRepository;
        private readonly WebServiceConfiguration _webServiceConfiguration;

        /// <summary>
        /// Pharmacies offered for selection. Index 0 always holds Pharmacy.NotSetPharmacy as a
        /// placeholder, because RefreshPharmacyList is the only place that assigns this list.
        /// </summary>
        private List<Pharmacy> _pharmacies;
        /// <summary>
        /// Built lazily by SetupDeliveryOptionsList. Null means it must be rebuilt from the current
        /// pharmacy's flags.
        /// </summary>
        private List<DeliveryOptions> _deliveryOptionList;
        private DeliveryOptions _selectedDeliveryOption;
        /// <summary>
        /// Null until SubmitRefillRequest first runs.
        /// </summary>
        private SubmissionResult _submissionResult;

        /// <summary>
        /// Button text shown while no prescriptions have been added.
        /// </summary>
        private const string NONE_ADDED = "Add Prescriptions";
        /// <summary>
        /// Starts as QuickRefill, but the constructor replaces it with whatever the method bundle
        /// holds.
        /// </summary>
        private SubmissionMethod _methodOfSubmission = SubmissionMethod.QuickRefill;

        public QuickRefillViewModel(IAppConfig appConfig, IPreferences preferences, WebServiceConfiguration webServiceConfiguration,
            ILogger logger, RefillRepository refillRepository, ProfileRepository profileRepository, PharmacyRepository pharmacyRepository,
            ICompanyRepository companyRepository, INumbersOnly numbersOnlyFilter, ICharactersAndNumbersOnlyInputFilter charactersAndNumbersOnlyInputFilter,
            IPersonNameInputFilter personNameInputFilter, ProfileBundler profileBundler, PrescriptionsBundler prescriptionsBundler, MethodBundler methodBundler)
        {
            AppConfig = appConfig;
            _preferences = preferences;
            _logger = logger;
            _webServiceConfiguration = webServiceConfiguration;
            _refillRepository = refillRepository;
            _profileRepository = profileRepository;
            _pharmacyRepository = pharmacyRepository;
            _companyRepository = companyRepository;
            NumbersOnlyFilter = numbersOnlyFilter;
            CharactersAndNumbersOnlyInputFilter = charactersAndNumbersOnlyInputFilter;
            ActionsToRunOnLoad = new Queue<Action>();

            // The pharmacy list must exist before SetupProfileViewModel, because its no-user
            // branch reads _pharmacies.
            RefreshPharmacyList();

            _methodOfSubmission = methodBundler.UnBundle();

            // ProfileViewModel must be set before BasicInfoViewModel and SetupDeliveryOptionsList,
            // which both read it and its pharmacy.
            SetupProfileViewModel(profileBundler);

            BasicInfoViewModel = new BasicInfoViewModel(ProfileViewModel, _companyRepository, _pharmacies,
                NumbersOnlyFilter, CharactersAndNumbersOnlyInputFilter, personNameInputFilter);

            SetupDeliveryOptionsList();
            Prescriptions = prescriptionsBundler.UnBundle();
        }

        public IAppConfig AppConfig { get; private set; }
        public INumbersOnly NumbersOnlyFilter { get; private set; }
        public ICharactersAndNumbersOnlyInputFilter CharactersAndNumbersOnlyInputFilter { get; private set; }
        public BasicInfoViewModel BasicInfoViewModel { get; private set; }
        public ProfileViewModel ProfileViewModel { get; private set; }
        public string Comment { get; set; }
        /// <summary>
        /// True when the bundled profile carried a user name and was reloaded from the profile
        /// repository.
        /// </summary>
        public bool LoadingFromProfile { get; private set; }

        public event Action PerformRefillSubmission;
        public event Action UpdateUI;
        public event Action<Dictionary<ProfileValidator.Field, string>> DisplayError;

        public Queue<Action> ActionsToRunOnLoad { get; private set; }

        public void SetupProfileViewModel(ProfileBundler profileBundler)
        {
            var bundledProfile = profileBundler.UnBundle();

            // With a user name, the stored profile replaces the bundled one and is paired with the
            // pharmacy for its location_id.
            if (!string.IsNullOrWhiteSpace(bundledProfile.userName))
            {
                LoadingFromProfile = true;
                var profile = _profileRepository.GetProfileFor(bundledProfile.userName);
                ProfileViewModel = new ProfileViewModel(profile, _pharmacyRepository.GetPharmacyFor(profile.location_id));
            }
            else
            {
                LoadingFromProfile = false;
                // _pharmacies holds the placeholder plus the real pharmacies, so a count of 2
                // means exactly one real pharmacy, and that one is preselected. Otherwise the user
                // must choose.
                var pharmacy = _pharmacies.Count == 2 ? _pharmacies[1] : Pharmacy.NotSetPharmacy;
                ProfileViewModel = new ProfileViewModel(bundledProfile, pharmacy);
            }
        }

        public void InitializeLocation()
        {
            // A missing pharmacy is filled from the preferred location. A pharmacy already chosen
            // is kept.
            if (DoesNotHavePharmacy())
            {
                SetPharmacyWith(_preferences.PreferredLocation);
            }
        }

        public bool IsPickupTheOnlyDeliveryOption
        {
            get
            {
                // True when the pharmacy allows neither delivery nor mail, which leaves pickup as
                // the sole choice.
                return !ProfileViewModel.Pharmacy.allows_delivery_option && !ProfileViewModel.Pharmacy.allows_mail_option;
            }
        }

        private void ResetDeliveryOptionsList()
        {
            // Clearing the list forces SetupDeliveryOptionsList to rebuild it from the current
            // pharmacy instead of keeping the old entries.
            _deliveryOptionList = null;
            SetupDeliveryOptionsList();
        }

        private void SetupDeliveryOptionsList()
        {
            // The list is rebuilt only when null, while the selection further down is recalculated
            // on every call.
            if (_deliveryOptionList == null)
            {
                _deliveryOptionList = new List<DeliveryOptions>(4);

                if (ProfileViewModel.Pharmacy.allows_delivery_option)
                {
                    _deliveryOptionList.Add(DeliveryOptions.Delivery);
                }

                if (ProfileViewModel.Pharmacy.allows_mail_option)
                {
                    _deliveryOptionList.Add(DeliveryOptions.Mail);
                }

                if (IsPickupTheOnlyDeliveryOption)
                {
                    _deliveryOptionList.Add(DeliveryOptions.Pickup);
                }
                else
                {
                    // When other options exist, Pickup and then NotSet are inserted at the front.
                    // A pharmacy allowing both gives NotSet, Pickup, Delivery, Mail. With neither
                    // allowed, the list is only Pickup, with no NotSet entry.
                    _deliveryOptionList.Insert(0, DeliveryOptions.Pickup);
                    _deliveryOptionList.Insert(0, DeliveryOptions.NotSet);
                }
            }

            // The default is Pickup when it is the only option, otherwise NotSet. A saved default
            // replaces it only if non-blank and in this pharmacy's list, so a saved Mail is
            // ignored for a pharmacy without mail.
            _selectedDeliveryOption = IsPickupTheOnlyDeliveryOption ? DeliveryOptions.Pickup : DeliveryOptions.NotSet;
            var defaultDeliveryOption = _preferences.getDefaultDeliveryOption();
            var savedDeliveryOption = DeliveryOptions.GetDeliveryOptionFor(defaultDeliveryOption);
            if (!String.IsNullOrWhiteSpace(defaultDeliveryOption) && _deliveryOptionList.Contains(savedDeliveryOption))
            {
                _selectedDeliveryOption = savedDeliveryOption;
            }
        }

        public IEnumerable<DeliveryOptions> DeliveryOptionList
        {
            get { return _deliveryOptionList; }
        }

        public SubmissionResult SubmissionResult
        {
            get { return _submissionResult; }
        }

        public SubmissionMethod MethodOfSubmission
        {
            get { return _methodOfSubmission; }
        }

        public string SelectedDeliveryOption
        {
            get { return _selectedDeliveryOption.Name; }
            // The setter maps the name back through DeliveryOptions.GetDeliveryOptionFor, and the
            // getter returns the option's Name.
            set { _selectedDeliveryOption = DeliveryOptions.GetDeliveryOptionFor(value); }
        }

        public string ScanMap
        {
            get { return BasicInfoViewModel.ProfileVM.Pharmacy.scan_map; }
        }

        public string RxNumberList
        {
            // Joins the prescriptions' string forms with commas. Empty when the list is null.
            get { return Prescriptions == null ? String.Empty : string.Join(",", Prescriptions); }
        }

        public string RxButtonText
        {
            get
            {
                var rxnumbers = Prescriptions == null ? string.Empty : string.Join(",", Prescriptions);
                // Falls back to NONE_ADDED when the list is null, empty or joins to blank text.
                return string.IsNullOrWhiteSpace(rxnumbers) ? NONE_ADDED : rxnumbers;
            }
        }

        public List<Prescription> Prescriptions { get; set; }

        public void SetPharmacyWith(string locationId)
        {
            BasicInfoViewModel.SetPharmacyWithLocationId(locationId);
            // The scanning flag comes from a fresh repository lookup for the location. The
            // delivery list is rebuilt because the allowed options depend on the pharmacy.
            ScanningIsEnabled = _pharmacyRepository.GetPharmacyFor(locationId).enable_scanning;
            ResetDeliveryOptionsList();
            UpdateUI.RaiseIfNotNull();
        }

        public bool DoesNotHavePharmacy()
        {
            // A missing pharmacy is represented by the NotSetPharmacy placeholder rather than by
            // null.
            return BasicInfoViewModel.ProfileVM.Pharmacy == Pharmacy.NotSetPharmacy;
        }

        public void Reset()
        {
            BasicInfoViewModel.ResetBasicInfo();
            // The selection is cleared here, but the options list is rebuilt only if
            // InitializeLocation ends up setting a pharmacy.
            _selectedDeliveryOption = DeliveryOptions.NotSet;
            InitializeLocation();
            UpdateUI.RaiseIfNotNull();
        }

        public void RefillClicked()
        {
            // Checks run in a fixed order: prescriptions, then basic profile info, then delivery
            // option. The first failure shows a toast or the validator's field errors and stops.
            if (Prescriptions == null || !Prescriptions.Any())
            {
                RaiseToast("Please add prescriptions to refill", false);
                return;
            }

            var profileValidator = new ProfileValidator(ProfileViewModel.Pharmacy);
            // The first prescription's number is copied onto the profile before validation,
            // replacing any earlier rxNumber.
            ProfileViewModel.Profile.rxNumber = Prescriptions.First().rx_number;
            var validationResult = profileValidator.IsBasicInfoValid(ProfileViewModel.Profile, false);

            if (!validationResult.Result)
            {
                DisplayError.RaiseIfNotNull(profileValidator.ErrorMessages);
                return;
            }

            if (_selectedDeliveryOption.Equals(DeliveryOptions.NotSet))
            {
                RaiseToast("Please select a delivery option", false);
                return;
            }

            // Only raises the event. The request itself is sent by SubmitRefillRequest.
            PerformRefillSubmission.RaiseIfNotNull();
        }

        public void SubmitRefillRequest()
        {
            // Preset to a failed result, so an exception caught below leaves a failure for
            // RefillSuccess to read, not null or the previous result.
            _submissionResult = new ValidationResult(false, "submission failed").GetSubmissionResult();

            try
            {
                // The delivery choice is stored as the new default first, so it persists even if
                // the submission later fails.
                _preferences.setDefaultDeliveryOption(_selectedDeliveryOption.Name);

                var requestData = new RefillRequestData();

                // Local profile and refill records are kept only for a profile with a user name. A
                // submission without one skips them.
                if (!string.IsNullOrWhiteSpace(ProfileViewModel.Profile.userName))
                {
                    _profileRepository.SaveProfile(ProfileViewModel.Profile);
                    Prescriptions.ToList().ForEach(p => {
                        // Reuses the stored refill for this rx number and the saved profile, or
                        // creates one for the profile's id. Either way the submit date is stamped
                        // and the refill saved.
                        var refill = _refillRepository.GetRefillWith(p.rx_number, _profileRepository.GetProfileFor(ProfileViewModel.Profile.userName)) 
                            ?? new Refill { profile_id = ProfileViewModel.Profile.profileId, rx_number = p.rx_number };
                        refill.last_submit_date = DateTime.Now;
                        _logger.Error("Saving an Rx.");
                        _refillRepository.Save(refill);
                    });
                }

                requestData.Method = _methodOfSubmission;
                // The comment is sent only when the pharmacy allows comments.
                requestData.Comment = ProfileViewModel.Pharmacy.allows_comments ? Comment : string.Empty;
                requestData.Profile = ProfileViewModel.Profile;
                requestData.LocationId = ProfileViewModel.Pharmacy.location_id;
                requestData.Company = _companyRepository.Company;
                requestData.PickupTypeSelected = _selectedDeliveryOption.Name;
                // Each prescription is sent as a new object holding only its rx number and the
                // pharmacy's location id as store_no.
                requestData.Prescriptions = Prescriptions.Select(p =>
                {
                    return new Prescription { rx_number = p.rx_number, store_no = requestData.LocationId };
                }).ToList();

                // The communicator is chosen by the pharmacy's type, and its result replaces the
                // preset failure.
                _submissionResult = _webServiceConfiguration.GetCommunicatorFor(ProfileViewModel.Pharmacy.type).Service.ValidateAndSubmitRefillRequest(requestData);
            }
            catch (Exception exception)
            {
                // Every exception is logged and swallowed. Callers learn of it only through the
                // preset failed result.
                _logger.Error("ralsanex", "wuickrefillviewmodel=>sync error : {0} {1}", exception.Message, exception.StackTrace);
            }
        }

        public bool RefillSuccess
        {
            // Requires SubmitRefillRequest to have run, since before that _submissionResult is
            // null.
            get { return _submissionResult.AllSucceeded; }
        }

        public string GetRefillResultMessage()
        {
            // On any failure, shows the single result message returned by the service.
            return _submissionResult.AllSucceeded ? "Refill Submitted" : _submissionResult.SingleResultMessage;
        }

        public bool ScanningIsEnabled { get; private set; }

        public bool ManagePrescriptionsIsEnabled
        {
            get
            {
                // Compares display names rather than objects. Any pharmacy whose display_name
                // differs from the placeholder's enables prescription management.
                return ProfileViewModel.Pharmacy.display_name != Pharmacy.NotSetPharmacy.display_name;
            }
        }

        internal void RefreshPharmacyList()
        {
            _pharmacies = new List<Pharmacy>();
            // Pharmacies whose location_id starts with display_only are left out, and the
            // placeholder is then put at index 0.
            _pharmacies.AddRange(_pharmacyRepository.GetAllPharmacies().Where(x => !x.location_id.StartsWith("display_only")));
            _pharmacies.Insert(0, Pharmacy.NotSetPharmacy);

            UpdateUI.RaiseIfNotNull();
        }
    }
}
