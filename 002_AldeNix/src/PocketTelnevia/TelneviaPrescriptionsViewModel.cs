/*
 * Keeps the prescriptions a refill request may include, split into newly entered ones and ones
 * from a profile's refill history, each wrapped in a view model with a checked flag. An entered
 * number that passes the checks either checks a matching history entry or becomes a new checked
 * entry. Loading a profile moves any new entry whose number is in the history over to the history
 * list. UpdateUi is raised after each change and message events after rejected input, and
 * StoreSelectedPrescriptions turns the checked entries into SelectedPrescriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Text;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;
using AldeNix.Core.Filters;
using AldeNix.Core.Wizard;
using AldeNix.PocketRefills;

namespace AldeNix.PocketTelnevia
{
    public class TelneviaPrescriptionsViewModel : IWizardViewModel
    {
        public event Action ShowNoRxNumberToAddMessage;
        public event Action ShowRxNumberAlreadyPresentMessage;
        public event Action UpdateUi;

        private readonly IAppConfig _appConfig;
        private readonly RefillRepository _refillRepository;

        public TelneviaPrescriptionsViewModel(IAppConfig appConfig,
            INumbersOnly numbersOnlyFilter,
            ICharactersAndNumbersOnlyInputFilter charactersAndNumbersOnlyInputFilter,
            RefillRepository refillRepository)
        {
            _appConfig = appConfig;
            _refillRepository = refillRepository;

            SetupPrescriptionLists();
            // The configuration decides whether rx numbers may contain letters, and the matching
            // input filter is chosen once at construction.
            InputFilter = _appConfig.AllowsCharactersInRxNumber
                ? (IInputFilter)charactersAndNumbersOnlyInputFilter
                : numbersOnlyFilter;
        }

        public List<RefillViewModel> NewPrescriptionViewModels { get; set; }
        public List<RefillViewModel> PrescriptionHistoryViewModels { get; set; }
        public IInputFilter InputFilter { get; private set; }

        public bool HasSelectedPrescription
        {
            get
            {
                return NewPrescriptionViewModels
                    .Union(PrescriptionHistoryViewModels)
                    .Any(t => t.IsChecked);
            }
        }

        public bool OnlyAllowsNumbers
        {
            get { return !_appConfig.AllowsCharactersInRxNumber; }
        }

        public int RxNumberMaxLength
        {
            get { return _appConfig.RX_NUMBER_MAX; }
        }

        public Pharmacy Pharmacy { get; set; }

        public ScanMap ScanMap
        {
            get { return ScanMap.FromPharmacy(Pharmacy); }
        }

        public bool HasProfile { get; private set; }

        /// <summary>
        /// Stays null until StoreSelectedPrescriptions runs, so that call must come before anything
        /// reads this list.
        /// </summary>
        public List<Prescription> SelectedPrescriptions { get; private set; }

        private void SetupPrescriptionLists()
        {
            NewPrescriptionViewModels = new List<RefillViewModel>();
            PrescriptionHistoryViewModels = new List<RefillViewModel>();
        }

        public void AddNewPrescriptions(List<Prescription> prescriptions)
        {
            // Prescriptions handed into the wizard start out selected.
            NewPrescriptionViewModels
                .AddRange(prescriptions.Select(x => new RefillViewModel(x) { IsChecked = true }));

            UpdateUi.RaiseIfNotNull();
        }

        public void AddProfile(Profile profile)
        {
            HasProfile = !profile.userName.IsNullOrEmpty();

            PrescriptionHistoryViewModels.Clear();
            var prescriptions = _refillRepository
                .GetRefillsFor(profile)
                .OrderByDescending(r => r.last_submit_date)
                .ToList();

            // Example: with new entries A and B and history refills B and C, the history ends as B
            // checked and C unchecked, and only A stays in the new list; history entries are
            // ordered newest first by last submit date.
            prescriptions.ForEach(r =>
            {
                var vm = new RefillViewModel(r)
                {
                    IsChecked = NewPrescriptionViewModels
                        .Any(pres => pres.IsForRxNumber(r.rx_number))
                };
                PrescriptionHistoryViewModels.Add(vm);

                NewPrescriptionViewModels.RemoveAll(rvm => rvm.Refill.rx_number.Equals(r.rx_number));
            });

            UpdateUi.RaiseIfNotNull();
        }

        public void AddRxNumber(string rxNumber)
        {
            if (string.IsNullOrWhiteSpace(rxNumber))
            {
                ShowNoRxNumberToAddMessage.RaiseIfNotNull();
                return;
            }

            // A number already in the new list is rejected with a message; a number in the history
            // is not rejected and is only checked, even if it already was.
            if (NewPrescriptionViewModels.Exists(vm => vm.IsForRxNumber(rxNumber)))
            {
                ShowRxNumberAlreadyPresentMessage.RaiseIfNotNull();
                return;
            }

            var existInHistory = PrescriptionHistoryViewModels.Exists(vm => vm.IsForRxNumber(rxNumber));
            if (existInHistory)
            {
                SelectHistoricPrescription(rxNumber);
            }
            else
            {
                AddNewPrescription(rxNumber);
            }

            // Only reached when a number was accepted, so rejected input raises its message but
            // not UpdateUi.
            UpdateUi.RaiseIfNotNull();
        }

        private void AddNewPrescription(string rxNumber)
        {
            var refillViewModel = new RefillViewModel(rxNumber)
            {
                IsChecked = true
            };
            NewPrescriptionViewModels.Add(refillViewModel);
        }

        private void SelectHistoricPrescription(string rxNumber)
        {
            var prescriptionViewModel =
                PrescriptionHistoryViewModels.FirstOrDefault(vm => vm.IsForRxNumber(rxNumber));

            if (prescriptionViewModel != null)
                prescriptionViewModel.IsChecked = true;
        }

        public void StoreSelectedPrescriptions()
        {
            // Each checked entry, new or from history, becomes a Prescription with its rx number
            // and with its origin store as the store number; the list is a snapshot, so later
            // changes to the checks need another call.
            SelectedPrescriptions = NewPrescriptionViewModels
                .Union(PrescriptionHistoryViewModels)
                .Where(vm => vm.IsChecked)
                .Select(vm => new Prescription
                {
                    rx_number = vm.Refill.rx_number,
                    store_no = vm.Refill.origin_store
                })
                .ToList();
        }
    }
}
