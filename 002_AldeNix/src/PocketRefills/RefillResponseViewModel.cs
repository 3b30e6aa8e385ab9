/*
 * Takes a submission's per-prescription replies, keyed by status code, from the app config's
 * shared argument slot. It regroups them as Prescription rows under each code's readable text. An
 * argument that is missing or of another type gives an empty result. The queued startup action
 * empties the slot when it is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.DTOs;
using AldeNix.Core;

namespace AldeNix.PocketRefills
{
    /// <summary>
    /// The per-prescription replies of a refill submission, handed over in
    /// IAppConfig.ActivityArguments, grouped under the patient-readable text of each status code.
    /// </summary>
    public class RefillResponseViewModel : BaseViewModel
    {
        private readonly IAppConfig _appConfig;
        /// <summary>
        /// Protected so that a derived view model can hand back these replies still keyed by their
        /// raw codes.
        /// </summary>
        protected readonly Dictionary<string, List<PrescriptionResponseDTO>> _refillResults;

        public RefillResponseViewModel(IAppConfig appConfig)
        {
            _appConfig = appConfig;
            // The "as" cast yields null for any other type, so the code falls back to an empty
            // dictionary instead of failing.
            _refillResults = appConfig.ActivityArguments as Dictionary<string, List<PrescriptionResponseDTO>>
                ?? new Dictionary<string, List<PrescriptionResponseDTO>>();

            StartupActions = new Queue<Action>();
            // The results are held here now; the shared slot is emptied so they are not shown again.
            StartupActions.Enqueue(() => _appConfig.ActivityArguments = null);
        }

        public Queue<Action> StartupActions { get; private set; }

        public Dictionary<string, List<Prescription>> GetRefillResponseGroupByStatus()
        {
            var grouped = new Dictionary<string, List<Prescription>>();
            foreach (var entry in _refillResults)
            {
                // Different codes can map to the same text. When they do, their prescriptions
                // merge into one group: codes A and B that both read "Refilled" give a single
                // list.
                var status = GetStatusText(entry.Key);
                List<Prescription> prescriptions;
                if (!grouped.TryGetValue(status, out prescriptions))
                {
                    prescriptions = new List<Prescription>();
                    grouped.Add(status, prescriptions);
                }
                prescriptions.AddRange(entry.Value.Select(dto => ToPrescription(dto, status)));
            }
            return grouped;
        }

        private static string GetStatusText(string code)
        {
            string text;
            // The null check keeps a null code away from the lookup. An unknown code becomes its
            // own title, and a null code becomes an empty title.
            if (code != null && SubmissionResult.CodeList.TryGetValue(code, out text))
                return text;
            return code ?? string.Empty;
        }

        private static Prescription ToPrescription(PrescriptionResponseDTO dto, string status)
        {
            // When the reply's description is blank, the row shows the reply's message in its
            // place.
            return new Prescription
            {
                rx_number = dto.RxNo,
                name = string.IsNullOrWhiteSpace(dto.Desc) ? dto.Message : dto.Desc,
                status = status
            };
        }
    }
}
