/*
 * Shows the home screen inside the nav-drawer activity. On creation it records a "Home" page view
 * with Mixpanel, builds a HomeScreenView and sets it as the content. Button colours come from the
 * view model's CustomColors. They are applied when the view is built, again on each resume and
 * again after each sync result, so colour changes made while the screen was away show up.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AldeNix.Core;
using AldeNix.Mixpanel;

namespace AldeNix.PocketHome
{
    [Activity(Label = "RalsaNex", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop,
         ConfigurationChanges = (Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation))]
	public class HomeScreenActivity : NavDrawerActivity<HomeScreenActivityViewModel>
    {
        public HomeScreenView HomeScreenView { get; private set; }

        /// <summary>
        /// Tells the nav drawer to mark the home entry as selected.
        /// </summary>
        protected override int SelectedNavDrawerItem { get { return Resource.Id.nav_home; } }

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            MixpanelService.Track(new MixpanelPageViewEvent("Home", string.Empty),this);
            SetupView ();
        }

        void SetupView()
        {
            // Created here in OnCreate, which runs before OnResume, so the later colour updates
            // always find this view set.
            HomeScreenView = new HomeScreenView (this, null);
            HomeScreenView.UpdateButtonColors (_viewModel.CustomColors);
            SetContentView (HomeScreenView);
        }

		protected override void OnResume ()
		{
			base.OnResume ();
			HomeScreenView.UpdateButtonColors (_viewModel.CustomColors);
		}

        public override void OnSyncResult (Android.Content.Intent syncIntent)
		{
			base.OnSyncResult (syncIntent);
			HomeScreenView.UpdateButtonColors (_viewModel.CustomColors);
		}
    }
}
