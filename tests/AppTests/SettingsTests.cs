/*
 * Drives the app through AndroidHost to check the settings screen and where it leads: each
 * settings row opening its screen, the about page and its licence dialog, the feedback send
 * intent, the refresh check and the pickup location row. It also covers the connect list, the drug
 * information web page, and the terms screen shown on a first start. Every test boots the phone
 * through Phone, acts by taps, picks and Back, and reads the screen on top through Phone.Top. Most
 * tests end with Phone.NoErrors.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Webkit;
using Xunit;

namespace AppTests
{
    /// <summary>Settings, about and licences, feedback, connect with us, the web pages and the terms at start.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// The packaged terms page, loaded both by the settings terms row and by the terms screen
        /// on a first start.
        /// </summary>
        const string Terms = "file:///android_asset/rxterms.html";

        static string Asset(string name)
        {
            using var reader = new StreamReader(AndroidHost.Application.Assets.Open(name));
            return reader.ReadToEnd();
        }

        /// <summary>
        /// The third argument is the address the web view must show, or null for screens with no
        /// web view to check.
        /// </summary>
        [Theory]
        [InlineData("txtAbout", "AboutActivity", null)]
        [InlineData("txtPrivacy", "WebViewActivity", "http://www.vendor-site.example/patient-privacy-policy/")]
        [InlineData("txtTerms", "WebViewActivity", Terms)]
        [InlineData("txtPickupLocation", "SelectPreferredLocationActivity", null)]
        public void SettingsItemsOpenTheirScreens(string item, string screen, string page)
        {
            Phone.BootHome();
            AndroidHost.Tap("navBarSettings");
            AndroidHost.Tap(item);
            Assert.Equal(screen, Phone.Top);
            if (page != null)
                Assert.Equal(page, Phone.Text("web_view_activity_view"));
            // Back must return to settings, so each row must open its screen on top of settings.
            AndroidHost.Back();
            Assert.Equal("SettingsActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void AboutShowsTheVersionAndTheLicences()
        {
            Phone.BootHome();
            AndroidHost.Tap("navBarSettings");
            AndroidHost.Tap("txtAbout");
            Assert.Equal("Version 1.0", Phone.Text("version"));

            AndroidHost.Tap("oss_license");
            var dialog = AndroidHost.DescribeDialog(AndroidHost.OpenDialog);
            Assert.Equal("Licenses", dialog.Title);
            // The licences are a WebView somewhere inside the dialog's content; Single fails if
            // there is none or more than one.
            var page = AndroidHost.Walk(dialog.Content).OfType<WebView>().Single();
            Assert.Equal("file:///android_asset/licenses.html", page.Url);
            // The address alone would pass even if the file were missing, so the asset is also
            // read and must not be empty.
            Assert.NotEmpty(Asset("licenses.html"));
            // Pressing the positive button must close the dialog and leave none open.
            AndroidHost.DialogButton("positive");
            Assert.Null(AndroidHost.OpenDialog);
            Phone.NoErrors();
        }

        [Fact]
        public void FeedbackStartsTheSendIntentWithTheDeviceDetails()
        {
            Phone.BootHome();
            AndroidHost.Tap("navBarSettings");
            // Called and discarded before the tap, so the next call returns only the intents the
            // tap started.
            AndroidHost.TakeExternalIntents();
            AndroidHost.Tap("txtFeedback");

            var chooser = Assert.Single(AndroidHost.TakeExternalIntents());
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            Assert.Equal("Send feedback", chooser.GetStringExtra(Intent.ExtraTitle));
            // The chooser carries the send intent in its extras; the cast fails if that extra is
            // not an Intent.
            var send = (Intent)chooser.Extras.Get(Intent.ExtraIntent);
            Assert.Equal(Intent.ActionSend, send.Action);
            Assert.Equal("plain/text", send.Type);
            Assert.Equal(new[] { "support@ralsanex.example" }, send.GetStringArrayExtra(Intent.ExtraEmail));
            Assert.Equal("Demo Pharmacy Pocket Rx Feedback", send.GetStringExtra(Intent.ExtraSubject));
            // The body must hold this device's OS release and its model with product, read from
            // Build when the test runs.
            var body = send.GetStringExtra(Intent.ExtraText);
            Assert.Contains("OS Version: " + Android.OS.Build.VERSION.Release, body);
            Assert.Contains("Model (and Product): " + Android.OS.Build.Model + " (" + Android.OS.Build.Product + ")", body);
            Assert.Equal("SettingsActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void RefreshChecksTheCompanyWithAToast()
        {
            Phone.BootHome();
            AndroidHost.Tap("navBarSettings");
            // Toasts and the request count are taken before the tap, so the checks below see only
            // what the refresh produced.
            AndroidHost.TakeToasts();
            int before;
            // The received list is read under a lock on the list itself, as at every read of it
            // here.
            lock (Phone.Backend.Received) before = Phone.Backend.Received.Count;

            AndroidHost.Tap("txtRefresh");

            Assert.Equal(new[] { "Everything is up to date." }, AndroidHost.TakeToasts());
            // Skip(before) searches only the requests made after the tap, so a version check made
            // while booting cannot satisfy the assertion.
            lock (Phone.Backend.Received)
                Assert.Contains(Phone.Backend.Received.Skip(before), r => r.Path.Contains("companies/version.json"));
            Phone.NoErrors();
        }

        /// <summary>
        /// The company is cut to its first N pharmacies before boot; with four the row is shown,
        /// with one it is hidden.
        /// </summary>
        [Theory]
        [InlineData(4, true)]
        [InlineData(1, false)]
        public void PickupLocationIsOfferedOnlyWithSeveralLocations(int locations, bool offered)
        {
            Phone.BootHomeWithCompany(c =>
            {
                // Each kept node is cloned because a JsonNode can have only one parent, and the
                // originals still belong to the old array.
                var kept = new JsonArray(c["pharmacies"].AsArray().Take(locations).Select(p => p.DeepClone()).ToArray());
                c["pharmacies"] = kept;
            });
            AndroidHost.Tap("navBarSettings");
            Assert.Equal(offered, AndroidHost.IsShown(AndroidHost.FindView("txtPickupLocation")));
            Phone.NoErrors();
        }

        [Fact]
        public void ConnectListsTheSetLinksAndOpensTheTappedOne()
        {
            // Twitter is set to an empty link, so the list must leave it out and show only the
            // three links that are set.
            Phone.BootHomeWithCompany(c => c["social_media"]["twitter"] = "");
            AndroidHost.Tap("pocketHomeConnectButton");
            Assert.Equal("SocialMediaLinkActivity", Phone.Top);
            var rows = AndroidHost.Rows((Android.Widget.ListView)AndroidHost.FindView("android:list"));
            Assert.Equal(new[] { "Website", "Facebook", "Blog" },
                rows.Select(r => AndroidHost.TextOf(AndroidHost.Walk(r).OfType<Android.Widget.TextView>().Single())));

            AndroidHost.TakeExternalIntents();
            // Position 2 is the third row, Blog, whose address must open as a view intent outside
            // the app.
            AndroidHost.Pick("android:list", 2);
            var view = Assert.Single(AndroidHost.TakeExternalIntents());
            Assert.Equal(Intent.ActionView, view.Action);
            Assert.Equal("https://blog.demo-pharmacy.example/", view.Data.ToString());
            Phone.NoErrors();
        }

        [Fact]
        public void DrugInformationGoesBackInThePageFirst()
        {
            const string drugs = "http://m.medlineplus.gov/druginformation.html";
            Phone.BootHome();
            AndroidHost.Tap("nav_drug_information");
            Assert.Equal("WebViewActivity", Phone.Top);
            Assert.Equal(drugs, Phone.Text("web_view_activity_view"));

            // Back must first step back through the web view's own history; only the second Back
            // leaves the screen.
            AndroidHost.FollowLink("web_view_activity_view", "http://m.medlineplus.gov/druginfo/meds/a682878.html");
            Assert.Equal("http://m.medlineplus.gov/druginfo/meds/a682878.html", Phone.Text("web_view_activity_view"));
            AndroidHost.Back();
            Assert.Equal("WebViewActivity", Phone.Top);
            Assert.Equal(drugs, Phone.Text("web_view_activity_view"));
            AndroidHost.Back();
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void DrugInformationIsOfferedOnlyWhenTheFeatureIsOn()
        {
            // With has_medication_info false the drawer must drop drug information, while the
            // settings item must still be there.
            Phone.BootHomeWithCompany(c => c["feature_set"]["has_medication_info"] = false);
            Assert.DoesNotContain(AndroidHost.MenuItems(), i => i.ItemId == AndroidHost.IdOf("nav_drug_information"));
            Assert.Contains(AndroidHost.MenuItems(), i => i.ItemId == AndroidHost.IdOf("navBarSettings"));
        }

        [Fact]
        public void TermsAtStartFollowLinksInsideAndAcceptingIsKept()
        {
            Phone.Boot();
            Assert.Equal("AcceptTermsActivity", Phone.Top);
            Assert.Equal(Terms, Phone.Text("webView"));
            Assert.NotEmpty(Asset("rxterms.html"));

            AndroidHost.TakeExternalIntents();
            // A link to another packaged page must load inside the same web view and start no
            // outside intent.
            AndroidHost.FollowLink("webView", "file:///android_asset/rxprivacy.html");
            Assert.Empty(AndroidHost.TakeExternalIntents());
            Assert.Equal("file:///android_asset/rxprivacy.html", Phone.Text("webView"));
            AndroidHost.Back();
            Assert.Equal("AcceptTermsActivity", Phone.Top);
            Assert.Equal(Terms, Phone.Text("webView"));

            // After accepting, a start that is not fresh must skip the terms and go on to location
            // choice, so the acceptance is stored.
            AndroidHost.Tap("btnAccept");
            Assert.Equal("SelectPreferredLocationActivity", Phone.Top);
            Phone.Boot(fresh: false);
            Assert.Equal("SelectPreferredLocationActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void LeavingTheTermsWithBackClosesTheApp()
        {
            // Back on the terms closes the app without accepting, so the next start that is not
            // fresh shows the terms again.
            Phone.Boot();
            AndroidHost.Back();
            Assert.Null(AndroidHost.TopActivity);
            Phone.Boot(fresh: false);
            Assert.Equal("AcceptTermsActivity", Phone.Top);
            Phone.NoErrors();
        }
    }
}
