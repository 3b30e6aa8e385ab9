/*
 * Lets the user pick a preferred pharmacy location from a single-choice list backed by
 * SelectPreferredLocationViewModel. A row tap sends its position to the view model, which stores
 * the location and raises Close; the activity then finishes with Result.Ok. The refresh button
 * shows a progress bar and starts a company sync through SyncService. The adapter is rebuilt on
 * create, on resume and after each sync result, and each rebuild checks the row of the stored
 * preference again.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using AldeNix.Core;
using AldeNix.Mixpanel;
using AldeNix.PocketSync;

namespace AldeNix.PocketLocations
{
    [Activity(Label = "SelectPreferredLocationActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class SelectPreferredLocationActivity : BaseActivity<SelectPreferredLocationViewModel>
    {
        private ListView listView;
        private int versionUsed;
        public ProgressBar progress;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            MixpanelService.Track(new MixpanelPageViewEvent("Locations", "Set Preferred"), this);

            SetContentView(Resource.Layout.preferred_location_select);
            progress = FindViewById<ProgressBar>(Resource.Id.progress_refreshing);

            FindViewById(Resource.Id.change_location_refresh).Click += (s, e) => RefreshData();
            SetupListView();

            // Close is subscribed before the click handler, so the first OnLocationSelected can
            // already finish the activity.
            _viewModel.Close += new Action(Close);
            listView.ItemClick += (s, e) => _viewModel.OnLocationSelected(e.Position);
        }

        private void SetupListView()
        {
            listView = FindViewById<ListView>(Resource.Id.location_list);
            // Pharmacies builds a new list from the repository on each read, so a new adapter is
            // how synced data reaches the list.
            listView.Adapter = new LocationListItemAdapter(this, _viewModel.Pharmacies);
            listView.ChoiceMode = ChoiceMode.Single;
            InitializeSelection();
        }

        private void Close()
        {
            SetResult(Result.Ok);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetupListView();
        }

        private void InitializeSelection()
        {
            versionUsed = _viewModel.CurrentVersion;
            // Pairs each pharmacy with its index and takes the first whose location_id equals the
            // stored preference; null means no row matches, so nothing is checked.
            var index = _viewModel.Pharmacies.Select((v, i) => new { v, i }).Where(x => x.v.location_id == _viewModel.PreferredLocation).FirstOrDefault();
            if (index != null)
            {
                listView.SetItemChecked(index.i, true);
            }
        }

        public void RefreshData()
        {
            progress.Visibility = ViewStates.Visible;

            var syncIntent = new Intent(this, typeof(SyncService));
            // The HIDE_PROGRESS extra is placed on the request; OnSyncResult hides the bar only
            // when the returned intent carries it.
            syncIntent.PutExtra(SyncExtras.HIDE_PROGRESS, 0);
            syncIntent.SetAction(SyncAction.SYNC_COMPANY);
            this.StartService(syncIntent);
        }

        public override void OnSyncResult(Intent syncIntent)
        {
            base.OnSyncResult(syncIntent);
            if (syncIntent.HasExtra(SyncExtras.HIDE_PROGRESS))
            {
                progress.Visibility = ViewStates.Invisible;
            }
            // The list is rebuilt after every sync result, whether or not the progress extra was
            // present.
            SetupListView();
        }
    }
}
