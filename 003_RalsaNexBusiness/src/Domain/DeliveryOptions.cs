/*
 * A closed set of delivery choices. The private constructor means the five static instances are
 * the only values, and with no Equals override they compare by reference. GetDeliveryOptionFor
 * turns a stored or posted name back into one of them.
 */
using System.Collections.Generic;

namespace RalsaNexBusiness.Domain
{
    /// <summary>
    /// How a refill reaches the patient. Name is what is shown and posted as pickup_type.
    /// </summary>
    public class DeliveryOptions
    {
        private DeliveryOptions(string name)
        {
            Name = name;
        }

        public static readonly DeliveryOptions NotSet = new DeliveryOptions("Select Delivery Option");
        public static readonly DeliveryOptions Pickup = new DeliveryOptions("Pickup");
        public static readonly DeliveryOptions Delivery = new DeliveryOptions("Delivery");
        public static readonly DeliveryOptions Mail = new DeliveryOptions("Mail");
        public static readonly DeliveryOptions InterofficeDelivery = new DeliveryOptions("InterofficeDelivery");

        public string Name { get; private set; }

        /// <summary>
        /// The options a pharmacy can offer (Pharmacy.HasDeliveryMethod).
        /// </summary>
        public static IEnumerable<DeliveryOptions> OptionList
        {
            // NotSet and InterofficeDelivery are left out, so a picker built from this list never
            // offers them. Each read returns a new array.
            get { return new[] { Pickup, Delivery, Mail }; }
        }

        public override string ToString()
        {
            return Name;
        }

        public static DeliveryOptions GetDeliveryOptionFor(string name)
        {
            // Matching is exact and case-sensitive, so a null, unknown or differently cased name
            // falls through to NotSet; for example, "pickup" gives NotSet.
            foreach (var option in new[] { Pickup, Delivery, Mail, InterofficeDelivery })
            {
                if (option.Name.Equals(name))
                {
                    return option;
                }
            }
            return NotSet;
        }
    }
}
