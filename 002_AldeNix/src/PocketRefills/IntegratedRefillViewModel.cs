/*
 * Drives a refill screen. The constructor unbundles the profile and prescriptions, loads the full
 * profile and its pharmacy for a logged-in user, builds one selectable row view model per
 * prescription, and sets up delivery options from that pharmacy's flags. RefillClicked copies
 * selections from the prescriptions and validates them, then raises PerformRefillSubmission.
 * SubmitRefillRequest, called separately, builds RefillRequestData from the selected rows and
 * sends it through the communicator for the current pharmacy's type. GetRefillResultMessage then
 * reads the stored result. SetPharmacyWith changes the location and pharmacy used by later
 * submissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using Mixpanel.Android.Mpmetrics;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.PocketProfiles;

namespace AldeNix.PocketRefills
{
    public class IntegratedRefillViewModel : BaseViewModel
    {
        private readonly WebServiceConfiguration _webServiceConfiguration;
        private readonly ILogger _logger;
        private readonly ProfileRepository _profileRepository;
        private ICompanyRepository _companyRepository;
        private Profile _fullProfile;

        private List<DeliveryOptions> _deliveryOptionList;
        private DeliveryOptions _selectedDeliveryOption;

        private SubmissionResult _refillSubmissionResult;

        private readonly List<RxNumberViewModel> _rxNumberViewModels;
        private Pharmacy pharmacy;
        private PharmacyRepository pharmacyRepo;

        public IntegratedRefillViewModel(ProfileBundler profileBundler,
                                         PrescriptionsBundler prescriptionsBundler,
                                         ILogger logger,
                                         ICompanyRepository companyRepository,
                                         ProfileRepository profileRepository,
                                         PharmacyRepository pharmacyRepo,
                                         WebServiceConfiguration webServiceConfiguration)
        {
            _logger = logger;
            _profileRepository = profileRepository;
            _webServiceConfiguration = webServiceConfiguration;
            this.pharmacyRepo = pharmacyRepo;
            _companyRepository = companyRepository;

            var profile = profileBundler.UnBundle();
            // Only a non-blank userName loads the full profile and pharmacy; otherwise
            // _fullProfile and pharmacy stay null.
            if (!string.IsNullOrWhiteSpace(profile.userName)) //Is logged in
            {
                _fullProfile = _profileRepository.GetProfileFor(profile.userName);
                pharmacy = pharmacyRepo.GetPharmacyFor(_fullProfile.location_id);
            }

            PrescriptionList = prescriptionsBundler.UnBundle();

            int index = 0;
            // The captured counter increments once per element during ToList, so rows get indices
            // 0, 1, 2… in list order. These are the positions RxNumberWasSelected uses.
            _rxNumberViewModels = PrescriptionList.Select(r => new RxNumberViewModel(r.rx_number, index++, false, null, r.store_no)).ToList();
            // This must run after _fullProfile is loaded because it reads the profile's
            // location_id.
            SetupDeliveryOptionsList();
        }

        public Company Company
        {
            get { return _companyRepository.Company; }
        }

        public event System.Action PerformRefillSubmission;
        public event System.Action UpdateUI;
        public event System.Action ShowNoRxNumberSelectedMessage;
        public event System.Action<Pharmacy> PharmacySet; // tell UI to set pharmacy

        public SubmissionResult SubmissionResult
        {
            get { return _refillSubmissionResult; }
        }

        public string Comment { get; set; }

        public List<RxNumberViewModel> RxNumberViewModels
        {
            get { return _rxNumberViewModels; }
        }

        public List<Prescription> PrescriptionList { get; set; }

        public IEnumerable<DeliveryOptions> DeliveryOptionList
        {
            get { return _deliveryOptionList; }
        }

        private void SetupDeliveryOptionsList()
        {
            // The pharmacy is fetched again from the repository by location id instead of using
            // the pharmacy field.
            var p = pharmacyRepo.GetPharmacyFor(_fullProfile.location_id);

            if (_deliveryOptionList == null)
            {
                // A capacity of 4 covers the most entries possible: NotSet, Pickup, and optionally
                // Delivery and Mail.
                _deliveryOptionList = new List<DeliveryOptions>(4);

                _deliveryOptionList.Add(DeliveryOptions.NotSet);
                _deliveryOptionList.Add(DeliveryOptions.Pickup);

                if (p.allows_delivery_option) { _deliveryOptionList.Add(DeliveryOptions.Delivery); }
                if (p.allows_mail_option) { _deliveryOptionList.Add(DeliveryOptions.Mail); }
            }

            // If Only one Pickup option, set that as the default
            if (!p.allows_delivery_option && !p.allows_mail_option)
            {
                _selectedDeliveryOption = DeliveryOptions.Pickup;
            }
            else
            {
                // When alternatives exist, the user must choose one. NotSet is the value
                // RefillClicked rejects with a toast.
                _selectedDeliveryOption = DeliveryOptions.NotSet;
            }
        }

        public string SelectedDeliveryOption
        {
            get { return _selectedDeliveryOption.Name; }
            // The selection round-trips by name: the getter returns the option's Name, and the
            // setter maps a name back through GetDeliveryOptionFor.
            set { _selectedDeliveryOption = DeliveryOptions.GetDeliveryOptionFor(value); }
        }

        public void SelectAll()
        {
            _rxNumberViewModels.ForEach(r => r.Selected = true);
            UpdateUI.RaiseIfNotNull();
        }

        public void RxNumberWasSelected(Int32 index, bool selected)
        {
            // The index is a row position from the constructor; an out-of-range value throws
            // ArgumentOutOfRangeException. Unlike SelectAll, this raises no UpdateUI.
            _rxNumberViewModels[index].Selected = selected;
        }

        public void UnSelectAll()
        {
            _rxNumberViewModels.ForEach(r => r.Selected = false);
            UpdateUI.RaiseIfNotNull();
        }

        public void RefillClicked()
        {
            //Update view models from Prescriptions List
            foreach (var rxModel in RxNumberViewModels)
            {
                // Row selection is overwritten from each prescription's IsSelected flag, found by
                // rx_number. First throws if no prescription matches, and with duplicate numbers
                // the first match wins.
                Prescription rx = PrescriptionList.First(x => x.rx_number == rxModel.RxNumber);
                rxModel.Selected = rx.IsSelected;
            }
            //Validate
            if (RxNumberViewModels == null || RxNumberViewModels.Count() == 0)
            {
                RaiseToast("Please add prescriptions to refill", false);
            }
            else if (!RxNumberViewModels.Any(rx => rx.Selected)) // no rx was selected
            {
                ShowNoRxNumberSelectedMessage.RaiseIfNotNull();
            }
            else if (_selectedDeliveryOption.Equals(DeliveryOptions.NotSet))
            {
                RaiseToast("Please select a delivery option", false);
            }
            else
            {
                // This only signals the UI; the request is sent by SubmitRefillRequest.
                PerformRefillSubmission.RaiseIfNotNull();
            }
        }

        public void SubmitRefillRequest()
        {
            // A failed result is stored first, so an exception further down leaves "Submission
            // failed" for GetRefillResultMessage.
            _refillSubmissionResult = new ValidationResult(false, "Submission failed").GetSubmissionResult();
            try
            {
                var refillData = new RefillRequestData();
                refillData.Method = SubmissionMethod.ViaProfile;
                refillData.Comment = Comment;
                refillData.Profile = _fullProfile;
                refillData.LocationId = _fullProfile.location_id.Trim();
                refillData.Company = _companyRepository.Company;
                refillData.PickupTypeSelected = _selectedDeliveryOption.Name;

                var prescriptions = RxNumberViewModels
                    .Where(rx => rx.Selected)
                    .Select(rx => new Prescription
                    {
                        rx_number = rx.RxNumber.Split('-')[0].Trim(),
                        store_no = rx.OriginStore
                    }).ToList();

                refillData.Prescriptions = prescriptions;

                // The communicator is chosen by the pharmacy's type, taken from the pharmacy field
                // set in the constructor or by SetPharmacyWith.
                _refillSubmissionResult = _webServiceConfiguration.GetCommunicatorFor(pharmacy.type).Service.SubmitRefillRequest(refillData);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the preset failure result remains.
                _logger.Error("ralsanex", "SubmitRefillRequest error : {0} {1}", e.Message, e.StackTrace);
            }
        }

        public string GetRefillResultMessage()
        {
            // Reads the result stored by SubmitRefillRequest.
            return _refillSubmissionResult.AllSucceeded ? "Refill Submitted" : "Refill Failed. Sorry!";
        }

        public void SetPharmacyWith(string locationId)
        {
            // This changes the in-memory profile, so later submissions and allows_comments use the
            // new location. The delivery options list is not rebuilt.
            _fullProfile.location_id = locationId;
            Pharmacy pharm = pharmacyRepo.GetPharmacyFor(locationId);
            pharmacy = pharm;
            PharmacySet.RaiseIfNotNull(pharm);
        }

        public void InitPharmacySelector()
        {
            // Reports the profile's current pharmacy without changing any state, so the UI can
            // show its initial value.
            PharmacySet.RaiseIfNotNull(pharmacyRepo.GetPharmacyFor(_fullProfile.location_id));
        }

        public bool allows_comments
        {
            get
            {
                // The pharmacy is looked up on every read, so the value follows changes made by
                // SetPharmacyWith.
                return pharmacyRepo.GetPharmacyFor(_fullProfile.location_id).allows_comments;
            }
        }
    }
}
