/*
 * Runs the prescription transfer form. OnCreate loads the layout and wires the text fields and the
 * submit, reset and pharmacy buttons. Submit validates the required fields, builds
 * PrescriptionTransferData and posts it through the view model, and the returned status code picks
 * a success or error dialog. The chosen pharmacy lives in the view model: the pharmacy button
 * starts PharmacySelectionActivity under request code 7, and OnActivityResult stores the returned
 * location id back and refreshes the button text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.Mixpanel;
using AldeNix.PocketLocations;
using Android.Content.PM;

namespace AldeNix.PocketTransfer
{
	[Activity(Label = "RalsaNex", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class PrescriptionTransferActivity : NavDrawerActivity<PrescriptionTransferViewModel>
	{
		/// <summary>
		/// Holds the required fields only. RXNumber is left out, so it may be blank.
		/// </summary>
		private List<EditText> basicTextFields;

		public PrescriptionTransferActivity () {}
		private Button PharmacyButton { get; set; }
		private EditText FirstName { get; set; }
		private EditText LastName { get; set; }
		private EditText PrevPharmacyName { get; set; }
		private EditText PrevPharmacyPhone { get; set; }
		private EditText MedicationName { get; set; }
		private EditText RXNumber { get; set; }
		public Pharmacy SelectedLocation
		{
			get { return _viewModel.SelectedLocation; }
			set
			{
				_viewModel.SelectedLocation = value;
				PharmacyButton.Text = _viewModel.SelectedLocationName;
			}
		}
		protected override int SelectedNavDrawerItem
		{ get { return Resource.Id.transferPage; } }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			MixpanelService.Track(new MixpanelPageViewEvent("Transfer", "Form"), this);
			SetContentView(Resource.Layout.New_Prescription_Transfer);
			// Must run before SetupSubmission and SetupResetButton, because their handlers read
			// the fields found here.
			MapEditTexts();
			SetupSubmission();
			SetupResetButton();			
			SetupPharmacyButton();
		}

		private void SetupSubmission()
		{
			var submitButton = FindViewById<Button>(Resource.Id.pocket_client_submit);
			submitButton.Click += async (sender, e) => 
			{
				if (ValidateFields())
				{
					try
					{
						var response = await _viewModel.Submit(CreatePrescriptionTransfer());
						var code = response.StatusCode;
						_viewModel._logger.Info("PrescriptionTransfer", code.ToString());
						HandleResponse(code);
					}
					catch (Exception exc)
					{
						_viewModel._logger.Info("PrescriptionTransfer", "Could not submit: " + exc.GetType() + " - " + exc.Message);
						Toast.MakeText(BaseContext, Resource.String.connection_error, ToastLength.Short).Show();
					}
				}
				else
				{
					_viewModel._logger.Info("PrescriptionTransfer", "Failed Validation");
					// Every validation failure shows the same bad_field message, whichever field
					// failed.
					Toast.MakeText(BaseContext, Resource.String.bad_field, ToastLength.Short).Show();
				}
			} ;
		}

		void HandleResponse(HttpStatusCode code)
		{
			var builder = new AlertDialog.Builder (this);
			builder.SetTitle (Resource.String.new_patient_transfer_submit_form);
			// Only 202 Accepted counts as success and closes the screen; any other status leaves
			// the form filled in.
			if (code == HttpStatusCode.Accepted)
				builder.SetMessage (Resource.String.submit_success)
						.SetPositiveButton (Android.Resource.String.Ok, delegate { Finish (); });
			else
				builder.SetMessage (Resource.String.submit_error)
						.SetPositiveButton (Android.Resource.String.Ok, delegate { return; });
			var alertDialog = builder.Create ();
			alertDialog.Show ();
		}



		private void SetupPharmacyButton()
		{
			PharmacyButton = FindViewById<Button> (Resource.Id.new_patient_pharm_button);
			PharmacyButton.Text = _viewModel.SelectedLocationName;
			// 7 is the request code that OnActivityResult checks.
			PharmacyButton.Click += (sender, e) => SelectPharmacyClicked (7);
		}

		private PrescriptionTransferData CreatePrescriptionTransfer()
		{
			// A blank RX number picks the constructor without it, so the optional number is left
			// out of the data rather than sent as an empty string.
			return RXNumber.Text.IsNullOrEmpty()
						? new PrescriptionTransferData(FirstName.Text, LastName.Text,
							PrevPharmacyName.Text, PrevPharmacyPhone.Text, _viewModel.SelectedLocationId, MedicationName.Text)
							: new PrescriptionTransferData(FirstName.Text, LastName.Text,
							PrevPharmacyName.Text, PrevPharmacyPhone.Text, _viewModel.SelectedLocationId, MedicationName.Text, RXNumber.Text);
		}

		private bool ValidateFields()
		{
			var isValid = true;
			foreach (var field in basicTextFields)
			{
				if (field.Text.IsNullOrEmpty())
				{
					SetError(field, "Cannot be blank");
					isValid = false;
				}
			}
			// Counts the characters of the previous pharmacy's phone, so "555-1234" (8) fails. An
			// empty phone's blank error is replaced here by "Invalid Length".
			if (!ValidPhoneNumberLength(PrevPharmacyPhone.Text))
			{
				SetError(PrevPharmacyPhone, "Invalid Length");
				isValid = false;
			}
			return isValid;
		}

		private bool ValidPhoneNumberLength(string phoneNumber)
		{
			return phoneNumber.Length >= 10;
		}

		private void SetError(EditText field, string msg)
		{
			field.Error = msg;
		}

		private void MapEditTexts()
		{
			basicTextFields = new List<EditText>();
			FirstName = FindViewById<EditText>(Resource.Id.new_patient_first_name);
			basicTextFields.Add(FirstName);
			LastName = FindViewById<EditText>(Resource.Id.new_patient_last_name);
			basicTextFields.Add(LastName);
			PrevPharmacyName = FindViewById<EditText>(Resource.Id.prev_pharmacy_name);
			basicTextFields.Add(PrevPharmacyName);
			PrevPharmacyPhone = FindViewById<EditText>(Resource.Id.prev_pharmacy_phone);
			basicTextFields.Add(PrevPharmacyPhone);
			MedicationName = FindViewById<EditText>(Resource.Id.medication_name);
			basicTextFields.Add(MedicationName);
			// Looked up but not added to the required list.
			RXNumber = FindViewById<EditText>(Resource.Id.rx_number);
		}

		private void SetupResetButton()
		{
			var resetButton = FindViewById<Button>(Resource.Id.pocket_new_patient_reset);
			resetButton.Click += (s, e) => Reset();
		}

		internal void Reset()
		{
			// Clears RXNumber as well, then restores the preferred or first pharmacy and clears
			// the error marks.
			RXNumber.Text = MedicationName.Text = PrevPharmacyPhone.Text = PrevPharmacyName.Text = LastName.Text = FirstName.Text = string.Empty;
			_viewModel.InitializeSelectedLocation();
			PharmacyButton.Text = _viewModel.SelectedLocationName;
			ResetValidation();
		}

		internal void ResetValidation()
		{
			foreach(var field in basicTextFields)
				SetError(field, null);
			SetError(PrevPharmacyPhone, null);
		}

		public void SelectPharmacyClicked (int intentId)
		{
			var locationActivity = new Intent (this, typeof (PharmacySelectionActivity));
			new ReturnSelectionBundler (locationActivity).Bundle ("yes");
			StartActivityForResult (locationActivity, intentId);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// A cancelled selection or an unrelated result leaves the current pharmacy unchanged.
			if(requestCode == 7 && resultCode == Result.Ok)
			{
				var newLocationId = new PharmacyBundler(data).UnBundle();
				_viewModel._logger.Info("ralsanex", "location id is {0}", newLocationId);
				// An unknown id stores null, and reading SelectedLocation on the next line then
				// falls back to the preferred or first pharmacy.
				_viewModel.SetPharmacyWithLocationId(newLocationId);
				PharmacyButton.Text = SelectedLocation.display_name;
			}
		}
	}
}
