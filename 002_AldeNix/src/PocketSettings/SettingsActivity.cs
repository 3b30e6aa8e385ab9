/*
 * Hosts the settings screen and the About, Pharmacy Info, Privacy and Terms screens it leads to,
 * each a NavDrawerActivity over its own view model. Each records a Mixpanel page view when
 * created, except Pharmacy Info, which records one only when a call is placed. SettingsActivity
 * lets its view model drive navigation by subscribing to its Show events and ToggleNotifications.
 * It also offers direct helpers for a feedback email, the preferred location screen and a company
 * data sync. The push subscriber is resolved from TinyIoC and subscribes or unsubscribes under the
 * company name.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Telephony;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AldeNix.Core;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;
using AldeNix.PocketLocations;
using AldeNix.PocketMessaging;
using AldeNix.PocketSync;
using Uri = Android.Net.Uri;
using Log = Android.Util.Log;

namespace AldeNix.PocketSettings
{
    [Activity(Label = "RalsaNex - Settings", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden))]
	public class SettingsActivity : NavDrawerActivity<SettingsViewModel>
	{
		private const string TAG = "SettingsActivity";
        private IPushSubscriber pushSubscriber;
        
        /// <summary>
        /// Marks the settings entry as selected in the navigation drawer.
        /// </summary>
        protected override int SelectedNavDrawerItem { get { return Resource.Id.navBarSettings; } }
        
        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            MixpanelService.Track(new MixpanelPageViewEvent("Settings", "Landing"), this);

			SetContentView(new SettingsView(this,null));
			
            // The view model raises these events when an option is chosen, and each handler opens
            // the matching screen or action.
            _viewModel.ToggleNotifications += ToggleNotifications;
            _viewModel.ShowAboutScreen += ShowAboutScreen;
            _viewModel.ShowTermsScreen += ShowTermsScreen;
			_viewModel.ShowPrivacyScreen += ShowPrivacyScreen;
			_viewModel.ShowPharmacyInfoScreen += ShowPharmacyInfoScreen;
            _viewModel.ShowFeedbackScreen += ShowFeedbackScreen;

            // Resolved from the container each time the screen is created or resumed.
            pushSubscriber = TinyIoCContainer.Current.Resolve<IPushSubscriber>();



            SetNotificationButtonState();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The view is rebuilt on every resume, so returning to settings shows freshly built
            // content.
            SetContentView(new SettingsView(this,null));

            // Removing each handler before adding it again keeps exactly one subscription per
            // handler, even though OnCreate has already added them and OnResume runs after it.
            _viewModel.ToggleNotifications -= ToggleNotifications;
            _viewModel.ShowAboutScreen -= ShowAboutScreen;
            _viewModel.ShowTermsScreen -= ShowTermsScreen;
            _viewModel.ShowPrivacyScreen -= ShowPrivacyScreen;
            _viewModel.ShowPharmacyInfoScreen -= ShowPharmacyInfoScreen;
            _viewModel.ShowFeedbackScreen -= ShowFeedbackScreen;
            _viewModel.ToggleNotifications += ToggleNotifications;
            _viewModel.ShowAboutScreen += ShowAboutScreen;
            _viewModel.ShowTermsScreen += ShowTermsScreen;
            _viewModel.ShowPrivacyScreen += ShowPrivacyScreen;
            _viewModel.ShowPharmacyInfoScreen += ShowPharmacyInfoScreen;
            _viewModel.ShowFeedbackScreen += ShowFeedbackScreen;

            pushSubscriber = TinyIoCContainer.Current.Resolve<IPushSubscriber>();

            SetNotificationButtonState();
        }

        void SetNotificationButtonState()
        {
        }

        public SettingsViewModel ViewModel { get { return _viewModel; } }

        /// <summary>
        /// Passes the tapped row index to the view model, which decides which event to raise.
        /// </summary>
        public void OptionSelected(int position)
        {
            _viewModel.OptionClicked(position);
        }

        internal void ShowFeedbackScreen()
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("plain/text");
            // The recipient and subject come from the view model, and the body lists OS version,
            // API level, device and model so feedback arrives with device details.
            intent.PutExtra(Intent.ExtraEmail, _viewModel.FeedbackEmailTo);
            intent.PutExtra(Intent.ExtraSubject, _viewModel.FeedbackEmailSubject);
            var bodyText = new System.Text.StringBuilder();
            bodyText.Append("Information to help troubleshoot issues:");
            bodyText.Append("\n OS Version: " + Android.OS.Build.VERSION.Release + "(" + Android.OS.Build.VERSION.Incremental + ")");
            bodyText.Append("\n OS API Level: " + Android.OS.Build.VERSION.SdkInt);
            bodyText.Append("\n Device: " + Android.OS.Build.Device);
            bodyText.Append("\n Model (and Product): " + Android.OS.Build.Model + " (" + Android.OS.Build.Product + ")");
            intent.PutExtra(Intent.ExtraText, bodyText.ToString());
            
            // A chooser lets the user pick which app sends the message.
            StartActivity(Intent.CreateChooser(intent, "Send feedback"));
        }

        internal void ShowPharmacyInfoScreen()
        {
            this.StartActivity(typeof(PharmacySelectionActivity));
        }

        internal void ShowPrivacyScreen()
        {
            WebViewActivity.Start(this, "http://www.vendor-site.example/patient-privacy-policy/");
        }

        internal void ShowTermsScreen()
        {
            WebViewActivity.Start(this, _viewModel.TermsUrl);
        }

        internal void ShowAboutScreen()
        {
            this.StartActivity(typeof(AboutActivity));
        }

        public void ShowPreferredLocationScreen()
        {
            this.StartActivity(typeof (SelectPreferredLocationActivity));
        }

        /// <summary>
        /// Starts SyncService with the company sync action; the toast length goes in as an int
        /// extra, here Short.
        /// </summary>
        public void RefreshData()
        {
            var intent = new Intent(this, typeof(SyncService));
            intent.PutExtra(SyncExtras.SHOW_TOAST, (int)ToastLength.Short);
            intent.SetAction(SyncAction.SYNC_COMPANY);
        	StartService(intent);
        }

        internal void ToggleNotifications()
        {
        }

        private void notificationsOn()
        {
            Log.Debug(TAG, "Notifications ON");

            // The company name is the subscription key, so unsubscribing must pass the same name.
            pushSubscriber.Subscribe(_viewModel.CompanyName);
        }

        private void notificationsOff()
        {
            Log.Debug(TAG, "User wishes to turn Notifications OFF");

            pushSubscriber.Unsubscribe(_viewModel.CompanyName);
        }

	    
	}

    /// <summary>
    /// Shows the client name and the app's version name.
    /// </summary>
    [Activity(Label = "RalsaNex - About", Theme = "@style/CompatTheme", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden))]
    public class AboutActivity : NavDrawerActivity<AboutActivityViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            MixpanelService.Track(new MixpanelPageViewEvent("Settings", "About"), this);

            var view = new AboutView(this, null);
            SetContentView(view);
            
            view.PharmacyText = _viewModel.ClientName;
            view.VersionText = this.GetVersionName();
        }
    }

    [Activity(Label = "RalsaNex - Pharmacy Info", Theme = "@style/CompatTheme", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden))]
    public class PharmacyInfoActivity : NavDrawerActivity<PharmacyInfoActivityViewModel>
    {
        /// <summary>
        /// Created together with the telephony manager; CallThePharmacy registers it for call state
        /// changes before dialing.
        /// </summary>
        PhoneStateListener _listener;
        TelephonyManager _telMgr;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.pharmacy_info);

            var callStoreButton = FindViewById(Resource.Id.callButton);
            callStoreButton.Click += (s, e) => CallThePharmacy();

            var siteButton = FindViewById(Resource.Id.websiteButton);
            // The website button is set to Gone, taking no space, when the view model says there
            // is no site to show.
            siteButton.Visibility = _viewModel.ShowWebSite ? ViewStates.Visible : ViewStates.Gone;
            siteButton.Click += (s, e) => ShowWebsite();
            
            SetupControls();

            // track the current phone state
            try
            {
                // Telephony setup failures are logged rather than thrown, so the screen still
                // opens.
                _telMgr = (TelephonyManager) GetSystemService(TelephonyService);
                _listener = new CustomPhoneStateListener(this, _telMgr);
            }
            catch (Exception ex)
            {
                Core.Extensions.Logger.i.Error(string.Format("error initializing telephony : {0}, {1}", ex.Message, ex.StackTrace));
            }
        }

        private void ShowWebsite()
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(Uri.Parse(_viewModel.WebsiteUrl));
            StartActivity(intent);
        }    			

        private void SetupControls()
        {
            var addressText = FindViewById<TextView>(Resource.Id.Address);
            addressText.Text = _viewModel.PharmacyAddress;

            var nameText = FindViewById<TextView>(Resource.Id.Name);
            nameText.Text = _viewModel.PharmacyName;
            
            var phoneText = FindViewById<TextView>(Resource.Id.PhoneNumber);
			// The stored number must be all digits, since long.Parse throws otherwise; more than
			// seven digits gets the area code format, so 5551234567 becomes (555) 123-4567, while
			// 5551234 becomes 555-1234.
			var phonenum = long.Parse(_viewModel.PharmacyPhoneNumber);
			var text = string.Empty;
            if (phonenum > 9999999L)
                text = string.Format("{0:(###) ###-####}", phonenum);
            else
                text = string.Format("{0:###-####}", phonenum);
            phoneText.Text = text;

            var storeHoursList = FindViewById<ListView>(Resource.Id.StoreHoursList);
            // Store hours come from the view model and are listed through StoreHoursAdapter.
            storeHoursList.Adapter = new StoreHoursAdapter(this,_viewModel.StoreHours);
        }

        void CallThePharmacy()
        {
            MixpanelService.Track(new MixpanelPageViewEvent("Locations", "Call"), this);
            // Listening starts before the call intent is sent, so the listener sees the call
            // begin.
            _telMgr.Listen(_listener, PhoneStateListenerFlags.CallState);
 
            var intent = new Intent(Intent.ActionCall);
            // ACTION_CALL dials the number directly instead of opening the dialer.
            intent.SetData(Uri.Parse(string.Format("tel:{0}", _viewModel.PharmacyPhoneNumber)));
            StartActivity(intent);
        }
    }

    [Activity(Label = "RalsaNex - Privacy", Theme = "@style/CompatTheme", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden))]
    public class PrivacyActivity : NavDrawerActivity<PrivacyActivityViewModel>
    {
        private WebView webView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MixpanelService.Track(new MixpanelPageViewEvent("Settings", "Privacy Policy"), this);
			SetContentView(Resource.Layout.privacy_screen);

			webView = FindViewById<WebView>(Resource.Id.PrivacyWebView);

			// Loads the privacy text from an HTML file bundled in the app's assets.
			webView.LoadUrl("file:///android_asset/rxprivacy.html");

 

        }
    }

    [Activity(Label = "RalsaNex - Terms", Theme = "@style/CompatTheme", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden))]
	public class TermsActivity : NavDrawerActivity<TermsActivityViewModel>
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            MixpanelService.Track(new MixpanelPageViewEvent("Settings", "Terms And Conditions"), this);

			SetContentView(Resource.Layout.Terms);

            var termstext = FindViewById<TextView>(Resource.Id.TermsTextView2);
		    // The terms text comes from the view model rather than from the layout.
		    termstext.Text = _viewModel.TermsText;


		}

	    
	}
}
