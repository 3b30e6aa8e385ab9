using System.Collections.Generic;
using RalsaNexBusiness;
using RalsaNexBusiness.WebService.DTOs;
using AldeNix.PocketRefills;

namespace AldeNix.PocketTelnevia
{
    /// <summary>
    /// The per-prescription replies of a multi-step refill, kept by their raw codes (TELNEVIA::...);
    /// the activity turns the keys into titles.
    /// </summary>
    public class TelneviaRefillResponseViewModel : RefillResponseViewModel
    {
        public TelneviaRefillResponseViewModel(IAppConfig appConfig) : base(appConfig)
        {
        }

        public new Dictionary<string, List<PrescriptionResponseDTO>> GetRefillResponseGroupByStatus()
        {
            return _refillResults;
        }
    }
}
