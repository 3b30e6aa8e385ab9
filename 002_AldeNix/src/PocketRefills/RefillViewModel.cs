using System;
using RalsaNexBusiness.Domain;
using AldeNix.Core.ViewModels;

namespace AldeNix.PocketRefills
{
    /// <summary>
    /// A checkable row of the Rx-number lists (new numbers and the profile's refill history): the
    /// Rx number on the first line, what is known of it on the second.
    /// </summary>
    public class RefillViewModel : TwoLineCheckedViewModel
    {
        public RefillViewModel(Refill refill)
        {
            Refill = refill;
        }

        public RefillViewModel(Prescription prescription)
            : this(new Refill(prescription) { description = prescription.name })
        {
        }

        public RefillViewModel(string rxNumber)
            : this(new Refill { rx_number = rxNumber == null ? null : rxNumber.Trim() })
        {
        }

        public Refill Refill { get; private set; }

        public bool IsChecked { get; set; }

        public string PrimaryText
        {
            get { return Refill.rx_number; }
        }

        public string SecondaryText
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Refill.description))
                    return Refill.description;
                if (Refill.last_submit_date.HasValue)
                    return string.Format("Last submitted: {0:MMM d, yyyy}", Refill.last_submit_date.Value);
                return "Not yet submitted";
            }
        }

        public bool IsForRxNumber(string rxNumber)
        {
            return rxNumber != null && Refill.rx_number != null
                && Refill.rx_number.Trim().Equals(rxNumber.Trim(), StringComparison.Ordinal);
        }
    }
}
