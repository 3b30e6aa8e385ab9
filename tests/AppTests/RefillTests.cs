/*
 * UI tests for the refill flows, driven through a simulated Android host. Each test boots to the
 * home screen, picks a mode from the Refill button's dialog and works the screens by view id. It
 * then checks the top activity, toasts, dialog texts, view texts and the body of the fill request
 * the fake backend received. The helpers keep no state of their own and read the live view tree,
 * so each must run while its screen is on top. NewProfileAndChooseIt saves a profile with a fixed
 * PIN, and ChooseProfile types that same PIN back, so the two must stay in step.
 */
using System.IO;
using System.Linq;
using Android.Host;
using Android.Widget;
using Xunit;
using ZXing.Mobile;

namespace AppTests
{
    /// <summary>The refill jobs started from the home screen's Refill button (quick, scan, profile), review and results.</summary>
    public class RefillTests
    {
        /// <summary>
        /// Positions of the modes in the Refill dialog's item list. Choose passes them straight to
        /// DialogItem, so they must follow the order in which the dialog lists its items.
        /// </summary>
        const int QuickRefill = 0, ScanAndFill = 1, FromProfile = 2;

        /// <summary>
        /// Works only while the home screen is on top: it taps the Refill button and then the given
        /// item of the dialog that opens.
        /// </summary>
        static void Choose(int item)
        {
            AndroidHost.Tap("pocketHomeRefillButton");
            AndroidHost.DialogItem(item);
        }

        /// <summary>
        /// Finds the newest request whose path starts with /fill_request. Last throws when no such
        /// request exists, so call this only after a submit. Calling it twice in a row reads the
        /// same request.
        /// </summary>
        static string FillRequest() => Phone.Backend.Received.Last(r => r.Path.StartsWith("/fill_request")).Body;

        /// <summary>Each row of a list as its shown texts and check boxes, e.g. "[x] | 1234567 | Not yet submitted".</summary>
        static string[] RowsOf(string list) => AndroidHost.Rows((AdapterView)AndroidHost.FindView(list)).Select(r => string.Join(" | ",
            AndroidHost.Walk(r).Where(AndroidHost.IsShown).Select(v => v is CheckBox c ? (c.Checked ? "[x]" : "[ ]") : AndroidHost.TextOf(v)).Where(t => !string.IsNullOrEmpty(t)))).ToArray();

        /// <summary>
        /// The row index counts every adapter row, section headers included, just as RowsOf numbers
        /// them. Row 0 of lvPrescriptions is a header, and the first prescription sits at row 1.
        /// The tap goes to the first check box found in that row.
        /// </summary>
        static void TapBox(string list, int row) =>
            AndroidHost.Tap(AndroidHost.Walk(AndroidHost.Rows((AdapterView)AndroidHost.FindView(list))[row]).OfType<CheckBox>().First());

        /// <summary>
        /// Each number gets its own Type and Add tap, so a repeated number reaches the app's own
        /// duplicate check and its dialog.
        /// </summary>
        static void AddRx(params string[] rxs)
        {
            foreach (var rx in rxs)
            {
                AndroidHost.Type("etRefillNumber", rx);
                AndroidHost.Tap("btnAdd");
            }
        }

        /// <summary>
        /// These are the three patient fields the Quick Refill form checks before it moves on. The
        /// phone number must be 10 digits.
        /// </summary>
        static void Fill(string first, string last, string phone)
        {
            AndroidHost.Type("txtFirstName", first);
            AndroidHost.Type("txtLastName", last);
            AndroidHost.Type("txtPhoneNumber", phone);
        }

        /// <summary>On the profile list: a new profile made in the app's editor, then chosen with its PIN.</summary>
        static void NewProfileAndChooseIt(string user, int pharmacy, string first, string last, string rx = null, int dobYear = 0)
        {
            // Starts from the profile list. The PIN and its confirmation are the same fixed value
            // that ChooseProfile later types into the PIN check.
            AndroidHost.Tap("createNewProfile");
            AndroidHost.Type("txtUsername", user);
            AndroidHost.Type("txtPin", "1234");
            AndroidHost.Type("txtConfirmPin", "1234");
            AndroidHost.Tap("btnPharmacy");
            AndroidHost.Pick("lstLocations", pharmacy);
            // Every profile made here gets the same phone number; only the names differ.
            Fill(first, last, "5551110001");
            // A null rx leaves the prescription number empty, and a dobYear of 0 skips the date
            // dialog. Otherwise the month and day go in as 2 and 3, which matches the 1961-02-03
            // birth date written into patients.json in AProfileWithNothingFillableIsToldSo.
            if (rx != null) AndroidHost.Type("txtPrescriptionNumber", rx);
            if (dobYear != 0)
            {
                AndroidHost.Tap("btnDateOfBirth");
                AndroidHost.DialogDate(dobYear, 2, 3);
            }
            // Saving opens a dialog, and its positive button must be pressed before the profile
            // list can be used again.
            AndroidHost.Tap("btnSave");
            AndroidHost.DialogButton("positive");
            ChooseProfile();
        }

