/*
 * Lets the user submit a refill for the view model's prescription list, with a delivery-option
 * spinner, an optional comment box and a pickup-location button. Controls are bound to the view
 * model through ControlModelMapper and MappedControlBuilder, then filled once with
 * MapFromModelAll. Pressing Refill calls the view model, which raises either the no-selection
 * message or PerformRefillSubmission. Submission runs on a thread-pool thread behind a progress
 * dialog. Back on the UI thread, a single result shows dialog 3, and several results open
 * RefillResponseActivity through AppConfig.i.ActivityArguments. Both paths end by finishing with
 * Ok. Pharmacy selection is a round trip under request code 7.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using AldeNix.Core;
using AldeNix.Core.Extensions;
using AldeNix.Core.Bundlers;
using AldeNix.Core.ViewMapper;
using AldeNix.Core.ViewModels;
using AldeNix.PocketProfiles;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness;
using System.Threading;
using AldeNix.PocketLocations;

namespace AldeNix.PocketRefills
{
	[Activity (Label = "RalsaNex - Refill via Profile", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]		
	public class IntegratedRefillActivity : NavDrawerActivity<IntegratedRefillViewModel>
	{
		/// <summary>
		/// Created in PerformRefillSubmission and dismissed in DoSubmission's UI-thread callback.
		/// </summary>
		AldeNix.Core.ProgressDialog progressDialog;
		ControlModelMapper _mapper;
		MappedControlBuilder _mapBuilder;
		ArrayAdapter<string> adapter;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.IntegratedRefillview);

			var btnRefill = FindViewById<Button> (Resource.Id.btnRefill);
			btnRefill.Click += (s, e) => _viewModel.RefillClicked();

			// set the map the fields
			_mapper = new ControlModelMapper ();
			_mapBuilder = new MappedControlBuilder (this, _mapper);

			// Spinner entries are the delivery option names in list order.
			adapter = this.CreateSpinnerArrayAdapter (_viewModel.DeliveryOptionList.Select (p => p.Name));
			_mapBuilder.AddSpinner (Resource.Id.spClinic, adapter,
				()=>_viewModel.SelectedDeliveryOption,
				v=>_viewModel.SelectedDeliveryOption = v, 
				()=>true); 

			// Must come after _mapBuilder exists, because the comment box is registered through
			// it.
			SetupComment ();

			_viewModel.UpdateUI += UpdateUI;

			_viewModel.ShowNoRxNumberSelectedMessage += () => ShowDialog (2);
			_viewModel.PerformRefillSubmission += PerformRefillSubmission;

			UpdateUI ();
			// Runs after all bindings are registered; a binding added later would miss this
			// initial fill from the view model.
			_mapper.MapFromModelAll ();

			var selectLocationButton = FindViewById<Button> (Resource.Id.btnChangeLocation);
			selectLocationButton.Click += selectLocationButton_Click;

			if (!_viewModel.Company.allows_pickup_location_change) {
				selectLocationButton.Visibility = ViewStates.Gone;
			}

			// Subscribed before InitPharmacySelector, so a PharmacySet raised during that call
			// already updates the button text.
			_viewModel.PharmacySet += (p) => {
				selectLocationButton.Text = p.display_name;
			};

			_viewModel.InitPharmacySelector ();
		}

		void selectLocationButton_Click (object sender, EventArgs e)
		{
			Android.Content.Intent intent = new Android.Content.Intent(this, typeof(PharmacySelectionActivity));
			var bundler = new ReturnSelectionBundler (intent);
			bundler.Bundle ("yes");
			// Request code 7 routes the selected pharmacy back to OnActivityResult.
			this.StartActivityForResult (intent, 7);
		}
			
		protected override void OnResume ()
		{
			base.OnResume ();
			// Also rebuilt on resume, so the list reflects changes made while another activity was
			// in front.
			UpdateUI ();
		}

		void UpdateUI ()
		{
			var prescriptionListView = FindViewById<ListView> (Resource.Id.lvPrescriptions);
			var _selectableList = _viewModel.RxNumberViewModels.Cast<ISelectableViewModel> ().ToList ();
			var adapter = new PrescriptionListAdapter(this, _viewModel.PrescriptionList, true);
			prescriptionListView.Adapter = adapter;
		}

		void SetupComment ()
		{
			var etComments = FindViewById<EditText> (Resource.Id.etComments);

			// With no company the comment box is hidden and never bound, so Comment is not set
			// from this screen.
			if (_viewModel.Company == null) {
				etComments.Visibility = ViewStates.Gone;
				return;
			}

			etComments.Visibility = _viewModel.allows_comments ? ViewStates.Visible : ViewStates.Gone;

			if (_viewModel.allows_comments) {
				// Input is passed through NullSafeTrim before it is stored in Comment.
				_mapBuilder.AddEditText (Resource.Id.etComments,
					() => _viewModel.Comment,
					v => _viewModel.Comment = ProfileActivityHelper.NullSafeTrim (v),
					() => true, null);
			}
		}

		void PerformRefillSubmission ()
		{
			this.progressDialog = AldeNix.Core.ProgressDialog.Show (this, "Submitting Refill Request", "Submitting");

			// The submission call is kept off the UI thread; only the dialog handling returns to
			// it.
			ThreadPool.QueueUserWorkItem (state => {
				DoSubmission();
			});
		}

		private void DoSubmission(){
			_viewModel.SubmitRefillRequest();
			RunOnUiThread (() => {

				progressDialog.Dismiss();

				// For a single result, dialog 3 shows GetRefillResultMessage. Otherwise the
				// results are handed to RefillResponseActivity through shared AppConfig state
				// under request code 9.
				if(_viewModel.SubmissionResult.SingleResult){
				ShowDialog(3);
				}else{
					AppConfig.i.ActivityArguments = _viewModel.SubmissionResult.RefillResults;
					Intent intent = new Intent (this, typeof(RefillResponseActivity));
					this.StartActivityForResult(intent, 9);
				}
			});
		}

		protected override Dialog OnCreateDialog (int id, Bundle args)
		{
			Dialog dialog = null;
			var builder = new AlertDialog.Builder (this);

			switch (id) {
				case 2: // no prescription selected
					builder.SetMessage ("No Prescription selected");
					builder.SetPositiveButton ("Ok", delegate { });
					builder.SetCancelable (false);
					dialog = builder.Create ();
					break;
				case 3: // completed
					var msg = _viewModel.GetRefillResultMessage();
					builder.SetMessage (msg);
					builder.SetPositiveButton ("Ok", syncComplete);
					builder.SetCancelable (false);
					dialog = builder.Create ();
					break;
				default:
					dialog = base.OnCreateDialog (id, args);
					break;
			}
			return dialog;
		}

		void syncComplete (object sender, EventArgs e)
		{
			// Dropping the cached dialog means a later dialog 3 is rebuilt with a fresh result
			// message.
			RemoveDialog(3);
			SetResult (Result.Ok);
			this.Finish ();
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Any return from the response screen, whatever its result code, finishes this
			// activity with Ok.
			if (requestCode == 9) {
				SetResult (Result.Ok); 
				this.Finish();
			}

			if (requestCode == 7) {
				Log.Info ("ralsanex", "back from pharmacy selection with result code ok = {0}", resultCode == Result.Ok);

				// The location id is read and applied only when the selection screen returned Ok.
				if (resultCode == Result.Ok) {
					string newlocationId = new PharmacyBundler (data).UnBundle ();
					bool? newResult = new RefreshBundler(data).UnBundle();

					_viewModel.SetPharmacyWith (newlocationId);
				}
			}
		}
	}
}
