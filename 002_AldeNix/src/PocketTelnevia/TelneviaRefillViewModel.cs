/*
 * Builds a prescription refill request from four wizard step view models and sends it through a
 * web service chosen by the selected pharmacy's type. The constructor fills the demographics step
 * from the stored profile named in the bundled profile and seeds the prescriptions step with the
 * bundled prescriptions and that profile's refill history. It also links the delivery choice to
 * the payment step's delivery flag. On submission it first stamps the refill history of a stored
 * profile, then builds the request from the current state of the step models, taking the selected
 * location from the delivery step.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.PocketProfiles;

namespace AldeNix.PocketTelnevia
{
    public class TelneviaRefillViewModel : BaseViewModel
    {
        private readonly IAppConfig _appConfig;
        private readonly IPreferences _preferences;
        private readonly PharmacyRepository _pharmacyRepo;
        private readonly ICompanyRepository _companyRepo;
        private readonly ProfileRepository _profileRepo;
        private readonly RefillRepository _refillRepo;
        private readonly WebServiceConfiguration _webServiceConfiguration;

        public TelneviaRefillViewModel(TelneviaDemographicsViewModel demographicsViewModel,
            TelneviaPrescriptionsViewModel prescriptionsViewModel,
            TelneviaDeliveryViewModel deliveryViewModel,
            TelneviaPaymentViewModel paymentViewModel,
            IAppConfig appConfig,
            IPreferences preferences,
            ICompanyRepository companyRepository,
            PharmacyRepository pharmacyRepository,
            ProfileRepository profileRepository,
            WebServiceConfiguration webServiceConfiguration,
            PrescriptionsBundler prescriptionsBundler,
            ProfileBundler profileBundler,
            RefillRepository refillRepository,
            MethodBundler methodBundler)
        {
            _appConfig = appConfig;
            _preferences = preferences;
            _companyRepo = companyRepository;
            _pharmacyRepo = pharmacyRepository;
            _profileRepo = profileRepository;
            _refillRepo = refillRepository;
            _webServiceConfiguration = webServiceConfiguration;

            // Demographics must be set up first, because the prescriptions step reads its partial
            // profile to load the refill history.
            InitializeDemographicsViewModel(demographicsViewModel, profileBundler);
            InitializePrescriptionsViewModel(prescriptionsViewModel, profileBundler, prescriptionsBundler);
            // The handler attached here writes to PaymentViewModel, which is only set by the next
            // call, so the delivery event must not fire before construction ends.
            InitializeDeliveryViewModel(deliveryViewModel);
            InitializePaymentViewModel(paymentViewModel);

            SubmissionMethod = methodBundler.UnBundle();
        }

        public TelneviaDemographicsViewModel DemographicsViewModel { get; private set; }
        public TelneviaPrescriptionsViewModel PrescriptionsViewModel { get; private set; }
        public TelneviaDeliveryViewModel DeliveryViewModel { get; private set; }
        public TelneviaPaymentViewModel PaymentViewModel { get; private set; }

        public SubmissionMethod SubmissionMethod { get; set; }

        private string Comment
        {
            get { return PaymentViewModel.Comment; }
        }

        private Pharmacy SelectedLocation
        {
            get { return _pharmacyRepo.GetPharmacyFor(SelectedLocationId); }
        }

        private string SelectedLocationId
        {
            get { return DeliveryViewModel.SelectedLocationId; }
        }

        private string DeliveryMethodName
        {
            get
            {
                // Example: with Delivery selected and interoffice delivery turned on in the
                // config, the request names InterofficeDelivery; any other choice is sent under
                // its own name.
                if (DeliveryViewModel.SelectedDeliveryOptions == DeliveryOptions.Delivery &&
                    _appConfig.UsesTelneviaInterofficeDelivery)
                    return DeliveryOptions.InterofficeDelivery.Name;
                return DeliveryViewModel.SelectedDeliveryOptions.Name;
            }
        }

        private List<Prescription> Prescriptions
        {
            get
            {
                // Rebuilt on each access from SelectedPrescriptions, with every store number
                // replaced by the chosen location, so all prescriptions in the request carry that
                // one location.
                return PrescriptionsViewModel
                    .SelectedPrescriptions
                    .Select(p => new Prescription { rx_number = p.rx_number, store_no = SelectedLocationId })
                    .ToList();
            }
        }

        private Company Company
        {
            get { return _companyRepo.Company; }
        }

        private Profile Profile
        {
            get
            {
                // A fresh profile is built on each access, carrying the demographics, the stored
                // user name and id, and the chosen location.
                Profile profile = DemographicsViewModel.BuildPartialProfile();
                profile.location_id = SelectedLocationId;
                return profile;
            }
        }

        private void InitializeDemographicsViewModel(TelneviaDemographicsViewModel viewModel, ProfileBundler profileBundler)
        {
            DemographicsViewModel = viewModel;

            Profile profile
                = profileBundler.UnBundle();

            // A lookup happens only when the bundled profile has a user name; otherwise the
            // demographics step keeps its empty fields and id -1.
            if (!string.IsNullOrWhiteSpace(profile.userName))
            {
                Profile profileFromDb = _profileRepo.GetProfileFor(profile.userName);
                DemographicsViewModel.SetFromProfile(profileFromDb);
            }
        }

        private void InitializePrescriptionsViewModel(TelneviaPrescriptionsViewModel viewModel, ProfileBundler profileBundler, PrescriptionsBundler prescriptionsBundler)
        {
            PrescriptionsViewModel = viewModel;

            List<Prescription> passedPrescriptions = prescriptionsBundler.UnBundle();
            viewModel.AddNewPrescriptions(passedPrescriptions);

            // The stored profile's id, kept by the demographics view model; the bundled profile has only the user name.
            viewModel.AddProfile(DemographicsViewModel.BuildPartialProfile());
        }

        private void InitializeDeliveryViewModel(TelneviaDeliveryViewModel viewModel)
        {
            DeliveryViewModel = viewModel;
            DeliveryViewModel.OnDeliveryMethodChanged += () =>
            {
                PaymentViewModel.IsDeliverySelected =
                    DeliveryViewModel.SelectedDeliveryOptions == DeliveryOptions.Delivery;
            };
        }

        public void SetPharmacyByLocationId(string locationId)
        {
            PrescriptionsViewModel.Pharmacy = _pharmacyRepo.GetPharmacyFor(locationId);
        }

        public void SetPharmacyToPreferred()
        {
            // Looks up the pharmacy saved as preferred in the app preferences and hands it to the
            // prescriptions step.
            SetPharmacyByLocationId(_preferences.PreferredLocation);
        }

        public void InitializePaymentViewModel(TelneviaPaymentViewModel paymentViewModel)
        {
            PaymentViewModel = paymentViewModel;
            // Delivery counts as not selected until the delivery step reports a change.
            PaymentViewModel.IsDeliverySelected = false;
        }

        public SubmissionResult PerformSubmission()
        {
            // History is saved before the request is built and sent, so last submit dates change
            // whatever the submission returns.
            UpdatePrescriptionHistory();
            RefillRequestData requestData = ToRefillRequestData();
            return Submit(requestData);
        }

        private RefillRequestData ToRefillRequestData()
        {
            return new RefillRequestData
            {
                Method = SubmissionMethod,
                Profile = Profile,
                Comment = Comment,
                LocationId = SelectedLocationId,
                Company = Company,
                PickupTypeSelected = DeliveryMethodName,
                Prescriptions = Prescriptions,
                AdditionalQuestions = PaymentViewModel.Answers.Values.ToList()
            };
        }

        private void UpdatePrescriptionHistory()
        {
            // Only a stored profile keeps a history.
            if (Profile.profileId == -1)
                return;

            // For each selected rx number, the profile's existing refill is updated or a new one
            // is started, and its submit time is set to the local current time before saving.
            Prescriptions.ForEach(rx =>
            {
                var refill = _refillRepo.GetRefillWith(rx.rx_number, Profile) ?? new Refill
                {
                    profile_id = Profile.profileId,
                    rx_number = rx.rx_number,
                };

                refill.last_submit_date = System.DateTime.Now;
                _refillRepo.Save(refill);
            });
        }

        private SubmissionResult Submit(RefillRequestData requestData)
        {
            // The pharmacy is looked up again from the selected location id, and its type picks
            // the communicator whose service validates and submits the request.
            return _webServiceConfiguration.GetCommunicatorFor(SelectedLocation.type)
                .Service.ValidateAndSubmitRefillRequest(requestData);
        }
    }
}