        /// <summary>
        /// Always picks row 0, so when several profiles exist the first one listed is the one
        /// chosen.
        /// </summary>
        static void ChooseProfile()
        {
            AndroidHost.Pick("listview", 0);
            AndroidHost.Type("txtPINCheck", "1234");
            AndroidHost.Tap("btnDialogOk");
        }

        /// <summary>
        /// The steps go in order: refill with no numbers, Add with an empty field, two numbers,
        /// then validation of the empty form, and only then a valid submit.
        /// </summary>
        [Fact]
        public void QuickRefillChecksTheFormAndHandsTheNumbersToReview()
        {
            Phone.BootHome();
            Choose(QuickRefill);
            Assert.Equal("QuickRefillActivity", Phone.Top);
            AndroidHost.Tap("btnRefill");
            Assert.Contains("Please add prescriptions to refill", AndroidHost.TakeToasts());

            AndroidHost.Tap("btnManagePrescription");
            AndroidHost.Tap("btnAdd");
            // Tapping Add with nothing typed opens a message dialog instead of adding an empty
            // row.
            Assert.Equal("Nothing to add", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message);
            AndroidHost.DialogButton("positive");
            AddRx("1234567", "7654321");
            AndroidHost.Tap("btnClose");
            // After Close, the button shows the chosen numbers joined by commas, in the order they
            // were added.
            Assert.Equal("1234567,7654321", Phone.Text("btnManagePrescription"));

            AndroidHost.Tap("btnRefill");
            // Staying on QuickRefillActivity shows the validation errors blocked the move to
            // review; the errors are read from the field descriptions.
            Assert.Equal("QuickRefillActivity", Phone.Top);
            Assert.Contains("Cannot be empty", AndroidHost.Describe(AndroidHost.FindView("txtLastName")));
            Assert.Contains("Must be 10 digits", AndroidHost.Describe(AndroidHost.FindView("txtPhoneNumber")));

            Fill("Pat", "Lee", "5551239999");
            AndroidHost.Tap("btnRefill");
            Assert.Equal("ReviewActivity", Phone.Top);
            Assert.Equal("Pat Lee", Phone.Text("names"));
            Assert.Equal("Demo Pharmacy Main Street", Phone.Text("pharmacy"));
            // The review screen lists the numbers one per line, in the same order as on the
            // button.
            Assert.Equal("1234567\n7654321", Phone.Text("numbers"));
            Phone.NoErrors();
        }

        [Fact]
        public void ScanAndFillCutsWhatTheCameraReadsByTheScanMap()
        {
            Phone.BootHome();
            Choose(ScanAndFill);
            AndroidHost.Tap("btnManagePrescription");
            AndroidHost.Tap("llAddScanAndCancel");
            // The barcode scanner is a fake. CameraReads hands it a 12-digit code, and WaitIdle
            // lets the app process that result before the list is read.
            Assert.True(MobileBarcodeScanner.IsScanning);
            MobileBarcodeScanner.CameraReads("123456789012");
            AndroidHost.WaitIdle();
            // The 12-digit read becomes the 7-digit number 1234567 in row 1 (row 0 is a header).
            // It arrives checked and not yet submitted.
            Assert.Equal("[x] | 1234567 | Not yet submitted", RowsOf("lvPrescriptions")[1]);
            AndroidHost.Tap("btnClose");
            Fill("Pat", "Lee", "5551239999");
            AndroidHost.Tap("btnRefill");
            AndroidHost.Tap("submitButton");
            Assert.Equal("Thanks", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Title);
            var sent = FillRequest();
            // The scanned number is the first field of the form-encoded body, and the method field
            // names the scan mode.
            Assert.StartsWith("refills[]=1234567&", sent);
            Assert.Contains("method=ScanAndFill", sent);
            Phone.NoErrors();
        }

