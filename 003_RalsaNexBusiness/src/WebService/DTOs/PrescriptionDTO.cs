/*
 * Turns a prescription reply, whose fields are all strings, into the domain Prescription. The date
 * is normalised and the refill count parsed, with fallbacks for bad input.
 */
using System;
using RalsaNexBusiness.Domain;

namespace RalsaNexBusiness.WebService.DTOs
{
    public class PrescriptionDTO
    {
        public PrescriptionDTO() {}

        public string rx_number { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public string last_filled { get; set; }
        public string refills_rem { get; set; }

        public Prescription GetPrescription()
        {
            DateTime lastFilled;
            // An empty, null or unparseable last_filled leaves result false, so the domain object
            // gets null. A parsed date is re-emitted in the sortable yyyy-MM-ddTHH:mm:ss form.
            bool result = DateTime.TryParse(last_filled, out lastFilled);

            int refillsRemaining = 0;
            // Input that is not a number falls back to 0, so '3' gives 3 and 'abc' gives 0.
            int.TryParse(refills_rem, out refillsRemaining);
            return new Prescription()
            {
                name = name,
                last_filled = (result ? lastFilled.ToString("s") : null),
                rx_number = rx_number,
                status = status,
                RefillsRemaining = refillsRemaining,
            };
        }
    }
}
