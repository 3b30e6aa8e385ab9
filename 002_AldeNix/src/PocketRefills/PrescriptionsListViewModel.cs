/*
 * Shows the prescriptions for the profile named in a ProfileBundler and starts refills from them.
 * The constructor cannot raise events yet, so it queues exactly one startup action. That action
 * closes the screen when the bundle has no user name or no stored profile matches; otherwise it
 * asks for prescriptions to be pulled. PullPrescriptionsViaService fetches them from the
 * pharmacy's service, stores the newest rx number on the profile and sorts them.
 * GetPrescriptionsGroupByStatus then groups them by status, and PrescriptionSelected uses those
 * groups to map a row of a headered list back to a prescription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.WebService;
using AldeNix.Core;

namespace AldeNix.PocketRefills
{
    public class PrescriptionsListViewModel : BaseViewModel
    {
        private readonly WebServiceConfiguration _webServiceConfiguration;
        private readonly ILogger _logger;
        private RalsaNexBusiness.Domain.Profile _fullProfile;
        private RalsaNexBusiness.Repositories.ICompanyRepository _companyRepository;
        private List<Prescription> _prescriptions = new List<Prescription>();
        /// <summary>
        /// Status groups built by GetPrescriptionsGroupByStatus. GetAdjustedIndex reads this field,
        /// so that method must run before any selection.
        /// </summary>
        private Dictionary<string, List<Prescription>> _prescriptionVMs;
        public PrescriptionsListViewModel(WebServiceConfiguration webServiceConfiguration, RalsaNexBusiness.Repositories.ICompanyRepository companyRepository, RalsaNexBusiness.Repositories.ProfileRepository profileRepository, AldeNix.PocketProfiles.ProfileBundler bundler, RalsaNexBusiness.Repositories.PharmacyRepository pharmacyRepository, ILogger logger)
        {
            StartupActions = new Queue<Action>();
            _webServiceConfiguration = webServiceConfiguration;
            _logger = logger;
            _companyRepository = companyRepository;

            var profile = bundler.UnBundle();
            if (string.IsNullOrWhiteSpace(profile.userName))
            {
                //Placed into actions due to the fact that events are bound AFTER the ViewModel is initialized.  We need to wait until events are bound
                //in order to perform initial action
                StartupActions.Enqueue(() => NoProfileSoClose.RaiseIfNotNull());
                // Returning here leaves _fullProfile, pharmacy and _profileRepository unset, so
                // the pull and refill methods are only meaningful on the PullPrescriptions path.
                return;
            }

            _profileRepository = profileRepository;
            _fullProfile = _profileRepository.GetProfileFor(profile.userName);
            if (_fullProfile == null)
            {
                StartupActions.Enqueue(() => NoProfileSoClose.RaiseIfNotNull());
                return;
            }
            // The pharmacy's type selects the service communicator used when pulling.
            pharmacy = pharmacyRepository.GetPharmacyFor(_fullProfile.location_id);
            StartupActions.Enqueue(() => PullPrescriptions.RaiseIfNotNull());
        }

        public event Action NoProfileSoClose;
        public event Action PullPrescriptions;
        public event Action<string> CannotFillPrescription;
        public event Action<string> NothingToRefill;
        public event Action<string, List<Prescription>> FillPrescriptions;
        private const string NothingToRefillMessage = "No prescriptions can be refilled at this time";


        public List<Prescription> Prescriptions
        {
            get { return _prescriptions; }
        }

        public Queue<Action> StartupActions { get; private set; }

        private RalsaNexBusiness.Persistence.Pharmacy pharmacy;

        private RalsaNexBusiness.Repositories.ProfileRepository _profileRepository;

        public IBinaryResult PullPrescriptionsViaService()
        {
            var data = new RalsaNexBusiness.WebService.RefillRequestData
            {
                Profile = _fullProfile,
                LocationId = _fullProfile.location_id,
                Company = _companyRepository.Company,
                Method = SubmissionMethod.ViaProfile,
            };
            // On failure the service message is passed on and the previous list is kept.
            var result = _webServiceConfiguration.GetCommunicatorFor(pharmacy.type).Service.GetProfileWithPrescriptions(data);
            if (!result.Result)
            {
                return new ValidationResult(false, result.Message);
            }
            _prescriptions = result.RefillRequestData.Prescriptions.ToList();
            // The newest prescription, as chosen for this pharmacy type, supplies the rx number
            // saved on the profile before the list is sorted.
            _fullProfile.rxNumber = _webServiceConfiguration.GetNewestPrescription(_prescriptions, pharmacy.type).rx_number;
            _profileRepository.SaveRxNumberForProfile(_fullProfile);
            _prescriptions.Sort(new PrescriptionStatusComparer());
            return new ValidationResult(true, string.Empty);
        }

        public Dictionary<string, List<Prescription>> GetPrescriptionsGroupByStatus()
        {
            // Statuses come out in order of first appearance, and each group keeps the
            // prescriptions' order in _prescriptions.
            var distinctStatuses = _prescriptions.Select(p => p.status).Distinct();
            _prescriptionVMs = new Dictionary<string, List<Prescription>>(_prescriptions.Count);
            for (int i = 0; i < distinctStatuses.Count(); i++)
            {
                var status = distinctStatuses.ElementAt(i);
                var prescriptions = new List<Prescription>();
                for (int j = 0; j < _prescriptions.Count; j++)
                {
                    if (_prescriptions[j].status.Equals(status))
                    {
                        prescriptions.Add(_prescriptions[j]);
                    }
                }
                _prescriptionVMs.Add(status, prescriptions);
            }
            return _prescriptionVMs;
        }

        /// <summary>
        /// The index is a row in the grouped list, where each status group starts with a header
        /// row. A row that maps to nothing, such as the first header, reports that there is nothing
        /// to refill.
        /// </summary>
        public void PrescriptionSelected(int index)
        {
            var adjustedIndex = GetAdjustedIndex(index);
            if (adjustedIndex == -1)
            {
                NothingToRefill.RaiseIfNotNull(NothingToRefillMessage);
                return;
            }
            var selectedPrescription = _prescriptions[adjustedIndex];
            if (!selectedPrescription.IsFillable)
            {
                CannotFillPrescription.RaiseIfNotNull(string.Format("Prescription {0} cannot be refilled", selectedPrescription.rx_number));
                return;
            }
            FillPrescriptions.RaiseIfNotNull(_fullProfile.userName, new List<Prescription> { selectedPrescription });
        }

        /// <summary>
        /// Each group spans its count plus one header row. With groups of 2 and 3, the rows are 0
        /// header, 1-2 first group, 3 header, 4-6 second group. Row 5 passes the first limit of 3
        /// (leaving index 2 and i 2), then returns 2 + 1 = 3. The result indexes _prescriptions, so
        /// the groups must lie there contiguously and in key order; row 0 gives -1.
        /// </summary>
        private int GetAdjustedIndex(int index)
        {
            var i = 0;
            foreach (var key in _prescriptionVMs.Keys)
            {
                var limit = _prescriptionVMs[key].Count + 1; //accounting for the header
                if (index < limit)
                {
                    return i + (index - 1);
                }
                index -= limit;
                i += _prescriptionVMs[key].Count;
            }
            return -1;
        }

        /// <summary>
        /// Sends every fillable prescription at once, in list order, with the profile's user name.
        /// When none is fillable, the shared nothing-to-refill message is raised instead.
        /// </summary>
        public void RefillClicked()
        {
            if (!_prescriptions.Any(p => p.IsFillable))
            {
                NothingToRefill.RaiseIfNotNull(NothingToRefillMessage);
                return;
            }
            FillPrescriptions.RaiseIfNotNull(_fullProfile.userName, _prescriptions.FindAll(x => x.IsFillable));
        }
    }
}
