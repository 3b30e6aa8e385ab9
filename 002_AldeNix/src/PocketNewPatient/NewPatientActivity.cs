/*
 * Runs the new-patient form screen. OnCreate loads the layout, then wires the text fields, the
 * date-of-birth picker, the submit and reset buttons and the pharmacy picker, in that order,
 * because the submit and reset handlers read fields found earlier. The entered date and the chosen
 * pharmacy are kept in the view model, while the activity keeps a DateOfBirthSelected flag that
 * decides whether the date button shows a date or a placeholder. On submit, the fields are
 * validated, packed into NewPatientData and posted through the view model, and the returned status
 * code picks a success or error dialog. The pharmacy choice is made in PharmacySelectionActivity
 * under request code 7 and comes back through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Views;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.Mixpanel;
using AldeNix.PocketLocations;
using Activity = Android.App.Activity;
using Android.Content.PM;

namespace AldeNix.PocketNewPatient
{
	[Activity(Label = "RalsaNex", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class NewPatientActivity : NavDrawerActivity<NewPatientViewModel>
	{
		/// <summary>
		/// The five required text fields, filled by FindTextFields; ValidateFields and ResetErrors
		/// walk this list.
		/// </summary>
		private List<EditText> _basicTextFields;

		public NewPatientActivity () {}
		private Button DateButton { get; set; }
		private Button PharmacyButton { get; set; }
		private EditText FirstName { get; set; }
		private EditText LastName { get; set; }
		private EditText Phone { get; set; }
		private EditText Insurance { get; set; }
		private EditText Physician { get; set; }
		/// <summary>
		/// True only once a date is confirmed; while it is false, ValidateFields rejects the form
		/// and DateOfBirthString shows the placeholder label.
		/// </summary>
		private bool DateOfBirthSelected { get; set; }

		public DateTime DateOfBirth
		{
			// Falls back to today when the view model has no date, so the picker opens on today's
			// date the first time.
			get { return (_viewModel.DateOfBirth != null) ? (DateTime) _viewModel.DateOfBirth : DateTime.Today; }
			set
			{
				_viewModel.DateOfBirth = value;
				// Any assignment sets this flag, including the reset to today in ResetFields, so a
				// caller that wants the placeholder back must clear the flag afterwards.
				DateOfBirthSelected = true;
				DateButton.Text = DateOfBirthString;
			}
		}

		public string DateOfBirthString
		{
			// Formatted with the current culture's short date pattern; CreateNewPatient sends this
			// string, not the DateTime.
			get { return DateOfBirthSelected ? DateOfBirth.ToShortDateString() : Resources.GetString(Resource.String.borntext); }
		}

		public Pharmacy SelectedLocation
		{
			get { return _viewModel.SelectedLocation; }
			set
			{
				_viewModel.SelectedLocation = value;
				// The name is read right after the assignment, so a null pharmacy never shows: the
				// view model getter treats null as unset and falls back to the preferred or first
				// pharmacy.
				PharmacyButton.Text = _viewModel.SelectedLocationName;
			}
		}

		protected override int SelectedNavDrawerItem
		{ get { return Resource.Id.newPatientPage; } }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			MixpanelService.Track(new MixpanelPageViewEvent("New Patient", "Form"), this);
			SetContentView(Resource.Layout.New_Client);
			FindTextFields();
			SetupDateDialog();
			SetupSubmission();
			SetupResetButton();
			SetupPharmacyButton();
		}

		public void SetupDateDialog()
		{
			DateOfBirthSelected = false;
			DateButton = FindViewById<Button>(Resource.Id.pocket_new_patient_dob);

			// The picker and dialog are rebuilt on each click, so the picker starts from the
			// current DateOfBirth.
			DateButton.Click += delegate
			                    {
				                    ShowDatePickerDialog();
			                    };
		}

		private void ShowDatePickerDialog()
		{
			var datePicker = CreateDateOfBirthPicker();
			var dialog = CreateDatePickerDialog(datePicker);
			dialog.Show();
		}

		private DatePicker CreateDateOfBirthPicker()
		{
			// MaxDate set to the current time in milliseconds keeps future dates out of the
			// picker.
			return new DatePicker(this)
			            {
				            DateTime = DateOfBirth,
				            MaxDate = Java.Lang.JavaSystem.CurrentTimeMillis()
			            };
		}

		private AlertDialog CreateDatePickerDialog(DatePicker datePicker)
		{
			return new AlertDialog.Builder(this)
					.SetTitle(Resources.GetString(Resource.String.borntext))
					.SetView(datePicker)
					.SetPositiveButton(Android.Resource.String.Ok, delegate
					                                               {
						                                               // Android's DatePicker counts months 0 to 11 and
						                                               // DateTime takes 1 to 12, so picking March gives
						                                               // Month 2, which is passed as 3.
						                                               OnDateSelected(datePicker.Month + 1, datePicker.DayOfMonth, datePicker.Year);
					                                               })
					.SetNegativeButton(Android.Resource.String.Cancel, delegate { _viewModel.Logger.Debug("DatePicker", "Cancelled!"); })
					.Create();
		}

		private void OnDateSelected(int month, int day, int year)
		{
			DateOfBirth = new DateTime(year, month, day);
		}

		private void SetupSubmission()
		{
			var submitButton = FindViewById<Button>(Resource.Id.pocket_client_submit);
			submitButton.Click += async delegate
			                {
				                if (ValidateFields())
				                {
					                try
					                {
						                var data = CreateNewPatient();
						                // Any exception while posting, such as a network failure,
						                // goes to the catch below and shows the connection error
						                // toast instead of a dialog.
						                var response = await _viewModel.Submit(data);
						                var code = response.StatusCode;
						                _viewModel.Logger.Debug("NewPatient", code.ToString());
						                HandleResponse(code);
					                }
					                catch (Exception e)
					                {
						                _viewModel.Logger.Debug("NewPatient", "Could not submit: " + e.GetType() + " - " + e.Message);
						                Toast.MakeText(BaseContext, Resources.GetString(Resource.String.connection_error), ToastLength.Short).Show();
					                }
				                }
				                else
				                {
					                _viewModel.Logger.Debug("NewPatient", "Failed Validation");
					                // A missing date of birth takes priority, so with blank fields
					                // and no date the user sees the need_dob text.
					                var error_msg = DateOfBirthSelected ? Resources.GetString(Resource.String.bad_field) : Resources.GetString(Resource.String.need_dob);
					                Toast.MakeText(BaseContext, error_msg, ToastLength.Short).Show();
				                }
			                };
		}

		void HandleResponse(HttpStatusCode responseCode)
		{
			var builder = new AlertDialog.Builder(this);
			builder.SetTitle(Resource.String.new_patient_submit_form);
			// Only 202 Accepted counts as success and closes the screen with Finish. Every other
			// code, 200 included, shows the error message and keeps the entered data.
			if (responseCode == HttpStatusCode.Accepted)
				builder.SetMessage(Resource.String.submit_success)
						.SetPositiveButton(Android.Resource.String.Ok, delegate { Finish(); }) ;
			else
				builder.SetMessage(Resource.String.submit_error)
						.SetPositiveButton(Android.Resource.String.Ok, delegate { return; });
			builder.Show();
		}

		private void SetupPharmacyButton()
		{
			PharmacyButton = FindViewById<Button> (Resource.Id.new_patient_pharm_button);
			PharmacyButton.Text = _viewModel.SelectedLocationName;
			// Request code 7 must match the check in OnActivityResult.
			PharmacyButton.Click += (sender, e) => SelectPharmacyClicked (7);
		}


		private NewPatientData CreateNewPatient()
		{
			// ValidateFields has already required a chosen date, so DateOfBirthString holds the
			// formatted date here, not the placeholder label.
			return new NewPatientData(_viewModel.SelectedLocationId, FirstName.Text, LastName.Text,
				DateOfBirthString, Phone.Text, Insurance.Text, Physician.Text);
		}

		private bool ValidateFields()
		{
			var isValid = true;
			// Every blank field gets its own error mark, so the user sees all of them at once.
			var invalidFields = _basicTextFields.Where(_ => _.Text.IsNullOrEmpty());
			foreach (var field in invalidFields)
			{
				field.Error = "Cannot be blank";
				isValid = false;
			}
			// An empty phone is both blank and too short, so its "Cannot be blank" error is
			// replaced here by "Invalid Length".
			if (!IsValidPhoneLength(Phone.Text))
			{
				Phone.Error = "Invalid Length";
				isValid = false;
			}
			// No error is set on the date button; the toast in SetupSubmission tells the user
			// instead.
			if (!DateOfBirthSelected) isValid = false;

			return isValid;
		}

		private static bool IsValidPhoneLength(string phoneNumber)
		{
			// Counts characters, not digits: "5551234567" passes, "555-1234" (8 characters) fails,
			// and "(555) 123-4567" passes.
			return phoneNumber.Length >= 10;
		}

		private void FindTextFields()
		{
			// Rebuilt on each call; the order of the adds is the order in which errors are
			// applied.
			_basicTextFields = new List<EditText>();
			FirstName = FindViewById<EditText>(Resource.Id.new_patient_first_name);
			_basicTextFields.Add(FirstName);
			LastName = FindViewById<EditText>(Resource.Id.new_patient_last_name);
			_basicTextFields.Add(LastName);
			Phone = FindViewById<EditText>(Resource.Id.pocket_new_patient_phone);
			_basicTextFields.Add(Phone);
			Insurance = FindViewById<EditText>(Resource.Id.new_patient_insurance);
			_basicTextFields.Add(Insurance);
			Physician = FindViewById<EditText>(Resource.Id.new_patient_physician);
			_basicTextFields.Add(Physician);
		}

		private void SetupResetButton()
		{
			var resetButton = FindViewById<Button>(Resource.Id.pocket_new_patient_reset);
			resetButton.Click += (s, e) =>
			                     {
				                     ResetFields();
				                     ResetErrors();
			                     };
		}

		private void ResetFields()
		{
			FirstName.Text = LastName.Text = Phone.Text = Insurance.Text = Physician.Text = string.Empty;
			ResetPharmacy();
			// Setting DateOfBirth marks the date as chosen, so the next two lines must follow it
			// to clear the flag and put the placeholder back on the button.
			DateOfBirth = DateTime.Today;
			DateOfBirthSelected = false;
			DateButton.Text = DateOfBirthString;
		}

		private void ResetPharmacy()
		{
			_viewModel.InitializeSelectedLocation();
			PharmacyButton.Text = _viewModel.SelectedLocationName;
		}

		private void ResetErrors()
		{
			foreach (var field in _basicTextFields) field.Error = null;
			Phone.Error = null;
		}

		public void SelectPharmacyClicked (int intentId)
		{
			var locationActivity = new Intent (this, typeof (PharmacySelectionActivity));
			// Puts the "yes" value into the intent through ReturnSelectionBundler before
			// PharmacySelectionActivity is started for a result under intentId.
			new ReturnSelectionBundler (locationActivity).Bundle ("yes");
			StartActivityForResult (locationActivity, intentId);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// A cancelled selection or any other request code leaves the current pharmacy
			// unchanged.
			if (requestCode == 7 && resultCode == Result.Ok) {
				var location = new PharmacyBundler (data).UnBundle ();
				// An id that matches none of the company's pharmacies gives null, and the
				// SelectedLocation setter then falls back to the preferred or first pharmacy when
				// it reads the name back.
				SelectedLocation = _viewModel.GetPharmacyFromLocationId (location);
			}
		}
	}
}
