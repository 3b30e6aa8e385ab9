/*
 * Tests profile jobs through the UI and checks storage through the app's ProfileRepository,
 * resolved from its TinyIoC container. ProfilesScreenWith boots home, opens the profile screen and
 * creates each given profile through the editor and its save dialog; EnterPin answers the PIN
 * prompt that guards selecting, editing and deleting. Wrong PINs count down from AppConfig's
 * LockoutAttempts and the last one removes the profile, and a profile at a lookup pharmacy is
 * checked with the backend before it is saved. The new patient tests cover field checks, the
 * posted JSON body and the error dialog when the base URL points nowhere.
 */
using System;
using System.Linq;
using Android.Host;
using Android.Widget;
using RalsaNexBusiness.Repositories;
using Xunit;

namespace AppTests
{
    /// <summary>Profile jobs: select a profile with its PIN, manage profiles, add and edit a profile, register as a new patient.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// Resolves the repository from the app's own container, so reads see what the app stored.
        /// </summary>
        static ProfileRepository Profiles => TinyIoC.TinyIoCContainer.Current.Resolve<ProfileRepository>();

        static string Message => AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message;

        /// <summary>
        /// Reads the view with the given id in each row: name on the selection list, SelectableText
        /// on the manage list.
        /// </summary>
        static string[] RowNames(string list, string id = "name") =>
            AndroidHost.Rows((AdapterView)AndroidHost.FindView(list)).Select(r => AndroidHost.TextOf(r.FindViewById(AndroidHost.IdOf(id)))).ToArray();

        static void TapInRow(string list, int row, string id) =>
            AndroidHost.Tap(AndroidHost.Rows((AdapterView)AndroidHost.FindView(list))[row].FindViewById(AndroidHost.IdOf(id)));

        static void EnterPin(string pin)
        {
            AndroidHost.Type("txtPINCheck", pin);
            AndroidHost.Tap("btnDialogOk");
        }

        /// <summary>Home, then the drawer's Profiles item, with the given profiles made through the editor at pharmacy 001.</summary>
        static void ProfilesScreenWith(params (string user, string pin)[] profiles)
        {
            Phone.BootHome();
            AndroidHost.Tap("navProfileEditor");
            // Profiles differ only in user name and PIN; with none given the screen is just
            // opened.
            foreach (var (user, pin) in profiles)
            {
                AndroidHost.Tap("createNewProfile");
                FillProfile(user, pin);
                AndroidHost.Tap("btnSave");
                Assert.Equal("Profile Saved", Message);
                AndroidHost.DialogButton("positive");
            }
            // Each save returns to the selection screen.
            Assert.Equal("ProfileSelectionActivity", Phone.Top);
        }

        static void FillProfile(string user, string pin)
        {
            AndroidHost.Type("txtUsername", user);
            AndroidHost.Type("txtPin", pin);
            AndroidHost.Type("txtConfirmPin", pin);
            AndroidHost.Type("txtFirstName", "Jane");
            AndroidHost.Type("txtLastName", "Doe");
            AndroidHost.Type("txtPhoneNumber", "5035550100");
        }

        [Fact]
        public void RefillFromAProfileHandsTheProfileOnAfterItsPin()
        {
            ProfilesScreenWith(("jane", "1234"));
            AndroidHost.Back();
            AndroidHost.Tap("pocketHomeRefillButton");
            // Picks the chooser's third item by position, where MultiStepRefillTests looks it up
            // by text.
            AndroidHost.DialogItem(2);
            Assert.Equal("ProfileSelectionActivity", Phone.Top);
            Assert.Equal(new[] { "jane" }, RowNames("listview"));

            AndroidHost.Pick("listview", 0);
            EnterPin("9999");
            // A wrong PIN reports LockoutAttempts minus one tries left, and the prompt stays for
            // another try once the dialog closes.
            Assert.Contains("You have " + (AldeNix.AppConfig.i.LockoutAttempts - 1) + " attempts remaining", Message);
            AndroidHost.DialogButton("positive");
            EnterPin("1234");

            // The right PIN passes the user name and method ViaProfile as intent extras, and the
            // refill form is filled from the profile.
            Assert.Equal("QuickRefillActivity", Phone.Top);
            var intent = AndroidHost.TopActivity.Intent;
            Assert.Equal("jane", intent.GetStringExtra("userName"));
            Assert.Equal("ViaProfile", intent.GetStringExtra("method"));
            Assert.Equal("Jane", Phone.Text("txtFirstName"));
            Phone.NoErrors();
        }