        [Fact]
        public void RxNumberListKeepsTheProfilesRefillsAsHistory()
        {
            Phone.BootHome();
            Choose(FromProfile);
            // Pharmacy index 0 is the same location that the quick flow shows by default. The
            // chosen profile's last name prefills the form.
            NewProfileAndChooseIt("pat", 0, "Pat", "Lee");
            Assert.Equal("QuickRefillActivity", Phone.Top);
            Assert.Equal("Lee", Phone.Text("txtLastName"));
            AndroidHost.Tap("btnManagePrescription");
            AddRx("1111111");
            AndroidHost.Tap("btnClose");
            AndroidHost.Tap("btnRefill");
            AndroidHost.Tap("submitButton");
            AndroidHost.DialogButton("positive");
            // Confirming the result dialog returns to the home screen.
            Assert.Equal("HomeScreenActivity", Phone.Top);

            Choose(FromProfile);
            ChooseProfile();
            AndroidHost.Tap("btnManagePrescription");
            // The number submitted earlier is now a history row, unchecked and marked with its
            // last submit time. It sits at row 2, after the headers above it.
            Assert.StartsWith("[ ] | 1111111 | Last submitted: ", RowsOf("lvPrescriptions")[2]);
            AddRx("2222222", "3333333", "1111111");
            AddRx("2222222");
            // Adding 2222222 a second time is refused with this dialog, which must be dismissed
            // before going on.
            Assert.Equal("Prescription already present", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message);
            AndroidHost.DialogButton("positive");
            // Toggling row 2 leaves 2222222 and 1111111 selected, as the button text then shows.
            TapBox("lvPrescriptions", 2);
            AndroidHost.Tap("btnClose");
            Assert.Equal("2222222,1111111", Phone.Text("btnManagePrescription"));

            AndroidHost.Tap("btnManagePrescription");
            // Remove with nothing selected is refused with a dialog. After that one box is checked
            // and removed.
            AndroidHost.Tap("btnUnselectAll");
            AndroidHost.Tap("btnRemove");
            Assert.Equal("No Prescription selected", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message);
            AndroidHost.DialogButton("positive");
            TapBox("lvPrescriptions", 3);
            AndroidHost.Tap("btnRemove");
            AndroidHost.Tap("btnClose");
            AndroidHost.Tap("btnManagePrescription");
            // Reopening shows only the two section headers, with no prescription rows under them.
            Assert.Equal(new[] { "New Prescriptions", "History" }, RowsOf("lvPrescriptions"));
            Phone.NoErrors();
        }

