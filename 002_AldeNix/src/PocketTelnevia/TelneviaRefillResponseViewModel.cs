using System;
using System.Collections.Generic;
using RalsaNexBusiness;
using RalsaNexBusiness.WebService.DTOs;
using AldeNix.Core;

namespace AldeNix.PocketTelnevia
{
    /// <summary>
    /// The per-prescription replies of a multi-step refill, handed over in
    /// IAppConfig.ActivityArguments and keyed by their raw codes (TELNEVIA::...); the activity turns
    /// the keys into titles.
    /// </summary>
    public class TelneviaRefillResponseViewModel : BaseViewModel
    {
        private readonly IAppConfig _appConfig;
        private readonly Dictionary<string, List<PrescriptionResponseDTO>> _refillResults;

        public TelneviaRefillResponseViewModel(IAppConfig appConfig)
        {
            _appConfig = appConfig;
            _refillResults = appConfig.ActivityArguments as Dictionary<string, List<PrescriptionResponseDTO>>
                ?? new Dictionary<string, List<PrescriptionResponseDTO>>();

            StartupActions = new Queue<Action>();
            // The results are held here now; the shared slot is emptied so they are not shown again.
            StartupActions.Enqueue(() => _appConfig.ActivityArguments = null);
        }

        public Queue<Action> StartupActions { get; private set; }

        public Dictionary<string, List<PrescriptionResponseDTO>> GetRefillResponseGroupByStatus()
        {
            return _refillResults;
        }
    }
}
