/*
 * Shows one web page inside a WebView hosted by the navigation-drawer screen. Start puts the URL
 * into the launching intent as a string extra. OnCreate reads it back to log a page view, enable
 * JavaScript and load the page. The same extra decides which drawer item is marked, and Back walks
 * the WebView's own history before it leaves the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using AldeNix.Mixpanel;

namespace AldeNix.Core
{
    [Activity(Label = "WebViewActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class WebViewActivity : NavDrawerActivity
    {
        private const string EXTRA_URL = "url";
        private WebView _view;

        /// <summary>
        /// Only the exact drug-information URL string maps to a drawer item; any other value,
        /// including a missing extra (null), falls through to 0.
        /// </summary>
        protected override int SelectedNavDrawerItem
        {
            get
            {
                var arg = Intent.GetStringExtra(EXTRA_URL);
                switch (arg)
                {
                    case "http://m.medlineplus.gov/druginformation.html":
                        return Resource.Id.nav_drug_information;
                }
                return default(int);
            }
        }

        public static void Start(Context context, string url)
        {
            var intent = new Intent(context, typeof(WebViewActivity));
            intent.PutExtra(EXTRA_URL, url);
            context.StartActivity(intent);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MixpanelService.Track(new MixpanelPageViewEvent("WebView", Intent.GetStringExtra(EXTRA_URL)), this);

            SetContentView(Resource.Layout.web_view);

            _view = FindViewById<WebView>(Resource.Id.web_view_activity_view);
            _view.Settings.JavaScriptEnabled = true;
            // A plain WebViewClient makes followed links load in this WebView instead of being
            // handed to another app.
            _view.SetWebViewClient(new WebViewClient());
            _view.LoadUrl(Intent.GetStringExtra(EXTRA_URL));
        }

        public override void OnBackPressed()
        {
            // While the WebView has history, Back returns to the previous page; only when the
            // history is empty does it close the activity.
            if (_view.CanGoBack())
            {
                _view.GoBack();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
