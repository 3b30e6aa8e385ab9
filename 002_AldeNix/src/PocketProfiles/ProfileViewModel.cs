/*
 * Pairs a profile with its pharmacy for selection lists and keeps Profile.location_id equal to the
 * pharmacy's location_id.
 */
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;
using AldeNix.Core.ViewModels;

namespace AldeNix.PocketProfiles
{
    public class ProfileViewModel : ISelectableViewModel
    {
        private Pharmacy _pharmacy;
        public ProfileViewModel(Profile profile, Pharmacy pharmacy)
        {
            Profile = profile;
            // The profile's own location_id is overwritten with the pharmacy's at construction.
            Profile.location_id = pharmacy.location_id;
            _pharmacy = pharmacy;
        }

        public Profile Profile { get; private set; }

        public string GetText()
        {
            return Profile.userName;
        }

        public int Index { get; set; }

        public bool Selected { get; set; }

        public Pharmacy Pharmacy
        {
            get
            {
                return _pharmacy;
            }
            set
            {
                // A null value is ignored, so the previous pharmacy and location_id stay in place.
                if (value != null)
                {
                    _pharmacy = value;
                    Profile.location_id = value.location_id;
                }
            }
        }
    }
}
