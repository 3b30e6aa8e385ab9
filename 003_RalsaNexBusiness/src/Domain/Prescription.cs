/*
 * One prescription, as the profile service lists it (all strings) and as the app passes it between screens.
 * refills_rem and RefillsRemaining are the same value as text and as a number.
 */
namespace RalsaNexBusiness.Domain
{
    public class Prescription
    {
        public Prescription()
        {
        }

        public string rx_number { get; set; }

        public string store_no { get; set; }

        public string name { get; set; }

        public string status { get; set; }

        public string last_filled { get; set; }

        /// <summary>
        /// refills_rem as a number; text that is not a number gives 0. Declared before refills_rem, so that
        /// JSON, written in this order, reads back the text as it was (e.g. "nil").
        /// </summary>
        public int RefillsRemaining
        {
            get
            {
                int refills;
                int.TryParse(refills_rem, out refills);
                return refills;
            }
            set { refills_rem = value.ToString(); }
        }

        public string refills_rem { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// A prescription can be refilled while it has refills left.
        /// </summary>
        public bool IsFillable
        {
            get { return RefillsRemaining > 0; }
        }

        public override string ToString()
        {
            return rx_number;
        }
    }
}
