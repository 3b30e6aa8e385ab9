/*
 * One prescription's result in a refill response: its rx number, the status Code that
 * PerPrescriptionResponseHandler groups by, and two text fields.
 */
using System;

namespace RalsaNexBusiness.WebService.DTOs {
    [Serializable]
    public class PrescriptionResponseDTO
    {
        public PrescriptionResponseDTO()
        {
        }

        public string RxNo { get; set; }

        public string Code { get; set; }

        public string Desc { get; set; }

        public string Message { get; set; }
    }
}
