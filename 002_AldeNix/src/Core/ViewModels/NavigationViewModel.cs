/*
 * Answers the navigation screen's questions by combining the company's feature set, the preferred
 * pharmacy, the selected profile's pharmacy, app config and stored preferences. Each property
 * reads the repositories again when it is accessed, so results follow the current company and
 * preference data rather than a snapshot. On construction it queues a deferred step that raises
 * CheckCompanyVersion, and the view is expected to drain ActionsToRunOnLoad when it loads.
 */
using System;
using System.Collections.Generic;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core.Filters;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Core.ViewModels
{
    public class NavigationViewModel
    {
        readonly IAppConfig _appConfig;
        ICompanyRepository companyRepository;
        PharmacyRepository pharmacyRepo;
        ProfileRepository profileRepo;
		private IPreferences prefs;
        /// <summary>
        /// Set only through SelectedProfile, which stores the repository's copy rather than the
        /// instance passed in.
        /// </summary>
        Profile selectedProfile;

        public NavigationViewModel(IAppConfig appConfig, ICompanyRepository companyRepository, PharmacyRepository pharmacyRepo, 
			IPreferences prefs, INumbersOnly numbersOnlyFilter, ProfileRepository profileRepo)
        {
            _appConfig = appConfig;
            this.companyRepository = companyRepository;
            this.pharmacyRepo = pharmacyRepo;
            this.profileRepo = profileRepo;
			this.prefs = prefs;
            ActionsToRunOnLoad = new Queue<Action>();
            NumbersOnlyFilter = numbersOnlyFilter;
            // The lambda reads CheckCompanyVersion only when it runs, so handlers subscribed after
            // construction but before the queue is drained are still included.
            ActionsToRunOnLoad.Enqueue(() => CheckCompanyVersion.RaiseIfNotNull());
        }

        public INumbersOnly NumbersOnlyFilter { get; private set; }

        public event Action CheckCompanyVersion;

        /// <summary>
        /// Work deferred until the view loads; it starts with one entry, the company version check.
        /// </summary>
        public Queue<Action> ActionsToRunOnLoad { get; private set; }

        public bool EnableScanning
        {
            get
            {
                // Looks up the pharmacy for the preferred location on every read, and reads
                // enable_scanning from the result without a null check.
                return pharmacyRepo.GetPharmacyFor(prefs.PreferredLocation).enable_scanning;
            }
        }

        public bool HasSocialMedia
        {
			get { 
				Company company = companyRepository.Company;
				// True if any one of the blog, facebook or twitter entries is non-empty; false
				// only when all three are null or empty.
				return !company.social_media.blog.IsNullOrEmpty() ||
					!company.social_media.facebook.IsNullOrEmpty() || !company.social_media.twitter.IsNullOrEmpty();
			}
        }

        public bool DoesPharmacyProvideAProfile
        {
            get
            {
                // With no selected profile there is no pharmacy to check, so the answer is false.
                if (selectedProfile != null)
                {
                    Pharmacy profilePharmacy = pharmacyRepo.GetPharmacyFor(selectedProfile.location_id);

                    // All three conditions must hold: a pharmacy was found, it is not the
                    // NotSetPharmacy placeholder, and it is integrated.
                    return profilePharmacy != null && profilePharmacy != Pharmacy.NotSetPharmacy && profilePharmacy.is_integrated;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The company has the multi-step refill and the selected profile's pharmacy is of the multi-step type.
        /// </summary>
        public bool DoesProfileTakeTheMultiStepRefill
        {
            get
            {
                var profilePharmacy = selectedProfile == null ? null : pharmacyRepo.GetPharmacyFor(selectedProfile.location_id);
                // Requires both the company-wide workflow flag and a TELNEVIA pharmacy for the
                // profile; a null profile or a missing pharmacy gives false.
                return HasTelneviaRefillWorkflow && profilePharmacy != null && profilePharmacy.type == PharmacyType.TELNEVIA;
            }
        }

        public Profile SelectedProfile
        {
            get
            {
                return selectedProfile;
            }

            set
            {
                selectedProfile = value;
				// The value passed in is used only for its userName, so it must not be null; the
				// field then holds whatever the repository returns for that name.
				selectedProfile = profileRepo.GetProfileFor(selectedProfile.userName);
            }
        }

		#region Features
		private FeatureSet Features
		{
			// Read from the company on every access, so each feature flag below reflects the
			// repository's current company.
			get { return companyRepository.Company.feature_set; }
		}

		public bool IsScanAndFillEnabled 
		{
			get { return Features.has_scan_and_fill; }
		}

		public bool IsNewPatientRegistrationEnabled
		{
			get { return Features.has_new_patient_registration; }
		}

		public bool IsPrescriptionTransferEnabled
		{
			get { return Features.has_prescription_transfer; }
		}

		public bool IsMessagesEnabled
		{
			get { return Features.has_messages; }
		}

		public bool IsPharmacistQuestionsEnabled
		{
			get { return Features.has_pharmacist_questions; }
		}

		public bool IsMedicationInfoEnabled
		{
			get { return Features.has_medication_info; }
		}

		public bool IsFormsLinkEnabled
		{
			get { return Features.has_forms_link; }
		}

		public bool IsCycleTrackerEnabled
		{
			get { return Features.has_cycle_tracker; }
		}

		public bool HasTelneviaRefillWorkflow
		{
			get {
				return Features.has_telnevia_refill_workflow;
			}
		}

		public bool NeedsTerms
		{
			// True only when the config requires terms and the stored preferences show they have
			// not yet been accepted.
			get { return _appConfig.RequiresTerms && !prefs.TermsAccepted; }
		}

        public bool HasManualEntry
        {
            get
            {
                return Features.has_manual_entry;
            }
        }

		#endregion
    }
}
