/*
 * Collects prescription numbers, typed in or scanned as barcodes, and returns them in the result
 * intent when the screen is closed or Back is pressed. The launching intent supplies an optional
 * profile_id, a location_id and a scan map. The profile id decides whether a history section is
 * shown. The scan map decides which part of a scanned code becomes the number. The list shows a
 * "New Prescriptions" section and a "History" section, and it is rebuilt whenever the view model
 * raises UpdateUI. View model messages map to dialogs 2, 9, 10 and 11.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;

using AldeNix.Core;
using ZXing.Mobile;
using AldeNix.Core.Adapters;
using AldeNix.Core.Extensions;
using AldeNix.Core.ViewModels;
using AldeNix.Core.Bundlers;

namespace AldeNix.PocketRefills
{
	[Activity (Label = "RalsaNex - Manage Prescriptions", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]			
	public class MultiRefillActivity : NavDrawerActivity<MultiRefillViewModel>
	{
		/// <summary>
		/// Number of characters kept from a scanned code when no scan map is supplied.
		/// </summary>
		private const int DEFAULT_MAX_SCAN_LENGTH = 7;
		
		int numCharsToAccept = DEFAULT_MAX_SCAN_LENGTH; 
		/// <summary>
		/// Characters dropped from the start of a scanned code before the kept part.
		/// </summary>
		int numCharsToSkip = 0;
		private bool hasProfile;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			
			// This should either have profile OR pharmacyId set.
			int profileId = Intent.GetIntExtra ("profile_id", -1);
		    Log.Error("MULTI_REFILL_ACTIVITY", string.Format("Profile ID: " + profileId));
			
			hasProfile = (profileId != -1);
			if (hasProfile) {
				_viewModel.SetProfileWithId (profileId);
			}
			
			// Runs before SetContentView because it only reads the intent and sets view model
			// state.
			SetupScanMap ();
			
			SetContentView (Resource.Layout.MultiRefillActivity);
			
			SetupViewModelEvents ();
			SetupMapping ();
			SetupButtons ();
			
			UpdateUI ();
			
			SupressKeyboard ();
		}

		void SetupScanMap ()
		{
			var scanMap = new ScanMapBundler(this.Intent).UnBundle();
			var locationId = Intent.GetStringExtra ("location_id");
 
			_viewModel.SetPharmacyLocationId (locationId);

			// The scan map is "skip,accept", so "2,7" drops 2 characters and keeps 7. A
			// non-numeric part makes int.Parse throw, and a map without a comma throws
			// IndexOutOfRangeException.
			if (!string.IsNullOrWhiteSpace (scanMap)) {
				string[] parts = scanMap.Split (new[] { ',' });
				numCharsToSkip = int.Parse (parts [0]);
				numCharsToAccept = int.Parse (parts [1]);
			}
		}

		void SetupViewModelEvents ()
		{
			_viewModel.ShowNoRxNumberToAddMessage += () => ShowDialog (11);
			_viewModel.ShowNoRxNumberSelectedMessage += () => ShowDialog (2);
			_viewModel.ShowNoRxNumberPresentMessage += () => ShowDialog (9);
			_viewModel.ShowRxNumberAlreadyPresentMessage += () => ShowDialog (10);
			_viewModel.UpdateUI += UpdateUI;
		}

		void SetupButtons ()
		{
			// Close and Back share Close, so the collected list is returned either way.
			this.FindViewById (Resource.Id.btnClose).Click += (s, e) => Close ();
			this.FindViewById (Resource.Id.btnRemove).Click += (s, e) => _viewModel.SetUpForRemoval ();
			this.FindViewById (Resource.Id.btnSelectAll).Click += (s, e) => _viewModel.SelectAll ();
			this.FindViewById (Resource.Id.btnUnselectAll).Click += (s, e) => _viewModel.UnSelectAll ();	
			this.FindViewById (Resource.Id.btnAdd).Click += (s, e) => AddRxNumberClicked ();	
		}

		public override void OnBackPressed ()
		{
			Close ();
		}

		void SupressKeyboard ()
		{
			EditText etRefillNumber = FindViewById<EditText> (Resource.Id.etRefillNumber);
			this.HideKeyboard (etRefillNumber);
		}

		void Close ()
		{
			SupressKeyboard ();

			// The intent carries no target and serves only to hold the prescription list as result
			// data.
			var intent = new Android.Content.Intent (String.Empty);
			intent.BundlePrescriptions(_viewModel.RxNumberList);
			this.SetResult (Android.App.Result.Ok, intent);

			this.Finish ();
		}

		void UpdateUI ()
		{
			var etRefillNumber = FindViewById<EditText> (Resource.Id.etRefillNumber);
			// Each UpdateUI clears the entry field and hides the keyboard.
			etRefillNumber.Text = string.Empty;
			
			this.HideKeyboard (etRefillNumber);
			
			var prescriptionListView = FindViewById<ListView> (Resource.Id.lvPrescriptions);
		    var historyList = _viewModel.PrescriptionHistoryViewModels;
		    var newList = _viewModel.NewPrescriptionViewModels;

			var adapter = new CompositeAdapter ();
			adapter.Add ( new CompositeAdapter (
							new SingleStringAdapter (this, "New Prescriptions", Resource.Layout.ListViewItem1, Resource.Id.lblBold),
							new TwoLineCheckedAdapter (this, newList.Cast<TwoLineCheckedViewModel> ().ToList (), Resource.Layout.ListViewItem2))); 

			// Without a profile, the history rows are replaced by a single notice row.
			if (hasProfile) {
				adapter.Add (
					new CompositeAdapter (
							new SingleStringAdapter (this, "History", Resource.Layout.ListViewItem1, Resource.Id.lblBold),
							new TwoLineCheckedAdapter (this, historyList.Cast<TwoLineCheckedViewModel> ().ToList (), Resource.Layout.ListViewItem2))); 
			} else {
				adapter.Add (
					new CompositeAdapter (
							new SingleStringAdapter (this, "History", Resource.Layout.ListViewItem1, Resource.Id.lblBold),
							new SingleStringAdapter (this, "Profile Required for History.", Resource.Layout.ListViewItem5, Resource.Id.lblBold)));				
			}

			prescriptionListView.Adapter = adapter;
		}

		void SetupMapping ()
		{
			var etRefillNumber = FindViewById<EditText> (Resource.Id.etRefillNumber);
			if (_viewModel.SetNumberInputType) {
				etRefillNumber.InputType = Android.Text.InputTypes.ClassNumber;
			}
			// These two filters replace any filters the layout set; the length filter caps input
			// at RxNumberMaxLength characters.
			etRefillNumber.SetFilters (new Android.Text.IInputFilter[] { _viewModel.InputFilter, new Android.Text.InputFilterLengthFilter (_viewModel.RxNumberMaxLength) });
			
			View scanButtonRow = this.FindViewById (Resource.Id.llAddScanAndCancel);
			if (_viewModel.EnableScanning) {
				// A null scan result is ignored, so nothing is added.
				scanButtonRow.Click += async (s, e) => {
					var scanner = new MobileBarcodeScanner (this);
					
					var result = await scanner.Scan ();
					
					if (result != null) {
						RunOnUiThread (() => {
							OnScanResult (result);
						});
					}
				};
			} else {
				scanButtonRow.Visibility = ViewStates.Gone;
			}
		}

		void OnScanResult (ZXing.Result result)
		{
			string prescription = result.Text;
			
			// Worked cases with skip 2 and accept 7: "AB1234567XY" (length 11) has end 9 within it
			// and yields "1234567"; "AB123" (length 5) keeps 5-2=3 characters, "123"; "AB" yields
			// an empty string; "A" is shorter than skip and is added whole.
			if (prescription.Length >= numCharsToSkip) {
				int charsTillEnd = numCharsToSkip + numCharsToAccept;
				int numCharsWeCanTakeNow = charsTillEnd > prescription.Length ? prescription.Length - numCharsToSkip : numCharsToAccept;
				_viewModel.AddRxNumber (prescription.Substring (numCharsToSkip, numCharsWeCanTakeNow));
			} else {
				_viewModel.AddRxNumber (prescription);
			}
		}

		void AddRxNumberClicked ()
		{
			var refillNumberValue = FindViewById<EditText> (Resource.Id.etRefillNumber);
			// The raw text goes to the view model unchanged, with no trimming or checks here.
			_viewModel.AddRxNumber (refillNumberValue.Text);
		}

		/// <summary>
		/// Ids match the view model events wired in SetupViewModelEvents.
		/// </summary>
		protected override Dialog OnCreateDialog (int id, Bundle args)
		{
			Dialog dialog = null;
			var builder = new AlertDialog.Builder (this);

			switch (id) {
				case 2: // no prescription selected
					builder.SetMessage ("No Prescription selected");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate {});
					dialog = builder.Create ();
					break;
				case 9: // no prescription present
					builder.SetMessage ("No Prescription present");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate {});
					dialog = builder.Create ();
					break;
				case 10: // Prescription already present
					builder.SetMessage ("Prescription already present");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate {});
					dialog = builder.Create ();
					break;
				case 11: // Nothing to add
					builder.SetMessage ("Nothing to add");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate {});
					dialog = builder.Create ();
					break;
				default:
					dialog = base.OnCreateDialog (id, args);
					break;
			}
			return dialog;
		}
	}
}
