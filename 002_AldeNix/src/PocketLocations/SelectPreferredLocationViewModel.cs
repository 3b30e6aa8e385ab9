/*
 * Supplies the location-selection screen with the pharmacy list, the repository's company version
 * and the stored preferred location, and records a new preference when a row is chosen. The list
 * is re-read from PharmacyRepository on each access. Locations whose id starts with "display_only"
 * are left out, so list positions count only selectable pharmacies.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;
using System.Linq;

namespace AldeNix.PocketLocations
{
    public class SelectPreferredLocationViewModel : BaseViewModel
    {
        private PharmacyRepository repo;
        private readonly IPreferences preferences;
        public event Action Close;

        public SelectPreferredLocationViewModel(PharmacyRepository pharmacyRepository, IPreferences preferences)
        {
            this.repo = pharmacyRepository;
            this.preferences = preferences;
        }

        public IList<Pharmacy> Pharmacies
        {
            get { return repo.GetAllPharmacies().Where(x => !x.location_id.StartsWith("display_only")).ToList(); }
        }

        public int CurrentVersion
        {
            get { return repo.CompanyVersion; }
        }

        public string PreferredLocation
        {
            get { return preferences.PreferredLocation; }
            private set { preferences.PreferredLocation = value; }
        }

        public void OnLocationSelected(int position)
        {
            // The position indexes a freshly built Pharmacies list, so it matches the tapped row
            // only while the repository contents match what the adapter was built from.
            PreferredLocation = Pharmacies[position].location_id;
            Close.RaiseIfNotNull();
        }
    }
}
