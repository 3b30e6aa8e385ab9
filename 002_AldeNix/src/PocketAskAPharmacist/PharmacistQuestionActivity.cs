/*
 * Lets a user fill in a form asking a pharmacist a question and posts it to a web service. The
 * activity finds its views and wires the pharmacy picker, submit and reset buttons, while the
 * chosen pharmacy is kept in the view model rather than in the view. Picking a pharmacy runs in a
 * separate activity started with request code 7; its result comes back through OnActivityResult
 * and replaces the selection. On submit, the fields are validated, turned into
 * PharmacistQuestionData and posted as form-encoded content, and the response status decides which
 * dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.OS;
using Android.Views;
using RalsaNexBusiness;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;
using AldeNix.PocketLocations;
using System.Net;

namespace AldeNix.PocketAskAPharmacist
{
    [Activity(Label = "RalsaNex", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.Orientation)]
    public class PharmacistQuestionActivity : NavDrawerActivity<PharmacistQuestionViewModel>
    {
        private List<EditText> basicTextFields;
        private Button PharmacyButton { get; set; }

        /// <summary>
        /// Setting the location also refreshes the button label. Because the label is read back
        /// through the view model, assigning null makes the view model re-derive the preferred or
        /// first pharmacy.
        /// </summary>
        public Pharmacy SelectedLocation
        {
            get
            {
                return _viewModel.SelectedLocation;
            }
            set
            {
                _viewModel.SelectedLocation = value;
                PharmacyButton.Text = _viewModel.SelectedLocationName;
            }
        }

        private EditText FirstName { get; set; }
        private EditText LastName { get; set; }
        private EditText PatientEmail { get; set; }
        private CheckBox CurrentPatient { get; set; }
        private Spinner Category { get; set; }
        private EditText Question { get; set; }

        protected override int SelectedNavDrawerItem
        {
            get { return Resource.Id.mycouncilresponses; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate (bundle);

			MixpanelService.Track (new MixpanelPageViewEvent ("Ask", "Ask a Pharmacist"), this);
            // The layout must be set before the setup calls, since they look up views in it.
            SetContentView (Resource.Layout.MainActivityAsk);

            SetupLayout();
            SetupSubmission();
            SetupResetButton();
        }

        private void SetupLayout()
        {
            FindEditTexts();
            SetupCategories();
            SetupPharmacyButton();
            CurrentPatient = FindViewById<CheckBox>(Resource.Id.currentPatientCheckBox);
        }

        void SetupPharmacyButton()
        {
            PharmacyButton = FindViewById<Button>(Resource.Id.pharmacyButton);
            PharmacyButton.Text = _viewModel.SelectedLocationName;
            PharmacyButton.Click += (sender, e) =>
            {
                // This request code must match the one checked in OnActivityResult, otherwise the
                // chosen pharmacy is ignored.
                SelectPharmacyClicked(7);
            };
        }

        public void SelectPharmacyClicked(int intentId)
        {
            var pharmacyselectionIntent = new Intent(this, typeof(PharmacySelectionActivity));

            var bundler = new ReturnSelectionBundler(pharmacyselectionIntent);
            bundler.Bundle("yes");

            StartActivityForResult(pharmacyselectionIntent, intentId);
        }

        private void SetupSubmission()
        {
            var submitButton = FindViewById<Button>(Resource.Id.submitButton);
            // The question is built and sent only after validation passes. Any exception from
            // building or sending it, such as a network failure, is logged and shown as a short
            // toast, and no dialog appears.
            submitButton.Click += async (sender, args) =>
            {
                if (ValidateFields())
                {

                    try
                    {
                        var response = await _viewModel.Submit(CreatePharmacistQuestion());
                        var status = response.StatusCode;
                        _viewModel.Logger.Info("PharmacistQuestion", status.ToString());
                        HandleResponse(status);
                    }
                    catch (Exception exception)
                    {
                        _viewModel.Logger.Info("PharmacistQuestion", "Could not submit: " + exception.GetType() + " - " + exception.Message);
                        Toast.MakeText(BaseContext, Resources.GetString(Resource.String.couldNotSubmit), ToastLength.Short).Show();
                    }
                }
                else
                {
                    _viewModel.Logger.Info("PharmacistQuestion", "Failed Validation");
                    // The toast names the category problem only when no category is picked;
                    // otherwise it gives the generic message, and the field errors mark the
                    // specific fields.
                    var text = CategorySelected() ? Resources.GetString(Resource.String.validationGenericError) : Resources.GetString(Resource.String.validationCategoryError);
                    Toast.MakeText(BaseContext, text, ToastLength.Short).Show();
                }
            };
        }

        private void HandleResponse(HttpStatusCode code)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.sendingQuestionTitle);

            // Only 202 Accepted counts as success. Any other status, including 200 OK, shows the
            // failure dialog and leaves the form filled so the user can resend.
            if (code == HttpStatusCode.Accepted)
            {
				MixpanelService.Track(new MixpanelPageViewEvent("Messages", "Submit Success"), this);
                builder.SetMessage(Resource.String.sendingQuestionSuccess)
                    .SetPositiveButton
                    (Android.Resource.String.Ok, (sender, e) =>
                    {
                        Finish();
                    });
            }
            else
            {
				MixpanelService.Track(new MixpanelPageViewEvent("Messages", "Submit Fail"), this);
                builder.SetMessage(Resource.String.sendingQuestionFail)
                    .SetPositiveButton
                    (Android.Resource.String.Ok, (sender, e) =>
                    {
                        //do nothing
                    });
            }

            builder.Show();
        }

        private PharmacistQuestionData CreatePharmacistQuestion()
        {
            // Values are read straight from the views. SelectedLocation goes through the view
            // model, so the preferred or first pharmacy is used if the user never picked one.
            return new PharmacistQuestionData(SelectedLocation.location_id, FirstName.Text,
                LastName.Text, PatientEmail.Text, CurrentPatient.Checked, Category.SelectedItem.ToString(), Question.Text);
        }

        /// <summary>
        /// Every check runs without stopping early, so each blank field gets its error at once. The
        /// email is checked even when blank, which leaves the email message in place of "Cannot be
        /// blank". A missing category sets no field error; the submit handler reports it in its
        /// toast.
        /// </summary>
        private bool ValidateFields()
        {
            var valid = true;
            foreach (var field in basicTextFields)
            {
                if (field.Text.IsNullOrEmpty())
                {
                    field.Error = "Cannot be blank";
                    valid = false;
                }
            }

            if (!PatientEmail.Text.IsValidEmail())
            {
                PatientEmail.Error = "Not a valid email address";
                valid = false;
            }

            if (!CategorySelected())
            {
                valid = false;
            }

            return valid;
        }

        private bool CategorySelected()
        {
            // A category counts as chosen when the spinner's text differs from this placeholder
            // string, using an exact, case-sensitive comparison.
            var text = Resources.GetString(Resource.String.pharmacistquestioncategorydefaultvalue);
            return !Category.SelectedItem.ToString().Equals(text);
        }

        private void FindEditTexts()
        {
            // The four text fields are gathered here so that ValidateFields and ResetValidation
            // can loop over them; the checkbox and spinner are not included.
            basicTextFields = new List<EditText>();
            FirstName = FindViewById<EditText>(Resource.Id.firstNameTextBox);
            basicTextFields.Add(FirstName);
            LastName = FindViewById<EditText>(Resource.Id.lastNameTextBox);
            basicTextFields.Add(LastName);
            PatientEmail = FindViewById<EditText>(Resource.Id.patientEmailTextBox);
            basicTextFields.Add(PatientEmail);
            Question = FindViewById<EditText>(Resource.Id.questionTextBox);
            basicTextFields.Add(Question);
        }

        private void SetupCategories()
        {
            Category = FindViewById<Spinner>(Resource.Id.categorySelectSpinner);

            // The categories come from a string-array resource and are shown with the platform's
            // simple spinner layouts.
            var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.pharmacistquestioncategories, Android.Resource.Layout.SimpleSpinnerItem);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            Category.Adapter = adapter;
        }

        private void SetupResetButton()
        {
            FindViewById<Button>(Resource.Id.resetButton).Click += (s, e) => Reset();
        }

        /// <summary>
        /// Resets the pharmacy to the preferred or first one, clears the text, unchecks the box,
        /// moves the spinner back to position 0 and removes the error markers.
        /// </summary>
        internal void Reset()
        {
            ResetPharmacy();
            FirstName.Text = LastName.Text = PatientEmail.Text = Question.Text = string.Empty;
            CurrentPatient.Checked = false;
            Category.SetSelection(0);
            ResetValidation();
        }

        private void ResetPharmacy()
        {
            // Re-derives the pharmacy from preferences, then refreshes the button, which the view
            // model does not update itself.
            _viewModel.InitializeSelectedLocation();
            PharmacyButton.Text = _viewModel.SelectedLocationName;
        }

        internal void ResetValidation()
        {
            foreach (var field in basicTextFields)
            {
                field.Error = null;
            }
            PatientEmail.Error = null;
        }


        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // 7 is the request code used by the pharmacy button. A cancelled picker leaves the
            // current selection as it was.
            if (requestCode == 7)
            {
                if (resultCode == Result.Ok)
                {
                    var locationId = new PharmacyBundler(data).UnBundle();
                    // If the returned id matches no pharmacy, null is stored, and the view model
                    // falls back to the preferred or first pharmacy as soon as the setter reads
                    // the label.
                    SelectedLocation = _viewModel.GetPharmacyFromLocationId(locationId);
                }
            }
        }
    }

    /// <summary>
    /// Holds the services the screen needs and the chosen pharmacy, which it resolves lazily from
    /// the company's pharmacy list.
    /// </summary>
    public class PharmacistQuestionViewModel : BaseViewModel
    {
        readonly IPreferences _preferences;
        readonly ILogger _logger;
        readonly IUrlHelper _urlHelper;
        readonly ICompanyRepository _companyRepo;
        Pharmacy _selectedLocation;

        public PharmacistQuestionViewModel(IPreferences preferences, ILogger logger, IUrlHelper urlHelper, ICompanyRepository companyRepository)
        {
            _logger = logger;
            _preferences = preferences;
            _urlHelper = urlHelper;
            _companyRepo = companyRepository;
        }

        public ILogger Logger
        {
            get { return _logger; }
        }

        public string PharmacistQuestionsUrl
        {
            get { return _urlHelper.GetPharmacistQuestionsUrl().ToString(); }

        }

        public Pharmacy SelectedLocation
        {
            get
            {
                // On the first read, or on any read after null was assigned, the selection is
                // filled in from preferences.
                if (_selectedLocation == null)
                {
                    InitializeSelectedLocation();
                }
                return _selectedLocation;
            }
            set { _selectedLocation = value; }
        }

        public string SelectedLocationName
        {
            get { return SelectedLocation.display_name; }
        }

        public string SelectedLocationId
        {
            get { return SelectedLocation.location_id; }
        }

        /// <summary>
        /// A new HttpClient is created for each submission and disposed once the awaited post
        /// finishes. The response is returned whatever its status, and the caller decides what
        /// counts as success.
        /// </summary>
        public async Task<HttpResponseMessage> Submit(PharmacistQuestionData data)
        {
            using (var client = new HttpClient())
            {
                var url = PharmacistQuestionsUrl;

                // The question data is turned into key/value pairs and sent as
                // application/x-www-form-urlencoded content to the questions URL.
                return await client.PostAsync(url, new FormUrlEncodedContent(data.ToDictionary()));
            }
        }

        public Pharmacy GetPharmacyFromLocationId (string pharmLocId)
        {
            // Matches location_id exactly and case-sensitively; returns null when no pharmacy
            // matches.
            return _companyRepo.Company.pharmacies.FirstOrDefault(p => p.location_id.Equals(pharmLocId));
        }

        public void InitializeSelectedLocation()
        {
            // If the company has no pharmacies at all, First throws InvalidOperationException.
            var pharmacy = GetPharmacyFromLocationId(_preferences.PreferredLocation);
            //if no pharmacy was preferred or the preferred pharmacy isn't in company list
            SelectedLocation = (pharmacy != null) ? pharmacy : _companyRepo.Company.pharmacies.First();
        }
    }
}
