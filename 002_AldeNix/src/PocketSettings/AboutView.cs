/*
 * Custom LinearLayout for the About screen. It inflates about_screen into itself, exposes the
 * version text through VersionText and opens a licenses dialog. The constructor takes an
 * AboutActivity, and Initialize casts Context back to that type. Tapping the oss_license view
 * shows an alert whose body is a WebView loading the bundled licenses.html asset.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Lang;

namespace AldeNix.PocketSettings
{
    public class AboutView : LinearLayout
    {
        private AboutActivity activity;

        public AboutView(AboutActivity context, IAttributeSet attrs) 
            : base(context, attrs) {
            Initialize();
        }

        private void Initialize() {
            activity = (AboutActivity)base.Context;

            var inflater = LayoutInflater.From(activity);
            // attachToRoot is true, so the inflated views become children of this layout and the
            // FindViewById calls here find them.
            inflater.Inflate(Resource.Layout.about_screen, this, true);
            FindViewById(Resource.Id.oss_license).Click += delegate(object sender, System.EventArgs e)
            {
                ShowOpenSourceLicensesDialog();
            };
        }
        public string PharmacyText
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reads and writes the version TextView directly; no copy of the value is kept.
        /// </summary>
        public string VersionText
        {
            set
            {
                var view = FindViewById<TextView>(Resource.Id.version);
                view.Text = value;
            }

            get
            {
                var textView = FindViewById<TextView>(Resource.Id.version);
                return textView.Text;
            }
        }

        private void ShowOpenSourceLicensesDialog()
        {
            var view = new WebView(Context);
            view.LoadUrl("file:///android_asset/licenses.html");

            // The OK button's handler does nothing, so pressing it only closes the dialog.
            new AlertDialog.Builder(Context)
                .SetTitle("Licenses")
                .SetView(view)
                .SetPositiveButton(Android.Resource.String.Ok, (s, e) => { })
                .Show();
        }
    }
}
