/*
 * Drives the multi-step refill wizard through its demographics, prescriptions, delivery and
 * comment pages with button_next, whose label names the page that comes next, and checks the
 * fill_request bodies the backend received. OpenFromChooser reaches the wizard from the home
 * refill dialog, directly or through a stored profile and its PIN; Submit runs from the
 * prescriptions page to the end with the first delivery method at one pharmacy. Other tests detach
 * and reattach pages, reuse list rows and switch delivery methods to check that each tap is
 * answered once and that selections follow the data a row now shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;
using Android.Views;
using Android.Widget;
using AldeNix.PocketTelnevia;
using Xunit;
using ZXing.Mobile;

namespace AppTests
{
    /// <summary>The multi-step delivery refill (Telnevia wizard), from the refill chooser to its results.</summary>
    public class MultiStepRefillTests
    {
        /// <summary>
        /// The chooser item is looked up by its text, so its position in the dialog does not
        /// matter; a missing text gives IndexOf -1.
        /// </summary>
        static void OpenFromChooser(string item = "Multi-Step Refill")
        {
            AndroidHost.Tap("pocketHomeRefillButton");
            var items = AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Items.ToList();
            AndroidHost.DialogItem(items.IndexOf(item));
            // The profile path picks the first stored profile and enters 1234, the PIN the profile
            // test gives it.
            if (item == "Refill from a Profile")
            {
                AndroidHost.Pick("listview", 0);
                AndroidHost.Type("txtPINCheck", "1234");
                AndroidHost.Tap("btnDialogOk");
            }
            Assert.Equal("MultiStepRefillActivity", Phone.Top);
        }

        static void FillDemographics()
        {
            AndroidHost.Type("edit_text_first_name", "Ana Maria");
            AndroidHost.Type("edit_text_last_name", "De Leon");
            AndroidHost.Type("edit_text_phone_number", "5551110003");
            AndroidHost.Type("edit_text_email", "ana+rx@example.com");
            AndroidHost.Tap("edit_text_dob");
            AndroidHost.DialogDate(1990, 12, 31);
        }

        static void AddRx(string rx)
        {
            AndroidHost.Type("edit_text_rx_number", rx);
            AndroidHost.Tap("add_prescription_submit_button");
        }

        /// <summary>
        /// Each row becomes its non-empty TextView texts joined by " | ", such as "3000002 | Not
        /// yet submitted".
        /// </summary>
        static string[] ListRows(string id) =>
            AndroidHost.Rows((AdapterView)AndroidHost.FindView(id)).Select(r => string.Join(" | ", AndroidHost.Walk(r).OfType<TextView>().Select(AndroidHost.TextOf).Where(t => t != ""))).ToArray();

        /// <summary>Delivery page: the method from the spinner, then the pharmacy's radio button (004 is "Demo Pharmacy Harbor").</summary>
        static void PickDelivery(int method, string pharmacy)
        {
            // method is a spinner index; the pharmacy row is found by display name, and Single
            // fails unless the current method lists it exactly once.
            AndroidHost.Pick("spinner_delivery", method);
            var row = AndroidHost.Rows((AdapterView)AndroidHost.FindView("list_pharmacies"))
                .Single(r => AndroidHost.TextOf(r.FindViewById(AndroidHost.IdOf("pharmacy_row_display_name"))) == pharmacy);
            AndroidHost.Tap(row.FindViewById(AndroidHost.IdOf("selectorRadio")));
        }

        /// <summary>Takes a wizard page off the window and puts it back in its place, as a host that swaps its pages in and out does.</summary>
        static void Reattach(string page)
        {
            // Removing the page and adding it back at the same index detaches and reattaches it on
            // the UI thread; WaitIdle lets the resulting callbacks finish before the test taps.
            var view = AndroidHost.FindView(page);
            AndroidHost.RunOnUi(() =>
            {
                var parent = (ViewGroup)view.Parent;
                var index = parent.IndexOfChild(view);
                parent.RemoveView(view);
                parent.AddView(view, index);
            });
            AndroidHost.WaitIdle();
        }

        static List<string> FillRequests()
        {
            // Locks Received while copying so the backend cannot add to it during the read.
            lock (Phone.Backend.Received) return Phone.Backend.Received.Where(r => r.Path.Contains("fill_request")).Select(r => r.Body).ToList();
        }

        /// <summary>
        /// Starts on the prescriptions page: the three next taps go to delivery, then the comment
        /// page, then submit.
        /// </summary>
        static void Submit(string rx)
        {
            AddRx(rx);
            AndroidHost.Tap("button_next");
            PickDelivery(0, "Demo Pharmacy Harbor");
            AndroidHost.Tap("button_next");
            AndroidHost.Tap("button_next");
        }

        [Fact]
        public void MultiStepRefillRunsFromTheChooserToItsResult()
        {
            Phone.BootHome();
            OpenFromChooser();
            // On the first page the button reads "Prescriptions", the page it leads to.
            Assert.Equal("Prescriptions", Phone.Text("button_next"));

            // Next with empty fields sets field errors and stays on the demographics page.
            AndroidHost.Tap("button_next");
            Assert.Equal("First name cannot be blank", ((TextView)AndroidHost.FindView("edit_text_first_name")).Error);
            Assert.Equal("Please select a date of birth", ((TextView)AndroidHost.FindView("edit_text_dob")).Error);
            Assert.True(AndroidHost.IsShown(AndroidHost.FindView("page_demographics")));

            FillDemographics();
            AndroidHost.Tap("button_next");
            Assert.True(AndroidHost.IsShown(AndroidHost.FindView("page_prescriptions")));
            // CameraReads sets the value the scan returns; the list then must hold a row starting
            // with 3000001.
            MobileBarcodeScanner.CameraReads("3000001999");
            AndroidHost.Tap("add_prescription_scan_button");
            Assert.Contains(ListRows("list_prescriptions"), r => r.StartsWith("3000001"));
            AndroidHost.Tap("button_next");
            Assert.Equal("Payment Info", Phone.Text("button_next"));

            // Method index 1 is the one sent as pickup_type=Delivery.
            PickDelivery(1, "Demo Pharmacy Harbor");
            AndroidHost.Tap("button_next");
            Assert.Equal("Submit", Phone.Text("button_next"));
            AndroidHost.Type("edit_text_comment", "Leave at the door");
            AndroidHost.Tap("button_next");

            var dialog = AndroidHost.DescribeDialog(AndroidHost.OpenDialog);
            Assert.Equal("Thanks", dialog.Title);
            Assert.StartsWith("Refill Submitted.", dialog.Message);
            // The last fill request is form encoded: spaces become plus signs and the date is sent
            // as yyyy-MM-dd.
            var sent = FillRequests().Last();
            foreach (var part in new[] { "refills[]=3000001", "location_id=004", "first_name=Ana+Maria", "pickup_type=Delivery", "comment=Leave+at+the+door", "dob=1990-12-31" })
                Assert.Contains(part, sent);
            AndroidHost.DialogButton("positive");
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void NextStaysOnAPageWithAMistakeAndBackStepsBackThenLeaves()
        {
            Phone.BootHome();
            // Count taken before the wizard opens; leaving with Back must send no fill request.
            var before = FillRequests().Count;
            OpenFromChooser();
            FillDemographics();
            AndroidHost.Tap("button_next");
            // Drops toasts raised so far so the next check sees only this page's.
            AndroidHost.TakeToasts();

            // Add with an empty number and Next with no prescriptions each raise their own toast,
            // and the page stays.
            AndroidHost.Tap("add_prescription_submit_button");
            AndroidHost.Tap("button_next");
            Assert.Equal(new[] { "Please enter a prescription number.", "Please select at least one prescription." }, AndroidHost.TakeToasts());
            Assert.True(AndroidHost.IsShown(AndroidHost.FindView("page_prescriptions")));

            AddRx("3000001");
            AndroidHost.Tap("button_next");
            // Next on the delivery page with no pharmacy toasts and stays.
            AndroidHost.Tap("button_next");
            Assert.Equal(new[] { "Please select a location." }, AndroidHost.TakeToasts());
            Assert.True(AndroidHost.IsShown(AndroidHost.FindView("page_delivery")));

            // Back steps one page back, keeps entered values and restores the button label; on the
            // first page it leaves the activity.
            AndroidHost.Back();
            Assert.True(AndroidHost.IsShown(AndroidHost.FindView("page_prescriptions")));
            Assert.Equal("Delivery Method", Phone.Text("button_next"));
            AndroidHost.Back();
            Assert.True(AndroidHost.IsShown(AndroidHost.FindView("page_demographics")));
            Assert.Equal("Ana Maria", Phone.Text("edit_text_first_name"));
            AndroidHost.Back();
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Assert.Equal(before, FillRequests().Count);
            Phone.NoErrors();
        }

        [Fact]
        public void APageTakenOffTheWindowAndPutBackAnswersEachTapOnce()
        {
            Phone.BootHome();
            OpenFromChooser();
            // After the reattach one tap on the date field must open exactly one dialog, not one
            // per attach.
            Reattach("page_demographics");
            AndroidHost.Tap("edit_text_dob");
            Assert.Single(AndroidHost.OpenDialogs);
            AndroidHost.Back();
            FillDemographics();
            AndroidHost.Tap("button_next");

            Reattach("page_prescriptions");
            AndroidHost.TakeToasts();
            // One toast shows the add button ran its handler once after the reattach.
            AndroidHost.Tap("add_prescription_submit_button");
            Assert.Equal(new[] { "Please enter a prescription number." }, AndroidHost.TakeToasts());
            AddRx("3000001");
            AndroidHost.Tap("button_next");

            Reattach("page_delivery");
            var runs = 0;
            ((DeliveryBasedPharmacyListAdapter)((ListView)AndroidHost.FindView("list_pharmacies")).Adapter).OnIsPopulated += () => runs++;
            AndroidHost.Pick("spinner_delivery", 1);
            Assert.Equal(1, runs);
            Phone.NoErrors();
        }

        [Fact]
        public void ARecycledPharmacyRowSelectsThePharmacyItNowShows()
        {
            Phone.BootHome();
            OpenFromChooser();
            FillDemographics();
            AndroidHost.Tap("button_next");
            AddRx("3000001");
            AndroidHost.Tap("button_next");

            // Scrolled down the Pickup list, the first row comes back for the fourth pharmacy; Mail then leaves
            // one pharmacy, and the same row comes back for it.
            var list = (ListView)AndroidHost.FindView("list_pharmacies");
            // GetView with this row as convertView rebinds it to position 3, as scrolling would.
            var row = AndroidHost.Rows(list)[0];
            AndroidHost.RunOnUi(() => list.Adapter.GetView(3, row, list));
            AndroidHost.Pick("spinner_delivery", 2);
            // Mail (index 2) leaves one pharmacy, so position 0 gets the same row; its radio must
            // select that pharmacy, letting Next pass the location check to the last page.
            AndroidHost.RunOnUi(() => list.Adapter.GetView(0, row, list).FindViewById(AndroidHost.IdOf("selectorRadio")).PerformClick());
            AndroidHost.Tap("button_next");
            Assert.Equal("Submit", Phone.Text("button_next"));
            Phone.NoErrors();
        }

        [Fact]
        public void TwoMethodsLeavingOneHiddenPharmacyShowTheNoSelectionLineOnce()
        {
            // Delivery and Mail each leave only 004, a pharmacy with nothing to show.
            Phone.BootHomeWithCompany(c =>
            {
                // Indexes 2 and 3 are the third and fourth pharmacies in the device's company
                // file; only their display names change.
                c["pharmacies"][2]["display_name"] = "display_only Pine Road";
                c["pharmacies"][3]["display_name"] = "no_display Harbor";
            });
            OpenFromChooser();
            FillDemographics();
            AndroidHost.Tap("button_next");
            AddRx("3000001");
            AndroidHost.Tap("button_next");

            // Switching from Delivery to Mail must replace the list, not add to it, so the
            // no-selection line appears once, and Next is allowed with no pharmacy.
            AndroidHost.Pick("spinner_delivery", 1);
            AndroidHost.Pick("spinner_delivery", 2);
            Assert.Single(ListRows("list_pharmacies"), r => r == "This method does not require pharmacy selection.");
            AndroidHost.Tap("button_next");
            Assert.Equal("Submit", Phone.Text("button_next"));
            Phone.NoErrors();
        }

        [Fact]
        public void PerPrescriptionRepliesAreListedAndAnAnonymousRefillKeepsNoHistory()
        {
            Phone.BootHome();
            OpenFromChooser();
            FillDemographics();
            AndroidHost.Tap("button_next");
            // 3000002 gets a per-prescription reply, which opens the response screen instead of
            // the thanks dialog.
            Submit("3000002");

            Assert.Equal("TelneviaResponseActivity", Phone.Top);
            Assert.Contains(ListRows("list"), r => r.Contains("No Refills Left") && r.Contains("3000002"));
            AndroidHost.Back();
            Assert.Equal("HomeScreenActivity", Phone.Top);

            // Nothing was kept under an unsaved profile, so the number is a new one again, not a hidden history row.
            OpenFromChooser();
            FillDemographics();
            AndroidHost.Tap("button_next");
            AddRx("3000002");
            // Row 1 is the new number marked unsubmitted, with no history section from the first
            // run.
            Assert.Equal("3000002 | Not yet submitted", ListRows("list_prescriptions")[1]);
            Phone.NoErrors();
        }

        [Fact]
        public void AProfilesDetailsAndRefillHistoryAreKeptUnderItsId()
        {
            Phone.BootHome();
            // Creates a profile at the fourth listed pharmacy with the same details
            // FillDemographics types.
            AndroidHost.Tap("navProfileEditor");
            AndroidHost.Tap("createNewProfile");
            AndroidHost.Tap("btnPharmacy");
            AndroidHost.Pick("lstLocations", 3);
            AndroidHost.Tap("btnDateOfBirth");
            AndroidHost.DialogDate(1990, 12, 31);
            foreach (var (id, text) in new[] { ("txtUsername", "ana"), ("txtPin", "1234"), ("txtConfirmPin", "1234"), ("txtFirstName", "Ana Maria"),
                         ("txtLastName", "De Leon"), ("txtPhoneNumber", "5551110003"), ("txtEmailAddress", "ana+rx@example.com") })
                AndroidHost.Type(id, text);
            AndroidHost.Tap("btnSave");
            AndroidHost.DialogButton("positive");
            AndroidHost.Back();

            // The wizard opens filled from the profile, the date in the current culture's short
            // format.
            OpenFromChooser("Refill from a Profile");
            Assert.Equal("De Leon", Phone.Text("edit_text_last_name"));
            Assert.Equal("ana+rx@example.com", Phone.Text("edit_text_email"));
            Assert.Equal(new DateTime(1990, 12, 31).ToShortDateString(), Phone.Text("edit_text_dob"));
            AndroidHost.Tap("button_next");
            Submit("3000001");
            // The profile's email is sent percent-encoded: plus becomes %2B and the at sign %40.
            Assert.Contains("&email=ana%2Brx%40example.com", FillRequests().Last());
            AndroidHost.DialogButton("positive");

            // A second refill through the same profile shows a history section holding the number
            // submitted before.
            OpenFromChooser("Refill from a Profile");
            AndroidHost.Tap("button_next");
            var rows = ListRows("list_prescriptions");
            Assert.Equal("Prescription history", rows[1]);
            Assert.StartsWith("3000001 | Last submitted", rows[2]);
            Phone.NoErrors();
        }
    }
}
