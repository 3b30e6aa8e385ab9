/*
 * Fills the transfer and ask-a-pharmacist forms through AndroidHost, then reads what the app sent
 * from the backend's received requests. Open boots to home and opens a drawer item, and the Fill
 * helpers type a full form that each test then completes or spoils. Posts and LastPost find
 * requests by path, and Phone.Backend.Accepted tells the requests the backend took from those it
 * refused. A valid form must post and show a thank-you dialog whose button returns home. A field
 * the app rejects must be marked, explained in a toast and not posted, and a form the backend
 * refuses must leave the user on the form.
 */
using System.Linq;
using System.Web;
using Android.Host;
using Android.Widget;
using Backend;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppTests
{
    /// <summary>Transfer a prescription and ask a pharmacist: from the drawer to the backend's posts.</summary>
    public class TransferAndAskTests
    {
        /// <summary>
        /// Toasts from booting and opening are drained, so each test sees only the toasts its
        /// submit shows.
        /// </summary>
        static void Open(string drawerItem)
        {
            Phone.BootHome();
            AndroidHost.Tap(drawerItem);
            AndroidHost.TakeToasts();
        }

        /// <summary>
        /// Leaves the rx number untouched, so each test either types it or leaves it out.
        /// </summary>
        static void FillTransfer(string medication = "Lisinopril 10mg")
        {
            AndroidHost.Type("new_patient_first_name", "Mary");
            AndroidHost.Type("new_patient_last_name", "Major");
            AndroidHost.Type("prev_pharmacy_name", "Corner Drugs");
            AndroidHost.Type("prev_pharmacy_phone", "5559876543");
            AndroidHost.Type("medication_name", medication);
        }

        static void FillQuestion(string question = "Can I take ibuprofen with lisinopril?")
        {
            AndroidHost.Type("firstNameTextBox", "Mary");
            AndroidHost.Type("lastNameTextBox", "Major");
            AndroidHost.Type("patientEmailTextBox", "mary@example.com");
            AndroidHost.Type("questionTextBox", question);
            // Spinner position 2 is the category that arrives as Drug interactions, and position 0
            // stands for no category.
            AndroidHost.Pick("categorySelectSpinner", 2);
        }

        /// <summary>
        /// The path is trimmed of slashes at both ends, so "/pharmacist_questions/" and
        /// "pharmacist_questions" count alike.
        /// </summary>
        static int Posts(string path) { lock (Phone.Backend.Received) return Phone.Backend.Received.Count(r => r.Path.Trim('/') == path); }

        /// <summary>
        /// Last throws when no request has that path, so a test fails here if nothing was posted.
        /// </summary>
        static ReceivedRequest LastPost(string path) { lock (Phone.Backend.Received) return Phone.Backend.Received.Last(r => r.Path.Trim('/') == path); }

        /// <summary>
        /// The cast assumes an EditText; a null Error means the field is not marked.
        /// </summary>
        static string Error(string id) => ((EditText)AndroidHost.FindView(id)).Error;

        static DialogInfo Dialog() => AndroidHost.DescribeDialog(AndroidHost.OpenDialog);

        [Fact]
        public void TransferSendsTheFormAsJsonToTheChosenPharmacyAndFinishesOnAccepted()
        {
            Open("transferPage");
            Assert.Equal("PrescriptionTransferActivity", Phone.Top);
            Assert.Equal("Demo Pharmacy Main Street", Phone.Text("new_patient_pharm_button"));
            FillTransfer();
            AndroidHost.Type("rx_number", "7654321");
            AndroidHost.Tap("new_patient_pharm_button");
            // Position 2 is sent as pharmacy "003"; the other tests show the default location
            // going as "001" and position 1 as "002".
            AndroidHost.Pick("lstLocations", 2);
            Assert.Equal("Demo Pharmacy Pine Road", Phone.Text("new_patient_pharm_button"));

            AndroidHost.Tap("pocket_client_submit");

            var dialog = Dialog();
            Assert.Equal("Transfer a prescription", dialog.Title);
            Assert.Equal("Thank you. Your form has been sent.", dialog.Message);
            var sent = LastPost("prescription_transfers");
            // Accepted holds the requests the backend took, so this post must be one of them.
            Assert.Contains(sent, Phone.Backend.Accepted);
            Assert.StartsWith("application/json", sent.ContentType);
            // The JSON nests every form field under prescription_transfer.
            var body = JObject.Parse(sent.Body)["prescription_transfer"];
            Assert.Equal("003", (string)body["pharmacy"]);
            Assert.Equal("Mary", (string)body["first_name"]);
            Assert.Equal("Major", (string)body["last_name"]);
            Assert.Equal("Corner Drugs", (string)body["previous_pharmacy_name"]);
            Assert.Equal("5559876543", (string)body["previous_pharmacy_phone"]);
            Assert.Equal("Lisinopril 10mg", (string)body["medication_name"]);
            Assert.Equal("7654321", (string)body["rx_number"]);
            AndroidHost.DialogButton("positive");
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Theory]
        [InlineData("new_patient_first_name", "Cannot be blank")]
        [InlineData("medication_name", "Cannot be blank")]
        [InlineData("prev_pharmacy_phone", "Invalid Length")]
        public void TransferWithAnEmptyOrShortFieldMarksItAndSendsNothing(string field, string error)
        {
            Open("transferPage");
            FillTransfer();
            // The phone field gets six digits to fail the length check; every other spoiled field
            // is emptied.
            AndroidHost.Type(field, field == "prev_pharmacy_phone" ? "555123" : "");
            var before = Posts("prescription_transfers");

            AndroidHost.Tap("pocket_client_submit");

            Assert.Equal(error, Error(field));
            // The last name stays valid and unmarked, so only the spoiled field carries an error.
            Assert.Null(Error("new_patient_last_name"));
            Assert.Contains("Please check the fields you filled in.", AndroidHost.TakeToasts());
            Assert.Null(AndroidHost.OpenDialog);
            // The post count is unchanged, so a rejected form never reaches the backend.
            Assert.Equal(before, Posts("prescription_transfers"));

            // Reset must clear both the error mark and the typed text.
            AndroidHost.Tap("pocket_new_patient_reset");
            Assert.Null(Error(field));
            Assert.Equal("", Phone.Text("new_patient_first_name"));
            Phone.NoErrors();
        }

        [Fact]
        public void TransferRefusedByTheBackendShowsTheErrorAndStays()
        {
            Open("transferPage");
            FillTransfer(medication: "   "); // passes the app's check, the backend answers 422

            AndroidHost.Tap("pocket_client_submit");

            var sent = LastPost("prescription_transfers");
            Assert.DoesNotContain(sent, Phone.Backend.Accepted);
            // No rx number was typed, so the key must be absent: an explicit JSON null would come
            // back as a JValue, not as null.
            Assert.Null(JObject.Parse(sent.Body)["prescription_transfer"]["rx_number"]);
            Assert.Equal("001", (string)JObject.Parse(sent.Body)["prescription_transfer"]["pharmacy"]);
            Assert.Equal("Your form could not be sent. Please try again.", Dialog().Message);
            AndroidHost.DialogButton("positive");
            Assert.Equal("PrescriptionTransferActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void AskSendsTheQuestionFormEncodedToTheChosenPharmacyAndFinishesOnAccepted()
        {
            Open("mycouncilresponses");
            Assert.Equal("PharmacistQuestionActivity", Phone.Top);
            FillQuestion();
            AndroidHost.Check("currentPatientCheckBox");
            AndroidHost.Tap("pharmacyButton");
            AndroidHost.Pick("lstLocations", 1);
            Assert.Equal("Demo Pharmacy Oak Avenue", Phone.Text("pharmacyButton"));

            AndroidHost.Tap("submitButton");

            var dialog = Dialog();
            Assert.Equal("Ask a pharmacist", dialog.Title);
            Assert.Equal("Your question has been sent to the pharmacist.", dialog.Message);
            var sent = LastPost("pharmacist_questions");
            Assert.Contains(sent, Phone.Backend.Accepted);
            Assert.StartsWith("application/x-www-form-urlencoded", sent.ContentType);
            // ParseQueryString decodes the urlencoded body, so the keys are read with their
            // literal brackets.
            var form = HttpUtility.ParseQueryString(sent.Body);
            Assert.Equal("002", form["pharmacist_question[pharmacy]"]);
            Assert.Equal("Mary", form["pharmacist_question[first_name]"]);
            Assert.Equal("Major", form["pharmacist_question[last_name]"]);
            Assert.Equal("mary@example.com", form["pharmacist_question[patient_email]"]);
            // The ticked current patient box is sent as Yes.
            Assert.Equal("Yes", form["pharmacist_question[current_patient]"]);
            Assert.Equal("Drug interactions", form["pharmacist_question[category]"]);
            Assert.Equal("Can I take ibuprofen with lisinopril?", form["pharmacist_question[question]"]);
            AndroidHost.DialogButton("positive");
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        /// <summary>
        /// Each case spoils one thing: an empty question, the email mary@example, or no category.
        /// The first two mark their field, while the last only shows a toast.
        /// </summary>
        [Theory]
        [InlineData("questionTextBox", "", true, "Cannot be blank", "Please fill in every field.")]
        [InlineData("patientEmailTextBox", "mary@example", true, "Not a valid email address", "Please fill in every field.")]
        [InlineData(null, null, false, null, "Please choose a category.")]
        public void AskWithAnEmptyOrWrongFieldOrNoCategoryShowsWhyAndSendsNothing(string field, string text, bool category, string error, string toast)
        {
            Open("mycouncilresponses");
            FillQuestion();
            if (field != null) AndroidHost.Type(field, text);
            if (!category) AndroidHost.Pick("categorySelectSpinner", 0);
            var before = Posts("pharmacist_questions");

            AndroidHost.Tap("submitButton");

            if (field != null) Assert.Equal(error, Error(field));
            Assert.Null(Error("firstNameTextBox"));
            Assert.Contains(toast, AndroidHost.TakeToasts());
            Assert.Null(AndroidHost.OpenDialog);
            Assert.Equal(before, Posts("pharmacist_questions"));
            Phone.NoErrors();
        }

        [Fact]
        public void AskRefusedByTheBackendShowsTheFailureAndStays()
        {
            Open("mycouncilresponses");
            FillQuestion(question: "  "); // passes the app's check, the backend answers 422

            AndroidHost.Tap("submitButton");

            var sent = LastPost("pharmacist_questions");
            Assert.DoesNotContain(sent, Phone.Backend.Accepted);
            // The box was never ticked here, so current_patient goes out as No.
            Assert.Equal("No", HttpUtility.ParseQueryString(sent.Body)["pharmacist_question[current_patient]"]);
            Assert.Equal("Your question could not be sent. Please try again.", Dialog().Message);
            AndroidHost.DialogButton("positive");
            Assert.Equal("PharmacistQuestionActivity", Phone.Top);
            Phone.NoErrors();
        }
    }
}
