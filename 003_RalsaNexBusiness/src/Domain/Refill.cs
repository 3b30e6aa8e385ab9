/*
 * Holds one refill row. The Prescription constructor copies only the Rx number and store and
 * leaves refill_id at zero, while the parameterless constructor sets refill_id to -1.
 */
using RalsaNexBusiness.Database;

namespace RalsaNexBusiness.Domain
{
    public class Refill
    {
        public Refill(Prescription prescription)
        {
            rx_number = prescription.rx_number;
            origin_store = prescription.store_no;
        }

        public Refill()
        {
            refill_id = -1;
        }

        [AutoIncrement, PrimaryKey]
        public int    refill_id { get; set; }
        public int    profile_id { get; set; }
        public string rx_number { get; set; }
        public string description { get; set; }
        public System.DateTime? last_submit_date { get; set; }
    	public string origin_store { get; set; }
    }
}
