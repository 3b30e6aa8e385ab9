/*
 * Outer shape of a per-prescription refill response: one result per prescription under RXRefill.
 */
using System;

namespace RalsaNexBusiness.WebService.DTOs {
    [Serializable]
    public class PerPrescriptionResponseDTO
    {
        public PerPrescriptionResponseDTO()
        {
        }

        public PrescriptionResponseDTO[] RXRefill { get; set; }
    }
}