        [Fact]
        public void ReviewShowsNoQuestionsAndSubmitsWithTheComment()
        {
            Phone.BootHome();
            Choose(QuickRefill);
            AndroidHost.Tap("btnManagePrescription");
            AddRx("1234567");
            AndroidHost.Tap("btnClose");
            Fill("Pat", "Lee", "5551239999");
            AndroidHost.Type("txtComment", "after 5pm");
            AndroidHost.Tap("btnRefill");
            // With no questions for this pharmacy, the question borders and note stay hidden and
            // the container has no children.
            Assert.False(AndroidHost.IsShown(AndroidHost.FindView("questionsTopBorder")));
            Assert.False(AndroidHost.IsShown(AndroidHost.FindView("refillNote")));
            Assert.Equal(0, ((LinearLayout)AndroidHost.FindView("questionContainer")).ChildCount);

            AndroidHost.Tap("submitButton");
            var result = AndroidHost.DescribeDialog(AndroidHost.OpenDialog);
            Assert.Equal("Refill Submitted.\nTip: To save time, refill from a profile.", result.Message);
            // The expected body spells out the whole field order. The comment's space is
            // form-encoded as a plus sign, and pickup_type is Pickup.
            Assert.Equal("refills[]=1234567&company_name=DemoCo&location_id=001&first_name=Pat&last_name=Lee&phone_number=5551239999"
                + "&pickup_type=Pickup&comment=after+5pm&device=Android&method=QuickRefill", FillRequest());
            // Submitting also stores the pickup type as the default delivery option, read here
            // through the preferences resolved from the container.
            Assert.Equal("Pickup", TinyIoC.TinyIoCContainer.Current.Resolve<RalsaNexBusiness.Preferences.IPreferences>().getDefaultDeliveryOption());
            AndroidHost.DialogButton("positive");
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void RefillFromAProfileListsItsPrescriptionsByStatusAndSubmitsTheChosen()
        {
            Phone.BootHome();
            Choose(FromProfile);
            // This profile is made with a prescription number and a birth year, so the app opens
            // its prescription list instead of the quick form.
            NewProfileAndChooseIt("jane", 1, "Jane", "Doe", "1000001", 1980);
            Assert.Equal("PrescriptionsListActivity", Phone.Top);
            var rows = RowsOf("listView1");
            // Rows 0 and 3 are the section headers. Rows 1 and 2 are Active and row 4 is Expired.
            Assert.Equal(new[] { "Active", "Expired" }, new[] { rows[0], rows[3] });
            Assert.Equal("Lisinopril 10mg | Rx: 1000001 | Last Filled: 2024-03-01 | Refills: 3", rows[1]);
            // Both a refused Active row (row 2) and the Expired row (row 4) open a dialog naming
            // that number.
            foreach (var (row, rx) in new[] { (4, "1000003"), (2, "1000002") })
            {
                AndroidHost.Pick("listView1", row);
                Assert.Equal("Prescription " + rx + " cannot be refilled", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message);
                AndroidHost.DialogButton("positive");
            }
            AndroidHost.Pick("listView1", 1);

            Assert.Equal("IntegratedRefillActivity", Phone.Top);
            // Refill is refused until at least one box is checked.
            AndroidHost.Tap("btnRefill");
            Assert.Equal("No Prescription selected", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message);
            AndroidHost.DialogButton("positive");
            TapBox("lvPrescriptions", 0);
            AndroidHost.Tap("btnChangeLocation");
            // Location index 0 puts location_id 001 into the request, even though the profile was
            // made with pharmacy index 1.
            AndroidHost.Pick("lstLocations", 0);
            Assert.Equal("Demo Pharmacy Main Street", Phone.Text("btnChangeLocation"));
            AndroidHost.Tap("btnRefill");
            Assert.Equal("Refill Submitted", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message);
            Assert.StartsWith("refills[]=1000001&company_name=DemoCo&location_id=001&first_name=Jane&last_name=Doe", FillRequest());
            Assert.Contains("method=ViaProfile", FillRequest());
            AndroidHost.DialogButton("positive");
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void AProfileWithNothingFillableIsToldSo()
        {
            // Adds a patient with only an expired prescription to the start of the backend's
            // patients.json. The finally block writes the old text back so later tests see the
            // data unchanged. The Replace depends on the exact text "patients":[ with no spaces;
            // if that text is absent, nothing is inserted.
            var file = Path.Combine(Phone.Backend.DataDir, "patients.json");
            var original = File.ReadAllText(file);
            File.WriteAllText(file, original.Replace("\"patients\":[", "\"patients\":[{\"first_name\":\"Sam\",\"last_name\":\"Rivers\",\"dob\":\"1961-02-03\","
                + "\"location_id\":\"002\",\"prescriptions\":[{\"rx_number\":\"5000001\",\"name\":\"Warfarin 5mg\",\"status\":\"Expired\",\"refills_rem\":\"0\"}]},"));
            try
            {
                Phone.BootHome();
                Choose(FromProfile);
                NewProfileAndChooseIt("sam", 1, "Sam", "Rivers", "5000001", 1961);
                // Only the Expired header and one row appear. A row with no fill date shows no
                // Last Filled part.
                Assert.Equal(new[] { "Expired", "Warfarin 5mg | Rx: 5000001 | Refills: 0" }, RowsOf("listView1"));
                AndroidHost.Tap("buttonMoreRefills");
                // Asking for more refills gives a toast and leaves the list on top.
                Assert.Contains("No prescriptions can be refilled at this time", AndroidHost.TakeToasts());
                Assert.Equal("PrescriptionsListActivity", Phone.Top);
                Phone.NoErrors();
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }

        [Fact]
        public void PerPrescriptionRepliesAreListedUnderTheirStatus()
        {
            Phone.BootHome();
            Choose(QuickRefill);
            // Pharmacy index 1 is the location whose data holds Jane Doe's prescriptions, so her
            // 1000001 goes through and 9999999 does not.
            AndroidHost.Tap("btnPharmacy");
            AndroidHost.Pick("lstLocations", 1);
            AndroidHost.Tap("btnManagePrescription");
            AddRx("1000001", "9999999");
            AndroidHost.Tap("btnClose");
            Fill("Jane", "Doe", "5551110001");
            AndroidHost.Tap("btnDateOfBirth");
            AndroidHost.DialogDate(1980, 2, 3);
            AndroidHost.Tap("btnRefill");
            AndroidHost.Tap("submitButton");

            Assert.Equal("RefillResponseActivity", Phone.Top);
            // Each reply status is a header row with the numbers that got it listed under it. The
            // refused group's header adds a second line telling the patient to contact the
            // pharmacy.
            Assert.Equal(new[] { "Rx Submitted", "Rx Submitted | Rx: 1000001", "Rx cannot be refilled\n*Please contact pharmacy", "Rx cannot be refilled | Rx: 9999999" },
                RowsOf("list"));
            // Back from the results screen returns to home and does not go to review.
            AndroidHost.Back();
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }
    }
}
