/*
 * Tests the pharmacy location screens: the preferred-location picker in settings, the browsing
 * list with its filter and row buttons, the picker used by other forms and the pharmacy info page.
 * Helpers read a list row as its non-empty texts, taking the first as the row's name, and compare
 * started intents as action and data strings. WithServedCompany edits the backend's company.json,
 * with a higher version, only while one action runs and restores the file afterwards, so later
 * tests see the served data unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Android.Host;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppTests
{
    public class LocationTests
    {
        static View[] Rows(string list) => AndroidHost.Rows((AdapterView)AndroidHost.FindView(list)).ToArray();

        /// <summary>
        /// Views with null or empty text are skipped, so indexes count only shown strings: in list
        /// rows index 0 is the name and index 1 the hours line.
        /// </summary>
        static string[] Texts(View row) => AndroidHost.Walk(row).Select(AndroidHost.TextOf).Where(t => !string.IsNullOrEmpty(t)).ToArray();

        static string[] Names(string list) => Rows(list).Select(r => Texts(r)[0]).ToArray();

        /// <summary>
        /// Each row view is cast to ICheckable; a row that is not checkable makes the cast throw.
        /// </summary>
        static bool[] Checks() => Rows("location_list").Select(r => ((ICheckable)r).Checked).ToArray();

        /// <summary>
        /// Matches a view in the row's tree by its id's resource name; First throws when no view
        /// has that id.
        /// </summary>
        static void TapIn(View row, string id) => AndroidHost.Tap(AndroidHost.Walk(row).First(v => AndroidHost.IdName(v.Id) == id));

        /// <summary>
        /// Tests call it once before tapping to drop intents started earlier, then again to get
        /// only those the taps started.
        /// </summary>
        static string[] Started() => AndroidHost.TakeExternalIntents().Select(AndroidHost.DescribeIntent).ToArray();

        /// <summary>Runs body while the backend serves a newer company changed by change, then serves the old one again.</summary>
        static void WithServedCompany(Action<JObject> change, Action body)
        {
            var file = Path.Combine(Phone.Backend.DataDir, "company.json");
            var original = File.ReadAllText(file);
            var company = JObject.Parse(original);
            // Raises the version by one so the served company is newer than the one already on the
            // device.
            company["version"] = (int)company["version"] + 1;
            change(company);
            File.WriteAllText(file, company.ToString());
            // finally writes the original text back even when body throws, so the change does not
            // reach later tests.
            try { body(); }
            finally { File.WriteAllText(file, original); }
        }

        static void AddPharmacy(JObject company, string id, string name, string website)
        {
            // DeepClone copies the first pharmacy with all its fields, so the added one is
            // complete and edits to it leave the original untouched; the list needs at least one
            // pharmacy.
            var pharmacy = (JObject)company["pharmacies"][0].DeepClone();
            pharmacy["location_id"] = id;
            pharmacy["display_name"] = name;
            pharmacy["website_url"] = website;
            ((JArray)company["pharmacies"]).Add(pharmacy);
        }

        [Fact]
        public void PreferredLocationShowsTheCurrentOneRefreshesFromTheServiceAndSavesTheTappedOne()
        {
            Phone.BootHome();
            AndroidHost.Tap("navBarSettings");
            AndroidHost.Tap("txtPickupLocation");
            Assert.Equal("SelectPreferredLocationActivity", Phone.Top);
            // Four locations, with the first checked because BootHome picked row 0.
            Assert.Equal(new[] { true, false, false, false }, Checks());

            // Only the refresh runs against the changed company; the fifth pharmacy must appear
            // after it while the check stays on the first.
            WithServedCompany(c => AddPharmacy(c, "005", "Lakeside Pharmacy", ""), () => AndroidHost.Tap("change_location_refresh"));
            // Received records each request the backend got; the refresh must have fetched the
            // company detail.
            Assert.Contains(Phone.Backend.Received, r => r.Path == "/companies/1/detail.json");
            Assert.NotEqual(ViewStates.Visible, AndroidHost.FindView("progress_refreshing").Visibility);
            Assert.Equal("Lakeside Pharmacy", Names("location_list")[4]);
            Assert.Equal(new[] { true, false, false, false, false }, Checks());

            // Picking a row saves it and returns to settings; reopening the picker shows the fifth
            // checked.
            AndroidHost.Pick("location_list", 4);
            Assert.Equal("SettingsActivity", Phone.Top);
            AndroidHost.Tap("txtPickupLocation");
            Assert.Equal(new[] { false, false, false, false, true }, Checks());
            Phone.NoErrors();
        }

        [Fact]
        public void WithOneLocationTheFirstStartAsksNoneAndNeitherSettingsNorTheListOfferAChoice()
        {
            // The served list is cut to its first pharmacy before a fresh boot, so after the terms
            // the app goes straight home with no location to pick.
            WithServedCompany(c => { var p = (JArray)c["pharmacies"]; while (p.Count > 1) p.RemoveAt(1); }, () =>
            {
                Phone.Boot();
                AndroidHost.Tap("btnAccept");
                Assert.Equal("HomeScreenActivity", Phone.Top);
                AndroidHost.Tap("navBarSettings");
                // With one location settings hides the pickup location row and the pharmacy list
                // hides its filter box.
                Assert.False(AndroidHost.IsShown(AndroidHost.FindView("txtPickupLocation")));
                AndroidHost.Tap("pharmacy_select_menu_item");
                Assert.False(AndroidHost.IsShown(AndroidHost.FindView("txtFilter")));
                Assert.Equal(new[] { "Main St Pharmacy" }, Names("lstLocations"));
            });
            Phone.NoErrors();
        }

        [Fact]
        public void TheListShowsTodaysHoursItsRowButtonsStartTheirIntentsAndARowOpensItsInfo()
        {
            Phone.BootHome();
            AndroidHost.Tap("pocketHomeShowLocationsButton");
            Assert.Equal(new[] { "Demo Pharmacy Main Street", "Demo Pharmacy Oak Avenue", "Demo Pharmacy Pine Road", "Demo Pharmacy Harbor" }, Names("lstLocations"));
            // The expected hours depend on the weekday the test runs: Sunday closed, Saturday
            // shorter hours, other days full hours.
            var today = DateTime.Now.DayOfWeek switch { DayOfWeek.Sunday => "Closed", DayOfWeek.Saturday => "10:00 AM - 4:00 PM", _ => "9:00 AM - 7:00 PM" };
            var main = Rows("lstLocations")[0];
            Assert.Equal("Today's Hours: " + today, Texts(main)[1]);

            // Drops earlier intents so only the four button taps below are compared, in tapping
            // order.
            Started();
            foreach (var button in new[] { "map_button", "nav_button", "phone_box", "web_button" })
                TapIn(main, button);
            // Map and navigation get the address URL-encoded in the query, the phone box starts a
            // CALL rather than a dial, and the web button views the site.
            Assert.Equal(new[]
            {
                "android.intent.action.VIEW geo:0,0?q=100+Main+Street+Portland%2C+OR+97201",
                "android.intent.action.VIEW google.navigation:q=100+Main+Street+Portland%2C+OR+97201",
                "android.intent.action.CALL tel:5035550101",
                "android.intent.action.VIEW http://www.demo-pharmacy.example/main",
            }, Started());

            // Picking the row itself, not a button in it, opens the info screen for that row's
            // pharmacy.
            AndroidHost.Pick("lstLocations", 2);
            Assert.Equal("PharmacyInfoActivity", Phone.Top);
            Assert.Equal("Demo Pharmacy Pine Road", Phone.Text("Name"));
            Phone.NoErrors();
        }

        /// <summary>
        /// Matching ignores case and reaches name, street, city, state and zip: "200 oak" hits a
        /// street, "EUGENE" a city, "97103" a zip, "OR" all four rows and "Boston" none.
        /// </summary>
        [Theory]
        [InlineData("main", "Demo Pharmacy Main Street")]
        [InlineData("200 oak", "Demo Pharmacy Oak Avenue")]
        [InlineData("EUGENE", "Demo Pharmacy Pine Road")]
        [InlineData("97103", "Demo Pharmacy Harbor")]
        [InlineData("OR", "Demo Pharmacy Main Street", "Demo Pharmacy Oak Avenue", "Demo Pharmacy Pine Road", "Demo Pharmacy Harbor")]
        [InlineData("Boston")]
        public void TheFilterNarrowsByNameAddressCityStateOrZip(string filter, params string[] expected)
        {
            Phone.BootHome();
            AndroidHost.Tap("pharmacy_select_menu_item");
            AndroidHost.Type("txtFilter", filter);
            Assert.Equal(expected, Names("lstLocations"));
            // Clearing the filter must bring back all four rows.
            AndroidHost.Type("txtFilter", "");
            Assert.Equal(4, Rows("lstLocations").Length);
        }

        [Fact]
        public void APharmacyPickedForTheTransferScreenIsReturnedAndShownThere()
        {
            Phone.BootHome();
            AndroidHost.Tap("transferPage");
            // The transfer form starts with the pharmacy picked at boot.
            Assert.Equal("Demo Pharmacy Main Street", Phone.Text("new_patient_pharm_button"));
            AndroidHost.Tap("new_patient_pharm_button");
            Assert.Equal("PharmacySelectionActivity", Phone.Top);
            // The filter leaves one row, so index 0 is that pharmacy; picking it returns to the
            // form with its name on the button.
            AndroidHost.Type("txtFilter", "astoria");
            AndroidHost.Pick("lstLocations", 0);
            Assert.Equal("PrescriptionTransferActivity", Phone.Top);
            Assert.Equal("Demo Pharmacy Harbor", Phone.Text("new_patient_pharm_button"));
            Phone.NoErrors();
        }

        [Theory]
        [InlineData("pharmacy_select_menu_item", "Partner Desk")]
        [InlineData("new_patient_pharm_button", "Back Office")]
        public void BrowsingHidesNoDisplayLocationsAndPickingHidesDisplayOnlyOnes(string from, string shown)
        {
            // Two pharmacies are added with ids marked display_only and no_display, then the
            // device boots fresh against that company and picks the first location.
            WithServedCompany(c => { AddPharmacy(c, "display_only_9", "Partner Desk", ""); AddPharmacy(c, "no_display_9", "Back Office", ""); }, () =>
            {
                Phone.Boot();
                AndroidHost.Tap("btnAccept");
                AndroidHost.Pick("location_list", 0);
            });
            // Browsing from the menu lists the display_only one and drops the no_display one;
            // picking for the new patient form does the reverse.
            AndroidHost.Tap("newPatientPage");
            AndroidHost.Tap(from);
            Assert.Equal(new[] { "Main St Pharmacy", "Oak Ave Pharmacy", "River Rd Pharmacy", "Hill St Pharmacy", shown }, Names("lstLocations"));
        }

        [Fact]
        public void PharmacyInfoShowsAddressPhoneRunTogetherHoursAndCallsOrOpensTheSite()
        {
            Phone.BootHome();
            AndroidHost.Tap("pocketHomeShowLocationsButton");
            AndroidHost.Pick("lstLocations", 0);
            Assert.Equal("Demo Pharmacy Main Street", Phone.Text("Name"));
            Assert.Equal("100 Main Street, Portland OR 97201", Phone.Text("Address"));
            Assert.Equal("(503) 555-0101", Phone.Text("PhoneNumber"));
            // Each hours row's texts are joined with " | " so the day label and its hours are
            // compared together.
            Assert.Equal(new[] { "Mon. - Fri. | 9:00 AM - 7:00 PM", "Sat. | 10:00 AM - 4:00 PM", "Sun. | Closed" },
                Rows("StoreHoursList").Select(r => string.Join(" | ", Texts(r))));

            Started();
            AndroidHost.Tap("callButton");
            AndroidHost.Tap("websiteButton");
            Assert.Equal(new[] { "android.intent.action.CALL tel:5035550101", "android.intent.action.VIEW http://www.demo-pharmacy.example/main" }, Started());
            Phone.NoErrors();
        }

        [Fact]
        public void APharmacyWithNoStoredHoursIsListedWithoutThemAndOpensItsInfo()
        {
            // Empties the second pharmacy's hours in the device's company file, then restarts the
            // app on it.
            Phone.BootHomeWithCompany(c => c["pharmacies"][1]["store_hours"] = new System.Text.Json.Nodes.JsonArray());
            AndroidHost.Tap("pocketHomeShowLocationsButton");
            // With no hours the row keeps its label with nothing after it, and the info screen's
            // hours list has no rows.
            Assert.Equal("Today's Hours: ", Texts(Rows("lstLocations")[1])[1]);
            AndroidHost.Pick("lstLocations", 1);
            Assert.Equal("Demo Pharmacy Oak Avenue", Phone.Text("Name"));
            Assert.Empty(Rows("StoreHoursList"));
            Phone.NoErrors();
        }

        [Fact]
        public void ASecondPharmacyOpenedWhileTheFirstIsStillOpenShowsItsOwnInfo()
        {
            // The first info screen stays open under the list; the second must show the second
            // pharmacy, not the first one's data.
            Phone.BootHome();
            AndroidHost.Tap("pharmacy_select_menu_item");
            AndroidHost.Pick("lstLocations", 0);
            AndroidHost.Tap("pharmacy_select_menu_item");
            AndroidHost.Pick("lstLocations", 1);
            Assert.Equal("PharmacyInfoActivity", Phone.Top);
            Assert.Equal("Demo Pharmacy Oak Avenue", Phone.Text("Name"));
            Phone.NoErrors();
        }
    }
}
