/*
 * Builds the refill list for a profile: prescriptions passed in from the bundle become checked new
 * rows, and the profile's stored refills become history rows, with each rx number kept in only one
 * of the two lists. Users add numbers, check or uncheck rows and remove them; removing history
 * rows also deletes them from the refill repository. RxNumberList gathers every checked row from
 * both lists as Prescription objects, and each change raises UpdateUI so the view redraws.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.Text;

using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;
using AldeNix.Core.Filters;
using AldeNix.Core.Bundlers;
using RalsaNexBusiness.Persistence;

namespace AldeNix.PocketRefills
{
	public class MultiRefillViewModel : BaseViewModel
	{
		readonly IAppConfig _appConfig;
		readonly ILogger _logger;
		ICompanyRepository _companyRepository;
		List<Prescription> prescriptions;
		Profile profile;
		ProfileRepository profileRepository;
		RefillRepository refillRepository;
		PharmacyRepository pharmacyRepo;

		public MultiRefillViewModel(IAppConfig appConfig,
		                            ILogger logger,
		                            INumbersOnly numbersOnlyFilter,
									ICharactersAndNumbersOnlyInputFilter charactersAndNumbersOnlyInputFilter,
									PrescriptionsBundler bundler,
		                            ICompanyRepository companyRepository,
		                            ProfileRepository profileRepository,
		                            RefillRepository refillRepository,
		                            PharmacyRepository pharmacyRepo)
		{
			_appConfig = appConfig;
			this.pharmacyRepo = pharmacyRepo;
			_logger = logger;
			_companyRepository = companyRepository;
			this.profileRepository = profileRepository;
			this.refillRepository = refillRepository;
			NewPrescriptionViewModels = new List<RefillViewModel>(); 
			PrescriptionHistoryViewModels = new List<RefillViewModel>(); 

			// Bundled prescriptions start checked, so they reach RxNumberList unless the user
			// unchecks them.
			prescriptions = bundler.UnBundle ();
			prescriptions.ForEach (x => {
				var refill = new RefillViewModel (new Refill (x));
				refill.IsChecked = true;
				NewPrescriptionViewModels.Add (refill);
			});
			// When rx numbers may hold letters, the characters-and-numbers filter is used and the
			// numeric input type is switched off; otherwise only digits pass.
			InputFilter = appConfig.AllowsCharactersInRxNumber ? (IInputFilter)charactersAndNumbersOnlyInputFilter : numbersOnlyFilter; 
			SetNumberInputType = !appConfig.AllowsCharactersInRxNumber;
		}

		public IInputFilter InputFilter { get; private set; }
		public bool SetNumberInputType { get; private set; }

		public event Action ShowNoRxNumberSelectedMessage;
		public event Action ShowNoRxNumberToAddMessage;
		public event Action ShowNoRxNumberPresentMessage;
		public event Action ShowRxNumberAlreadyPresentMessage;


		public List<RefillViewModel> NewPrescriptionViewModels { get; set;}
		public List<RefillViewModel> PrescriptionHistoryViewModels { get; set;}

		public List<Prescription> RxNumberList {
			get {
				// Each checked row becomes a Prescription holding only its rx number and the
				// refill's origin_store as store_no.
				return NewPrescriptionViewModels.Union(PrescriptionHistoryViewModels)
			                          .Where (w => w.IsChecked == true)
				                      .Select (x => new Prescription () {
					                       rx_number = x.Refill.rx_number,
					                       store_no = x.Refill.origin_store
					                       }).ToList ();
			}
		}
		Profile Profile
		{
			get {
				return profile;
			}
			set {
				profile = value;
				PrescriptionHistoryViewModels.Clear ();
				// History is loaded newest first by last_submit_date; setting a profile again
				// rebuilds it from scratch.
				var refills = refillRepository.GetRefillsFor (profile).OrderByDescending (x => x.last_submit_date).ToList ();
				refills.ForEach (r => {
					_logger.Error(string.Format("Loading Rx: {0} from history", r.rx_number));
					var refill = new RefillViewModel (r);
					refill.IsChecked = prescriptions.Any (x => x.rx_number.Equals (r.rx_number));
					PrescriptionHistoryViewModels.Add(refill);		// select if already selected in case of coming back from RxConfirmView
				    // A history row replaces any new row with the same rx number, so a bundled
				    // number that is already stored shows once, in history, still checked.
				    NewPrescriptionViewModels.RemoveAll(x => x.Refill.rx_number.Equals(r.rx_number));
				});
				UpdateUI.RaiseIfNotNull ();
			}
		}
				
		public void SetProfileWithId(int id){
			this.Profile = profileRepository.GetProfileFor (id);
		}

		public event Action UpdateUI;


		Pharmacy Pharmacy {
			get;
			set;
		}


		public int RxNumberMaxLength
		{ 
			get {
				return _appConfig.RX_NUMBER_MAX;
			}
		}

		public bool EnableScanning
		{
			get {
			    // Reads Pharmacy, so SetPharmacyLocationId must run first; scanning needs both the
			    // company feature and the pharmacy's own flag.
			    return _companyRepository.Company.feature_set.has_scan_and_fill && Pharmacy.enable_scanning;
			}
		}

		public void SetPharmacyLocationId(string locationId)
		{
			this.Pharmacy = pharmacyRepo.GetPharmacyFor (locationId);
		}

		public void SelectAll()
		{
			PrescriptionHistoryViewModels.Union (NewPrescriptionViewModels)
			                                                             .ToList ()
			                                                             .ForEach (x => {
				x.IsChecked = true;
			});
			UpdateUI.RaiseIfNotNull ();
		}

		public void UnSelectAll()
		{
			PrescriptionHistoryViewModels.Union (NewPrescriptionViewModels)
				.ToList ()
				.ForEach (x => {
					x.IsChecked = false;
				});
			UpdateUI.RaiseIfNotNull ();
		}

		public void SetUpForRemoval()
		{
			// Checks run in order: no rows at all, then no checked row; either case shows its
			// message and changes nothing.
			if (NewPrescriptionViewModels.Count == 0 && PrescriptionHistoryViewModels.Count ==0) {
				ShowNoRxNumberPresentMessage.RaiseIfNotNull ();
				return;
			}

			if (NewPrescriptionViewModels.Union (PrescriptionHistoryViewModels).All (t => !t.IsChecked)) {
				ShowNoRxNumberSelectedMessage.RaiseIfNotNull ();
				return;
			}

			NewPrescriptionViewModels.RemoveAll (r => r.IsChecked == true);
			// Checked history rows are deleted from the repository first, because the next line
			// removes them from the list used to find them; checked new rows were never stored and
			// are only dropped.
			PrescriptionHistoryViewModels.Where (w => w.IsChecked == true).ToList ().ForEach (r => refillRepository.Delete (r.Refill));
			PrescriptionHistoryViewModels.RemoveAll (r => r.IsChecked == true);
			UpdateUI.RaiseIfNotNull ();
		}

		public void AddRxNumber(string text)
		{
			// Blank or whitespace input is rejected; otherwise the text is compared after
			// trimming, so " 123 " matches 123.
			if (string.IsNullOrWhiteSpace(text)) {
				ShowNoRxNumberToAddMessage.RaiseIfNotNull ();
				return;
			}
			// A number already among new rows is refused, while one found in history is checked
			// again instead of being added twice.
			if (NewPrescriptionViewModels.Exists (r => r.Refill.rx_number.Equals (text.Trim ()))) {
				ShowRxNumberAlreadyPresentMessage.RaiseIfNotNull ();
				return;
			}
			if (PrescriptionHistoryViewModels.Exists (r => r.Refill.rx_number.Equals (text.Trim ()))) {
				PrescriptionHistoryViewModels.Where (vm => vm.Refill.rx_number.Equals (text.Trim ())).ToList ().ForEach (vm => vm.IsChecked = true);
			} else {
				// A hand-typed number becomes a new checked Refill carrying only the trimmed rx
				// number.
				var refill = new RefillViewModel (new Refill () { 
					rx_number = text.Trim ()
				});
				refill.IsChecked = true;
				NewPrescriptionViewModels.Add (refill);
			}
			UpdateUI.RaiseIfNotNull ();

		}


	}
}
