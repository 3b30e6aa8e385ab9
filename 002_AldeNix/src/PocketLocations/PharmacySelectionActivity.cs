/*
 * Shows the pharmacy list and either opens a pharmacy's details or, in chooser mode, hands the
 * picked location back to the caller. The page-view event tracked on create depends on the view
 * model's ReturnOnSelection flag. Navigation is driven by two view model events wired in OnCreate:
 * ShowPharmacyDetails starts PharmacyInfoActivity for a location id, and ReturnWithLocationId ends
 * this activity with that id as its result. Internal helpers let other code in the assembly
 * rebuild the list adapter from filter text, read the filter flag and forward item clicks by
 * position.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;
using AldeNix.PocketRefills;
using AldeNix.PocketSettings;
using RalsaNexBusiness;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using Logger = AldeNix.Core.Extensions.Logger;

namespace AldeNix.PocketLocations
{
    [Activity(Label = "RalsaNex - Select a Pharmacy", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class PharmacySelectionActivity : NavDrawerActivity<PharmacySelectionViewModel>
    {
        /// <summary>
        /// Bundled into the result intent next to the chosen location id.
        /// </summary>
        private bool refreshIsNeeded { get; set; }

        protected override int SelectedNavDrawerItem
        {
            get { return Resource.Id.pharmacy_select_menu_item; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Chooser mode and plain browsing are tracked as different page views so the two uses
            // can be told apart.
            if (_viewModel.ReturnOnSelection)
                MixpanelService.Track(new MixpanelPageViewEvent("Locations", "Location Chooser"), this);
            else
                MixpanelService.Track(new MixpanelPageViewEvent("Locations", "Listing"), this);

            SetContentView(new PharmacySelectionView(this, null));

            _viewModel.ShowPharmacyDetails += ShowPharmacyDetails;
            _viewModel.ReturnWithLocationId += ReturnWithLocationID;
        }

        protected override void OnResume()
        {
            base.OnResume();
                // Runs on every resume, including the one right after OnCreate, so the view is
                // rebuilt from the view model's current state each time the screen returns.
                SetContentView(new PharmacySelectionView(this, null));
        }

        internal bool NeedsFilter()
        {
            return this._viewModel.NeedFilter;
        }

        private void ReturnWithLocationID(string locationId)
        {
            //send back..close..dont care where coming from.
            Intent returnIntent = new Intent();
            
             // The id and the refresh flag go into an intent with no target, since it only carries
             // the result to whoever started this activity for a result.
             new PharmacyBundler(returnIntent).Bundle(locationId);
             new RefreshBundler(returnIntent).Bundle(refreshIsNeeded);
            
            SetResult(Result.Ok, returnIntent);
            this.Finish();
        }

        internal void FilterWithText(string filter, ListView list)
        {
            // Each filter change replaces the adapter with a new one over the view model's
            // filtered list instead of filtering the existing adapter.
            list.Adapter = new PharmacyListAdapter(this, this._viewModel.GetFilteredPharmacies(filter), this._viewModel);
        }

        internal void ListViewItemClicked(int position)
        {
            this._viewModel.PharmacyClicked(position);
        }

       

        private void ShowPharmacyDetails(string locationId)
        {
            // Started normally, not for a result, so this list stays on the back stack under the
            // details screen.
            Intent intent = new Intent(this, typeof(PharmacyInfoActivity));
            new PharmacyBundler(intent).Bundle(locationId);
            StartActivity(intent);
        }
    }
}
