using System.Collections.Generic;

namespace RalsaNexBusiness.Domain
{
    /// <summary>
    /// Orders prescriptions by status, so that each status forms one run of the list, then by rx number.
    /// </summary>
    public class PrescriptionStatusComparer : IComparer<Prescription>
    {
        public int Compare(Prescription x, Prescription y)
        {
            var byStatus = string.CompareOrdinal(x.status, y.status);
            return byStatus != 0 ? byStatus : string.CompareOrdinal(x.rx_number, y.rx_number);
        }
    }
}
