/*
 * The company's on/off switches, one bool per optional app feature, with names matching the
 * feature_set keys in company.json. Every switch starts false, so a key left out of the JSON
 * leaves that feature off.
 */
namespace RalsaNexBusiness.Persistence
{
    /// <summary>
    /// The company's feature switches (company.json feature_set).
    /// </summary>
    public class FeatureSet
    {
        public FeatureSet()
        {
        }

        public bool has_scan_and_fill { get; set; }

        public bool has_new_patient_registration { get; set; }

        public bool has_prescription_transfer { get; set; }

        public bool has_messages { get; set; }

        public bool has_pharmacist_questions { get; set; }

        public bool has_medication_info { get; set; }

        public bool has_forms_link { get; set; }

        public bool has_cycle_tracker { get; set; }

        public bool has_telnevia_refill_workflow { get; set; }

        public bool has_manual_entry { get; set; }
    }
}