        [Theory]
        [InlineData("select", true)]
        [InlineData("select", false)]
        [InlineData("manage", true)]
        public void APromptEndedByLockoutOrBackLeavesTheNextProfileItsOwnPin(string screen, bool lockout)
        {
            // The three cases end the first profile's prompt by lockout or by Back and Cancel, on
            // the select or manage screen, then prompt for another profile; its PIN 2222 must be
            // accepted with no dialog left open.
            ProfilesScreenWith(("jane", "1234"), ("bob", "2222"));
            bool manage = screen == "manage";
            // Opens the PIN prompt for a row: on the select screen by picking the row, on the
            // manage screen by checking its box and tapping Edit.
            Action<int> ask = row =>
            {
                if (!manage) { AndroidHost.Pick("listview", row); return; }
                TapInRow("profileListView", row, "SelectableCheckbox");
                AndroidHost.Tap("btnEdit");
            };
            if (manage) AndroidHost.Tap("manageProfiles");
            ask(0);
            if (lockout)
            {
                // Each wrong PIN but the last shows an attempts dialog that is closed; the last
                // shows the removal message instead.
                for (int i = 0; i < AldeNix.AppConfig.i.LockoutAttempts; i++)
                {
                    EnterPin("9999");
                    if (i < AldeNix.AppConfig.i.LockoutAttempts - 1) AndroidHost.DialogButton("positive");
                }
                Assert.Contains("This profile has been removed.", Message);
                AndroidHost.DialogButton("positive");
                Assert.Null(Profiles.GetProfileFor("jane"));
            }
            else
            {
                // Back then the prompt's cancel button close it without a PIN.
                AndroidHost.Back();
                AndroidHost.Tap("btnDialogCancel");
            }
            Assert.Null(AndroidHost.OpenDialog);

            // After a lockout jane is gone, so bob is row 0; otherwise he is still row 1.
            ask(lockout ? 0 : 1);
            EnterPin("2222");
            Assert.Null(AndroidHost.OpenDialog);
            // Selecting goes home, managing goes to the editor.
            Assert.Equal(manage ? "EditProfileActivity" : "HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void RowIconsEditAndDeleteBehindThePin()
        {
            ProfilesScreenWith(("jane", "1234"), ("bob", "2222"));
            // Row icons also sit behind the PIN: edit opens the editor with the user name shown
            // but disabled.
            TapInRow("listview", 1, "edit_button");
            EnterPin("2222");
            Assert.Equal("EditProfileActivity", Phone.Top);
            Assert.Equal("bob", Phone.Text("txtUsername"));
            Assert.False(AndroidHost.FindView("txtUsername").Enabled);
            AndroidHost.Type("txtPhoneNumber", "5035550199");
            AndroidHost.Tap("btnSave");
            AndroidHost.DialogButton("positive");
            // The repository holds the new phone number after saving.
            Assert.Equal("5035550199", Profiles.GetProfileFor("bob").phoneNumber);

            // Delete removes the profile once the PIN is accepted, and the list shrinks to the
            // other one.
            TapInRow("listview", 0, "delete_pill_box");
            EnterPin("1234");
            Assert.Null(Profiles.GetProfileFor("jane"));
            Assert.Equal(new[] { "bob" }, RowNames("listview"));
            Phone.NoErrors();
        }

        [Fact]
        public void ManageProfilesActsOnExactlyOneCheckedRowBehindThePin()
        {
            ProfilesScreenWith(("jane", "1234"), ("bob", "2222"));
            AndroidHost.Tap("manageProfiles");
            Assert.Equal("ManageProfilesActivity", Phone.Top);
            Assert.Equal(new[] { "jane", "bob" }, RowNames("profileListView", "SelectableText"));

            // Edit with nothing checked and Remove with two checked each show a message and act on
            // nothing.
            AndroidHost.Tap("btnEdit");
            Assert.Equal("No Profile selected", Message);
            AndroidHost.DialogButton("positive");
            TapInRow("profileListView", 0, "SelectableCheckbox");
            TapInRow("profileListView", 1, "SelectableCheckbox");
            AndroidHost.Tap("btnRemove");
            Assert.Equal("More than Profile chosen. Choose one.", Message);
            AndroidHost.DialogButton("positive");

            // Unchecking row 1 leaves jane alone checked; bob's PIN is refused for her before hers
            // is accepted.
            TapInRow("profileListView", 1, "SelectableCheckbox");
            AndroidHost.Tap("btnRemove");
            EnterPin("2222");
            Assert.Contains("attempts remaining", Message);
            AndroidHost.DialogButton("positive");
            EnterPin("1234");
            Assert.Null(Profiles.GetProfileFor("jane"));
            Assert.Equal(new[] { "bob" }, RowNames("profileListView", "SelectableText"));

            // After the removal bob is row 0.
            TapInRow("profileListView", 0, "SelectableCheckbox");
            AndroidHost.Tap("btnEdit");
            EnterPin("2222");
            Assert.Equal("EditProfileActivity", Phone.Top);
            Assert.Equal("bob", Phone.Text("txtUsername"));
            // Two Backs leave the editor and the manage screen; the selection list shows the same
            // remaining profile.
            AndroidHost.Back();
            AndroidHost.Back();
            Assert.Equal("ProfileSelectionActivity", Phone.Top);
            Assert.Equal(new[] { "bob" }, RowNames("listview"));
            Phone.NoErrors();
        }

        [Theory]
        [InlineData("1000001", "Profile Saved")]
        [InlineData("1000009", "The pharmacy could not confirm these details")]
        public void AProfileAtALookupPharmacyIsAskedOfTheBackendBeforeItIsSaved(string rx, string message)
        {
            // No profiles: only the empty profile screen is opened.
            ProfilesScreenWith();
            AndroidHost.Tap("createNewProfile");
            AndroidHost.Type("txtUsername", "jane");
            // Reset clears typed fields and puts back the pharmacy button's placeholder.
            AndroidHost.Tap("btnReset");
            Assert.Equal("", Phone.Text("txtUsername"));
            Assert.Equal("Select Pharmacy", Phone.Text("btnPharmacy"));
            // Saving the empty form marks the user name and toasts for the missing location.
            AndroidHost.Tap("btnSave");
            Assert.Equal("Cannot be empty", ((EditText)AndroidHost.FindView("txtUsername")).Error);
            Assert.Contains("Please select a location", AndroidHost.TakeToasts());

            AndroidHost.Tap("btnPharmacy");
            Assert.Equal("PharmacySelectionActivity", Phone.Top);
            // Row 1 is the second pharmacy, sent as location_id 002 in the lookup below.
            AndroidHost.Pick("lstLocations", 1);
            Assert.Equal("Demo Pharmacy Oak Avenue", Phone.Text("btnPharmacy"));
            AndroidHost.Tap("btnDateOfBirth");
            AndroidHost.DialogDate(1980, 2, 3);
            FillProfile("jane", "1234");
            // The prescription number decides the backend's answer: 1000001 confirms, 1000009 does
            // not.
            AndroidHost.Type("txtPrescriptionNumber", rx);
            AndroidHost.Tap("btnSave");

            // The last request_profile call must carry the location id and the number in its body.
            var asked = Phone.Backend.Received.Last(r => r.Path.StartsWith("/request_profile"));
            Assert.Contains("location_id=002", asked.Body);
            Assert.Contains("rxnumber=" + rx, asked.Body);
            Assert.Equal(message, Message);
            AndroidHost.DialogButton("positive");
            if (rx == "1000009")
            {
                // saved anyway: the save's own dialog closes the editor
                Assert.Equal("Profile Saved", Message);
                AndroidHost.DialogButton("positive");
            }
            Assert.Equal("ProfileSelectionActivity", Phone.Top);
            var stored = Profiles.GetProfileFor("jane");
            Assert.Equal("002", stored.location_id);
            Assert.Equal(new DateTime(1980, 2, 3), stored.dateOfBirth);
            // optional_json must contain "42" exactly in the confirmed case; ?? treats a null
            // value as empty text.
            Assert.Equal(rx == "1000001", (stored.optional_json ?? "").Contains("42"));
            Phone.NoErrors();
        }

        [Fact]
        public void ANewProfileCannotTakeAStoredUserName()
        {
            ProfilesScreenWith(("jane", "1234"));
            AndroidHost.Tap("createNewProfile");
            FillProfile("jane", "5555");
            AndroidHost.Tap("btnSave");
            // A taken user name is refused: the stored profile keeps its PIN and no second one is
            // added.
            Assert.Equal("userName has been taken. Choose another.", Message);
            Assert.Equal("1234", Profiles.GetProfileFor("jane").pin);
            Assert.Single(Profiles.GetAllProfiles());

            // At a lookup pharmacy: a patient not found, then an unconfirmed lookup saved anyway under the taken name;
            // each failure shows its own message and the form stays open.
            AndroidHost.DialogButton("positive");
            AndroidHost.Tap("btnPharmacy");
            AndroidHost.Pick("lstLocations", 1);
            AndroidHost.Tap("btnDateOfBirth");
            AndroidHost.DialogDate(1980, 2, 3);
            AndroidHost.Type("txtPrescriptionNumber", "1000009");
            // Last name Roe gets the not-found answer; back to Doe the lookup is unconfirmed, then
            // the taken name stops the save.
            AndroidHost.Type("txtLastName", "Roe");
            AndroidHost.Tap("btnSave");
            Assert.Equal("No patient with these details was found at the pharmacy", Message);
            AndroidHost.DialogButton("positive");
            AndroidHost.Type("txtLastName", "Doe");
            AndroidHost.Tap("btnSave");
            Assert.Equal("The pharmacy could not confirm these details", Message);
            AndroidHost.DialogButton("positive");
            Assert.Equal("userName has been taken. Choose another.", Message);
            AndroidHost.DialogButton("positive");
            // The editor stays open and jane's stored PIN is unchanged.
            Assert.Equal("EditProfileActivity", Phone.Top);
            Assert.Equal("1234", Profiles.GetProfileFor("jane").pin);
            Phone.NoErrors();
        }

        /// <summary>
        /// Fills every field of the new patient form; the phone argument lets a test give a number
        /// of the wrong length.
        /// </summary>
        static void FillNewPatient(string phone)
        {
            AndroidHost.Tap("pocket_new_patient_dob");
            AndroidHost.DialogDate(1985, 4, 5);
            AndroidHost.Type("new_patient_first_name", "Mary");
            AndroidHost.Type("new_patient_last_name", "Major");
            AndroidHost.Type("pocket_new_patient_phone", phone);
            AndroidHost.Type("new_patient_insurance", "Acme");
            AndroidHost.Type("new_patient_physician", "Dr. Who");
        }

        [Fact]
        public void NewPatientFormIsCheckedThenPostedAndThanked()
        {
            Phone.BootHome();
            AndroidHost.Tap("newPatientPage");
            // Five digits make the phone invalid and blanking insurance leaves it empty, so submit
            // marks both fields and raises one toast.
            FillNewPatient("50355");
            AndroidHost.Type("new_patient_insurance", "");
            AndroidHost.TakeToasts();
            AndroidHost.Tap("pocket_client_submit");
            Assert.Equal("Invalid Length", ((EditText)AndroidHost.FindView("pocket_new_patient_phone")).Error);
            Assert.Equal("Cannot be blank", ((EditText)AndroidHost.FindView("new_patient_insurance")).Error);
            Assert.Equal(new[] { "Please check the fields you filled in." }, AndroidHost.TakeToasts());

            // Reset puts back the date button's placeholder and empties text fields; the next
            // submit first reports the missing date.
            AndroidHost.Tap("pocket_new_patient_reset");
            Assert.Equal("Date of birth", Phone.Text("pocket_new_patient_dob"));
            Assert.Equal("", Phone.Text("new_patient_first_name"));
            AndroidHost.Tap("pocket_client_submit");
            Assert.Equal(new[] { "Please choose your date of birth." }, AndroidHost.TakeToasts());

            // The third pharmacy, id 003, is picked; this form posts JSON, unlike the form-encoded
            // fill request.
            AndroidHost.Tap("new_patient_pharm_button");
            AndroidHost.Pick("lstLocations", 2);
            FillNewPatient("5035550123");
            AndroidHost.Tap("pocket_client_submit");
            Assert.Equal("Thank you. Your form has been sent.", Message);
            var sent = Phone.Backend.Received.Last(r => r.Path == "/new_patients");
            Assert.Contains("\"pharmacy\":\"003\"", sent.Body);
            Assert.Contains("\"last_name\":\"Major\"", sent.Body);
            Assert.Contains("\"phone_number\":\"5035550123\"", sent.Body);
            AndroidHost.DialogButton("positive");
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void NewPatientFormNotAcceptedShowsTheErrorDialog()
        {
            Phone.BootHome();
            // The base URL is pointed at a path the backend does not serve, so the submission
            // fails; finally restores the URL even if a step throws.
            try
            {
                Environment.SetEnvironmentVariable("RALSANEX_BASE_URL", Phone.Backend.BaseUrl + "gone/");
                AndroidHost.Tap("newPatientPage");
                FillNewPatient("5035550123");
                AndroidHost.Tap("pocket_client_submit");
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALSANEX_BASE_URL", Phone.Backend.BaseUrl);
            }
            // The failure shows the error dialog, and closing it leaves the form open.
            Assert.Equal("Your form could not be sent. Please try again.", Message);
            AndroidHost.DialogButton("positive");
            Assert.Equal("NewPatientActivity", Phone.Top);
        }
    }
}
