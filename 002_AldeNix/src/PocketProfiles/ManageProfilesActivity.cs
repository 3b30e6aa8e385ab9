/*
 * Shows the stored profiles as a radio-button list and turns events raised by
 * ManageProfilesViewModel into dialogs, editor launches and list rebuilds. Add opens
 * EditProfileActivity directly, while edit and remove go through the view model. The view model
 * can ask for a PIN check through ShowValidationPopup, which stores the requested action in
 * _invokedAction and opens dialog 8. The login callbacks read that field back, so it must be set
 * before the dialog appears. Failed PIN attempts are counted per user name in the activity's
 * private preferences, and reaching the configured limit deletes the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using A = Android;
using Android.Util;
using AldeNix.Core;
using AldeNix.Core.ViewMapper;
using AldeNix.Core.ViewModels;
using AldeNix.Core.Adapters;
using AldeNix.Core.Extensions;
using AldeNix.Core.Bundlers;
using AldeNix.Mixpanel;

namespace AldeNix.PocketProfiles
{
	[Activity (Label = "RalsaNex - Manage Profiles", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]			
	public class ManageProfilesActivity : NavDrawerActivity<ManageProfilesViewModel>
	{
		private SelectableViewModelAdapter _adapter;
		/// <summary>
		/// Written only by ShowValidationPopup and read by OnLoginSuccess, because the PIN dialog
		/// callbacks receive just the user name.
		/// </summary>
		private int _invokedAction;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			MixpanelService.Track (new MixpanelPageViewEvent("Profiles", "List"), this);
			Log.Error("ELVETEC", "onCreate ManageProfilesActivity");

			SetContentView (Resource.Layout.ManageProfilesView);

			_viewModel.ShowProfileEditor += ShowProfileEditor;
			_viewModel.ShowValidationPopup += ShowValidationPopup;
			// Dialog ids 4 to 7 match the alert cases in OnCreateDialog.
			_viewModel.ShowNoProfilePresentMessage += () => ShowDialog (5);
			_viewModel.ShowNoProfileSelectedMessage += () => ShowDialog (4);
			_viewModel.ShowMoreThanOneSelectedMessage += () => ShowDialog (6);
			_viewModel.ShowCouldNotDeleteProfileMessage += () => ShowDialog (7);
			_viewModel.UpdateUI += SetupListView;
			
			SetupListView ();	
			SetupButtons ();	
		}

		void SetupButtons ()
		{
			var btnAdd = FindViewById<Button> (Resource.Id.btnAdd);
			// Add bypasses the view model and opens the editor with an empty user name.
			btnAdd.Click += (s, e) => ShowProfileEditor(String.Empty);
			
			var btnEdit = FindViewById<Button> (Resource.Id.btnEdit);
			btnEdit.Click += (s, e) => _viewModel.SetupForEditing();
			
			var btnRemove = FindViewById<Button> (Resource.Id.btnRemove);
			btnRemove.Click += (s, e) => _viewModel.SetUpForRemoval ();
		}

		void SetupListView ()
		{
			var listView = FindViewById<ListView> (Resource.Id.profileListView);
			// Cast requires every profile view model to implement ISelectableViewModel, otherwise
			// ToList throws InvalidCastException.
			var selectableProfiles = _viewModel.ProfileViewModels.Cast<ISelectableViewModel> ().ToList ();
			// A new adapter is built on every call, including each UpdateUI event, and row taps
			// reach the view model through ProfileWasSelected.
			_adapter = new SelectableViewModelAdapter (this, Resource.Layout.ListViewRadioItem, Resource.Id.radioBtn, selectableProfiles, ProfileWasSelected, true);
			listView.Adapter = _adapter;
		}

		void ProfileWasSelected (int index, bool selected)
		{
			_viewModel.ProfileWasSelected (index, selected);
		}

		void ShowValidationPopup (string userName, string pin, int invokedAction)
		{
			_invokedAction = invokedAction;

			Bundle data = new Bundle ();
			data.PutString ("pin", pin);
			data.PutString ("userName", userName);
			// Android calls OnCreateDialog for id 8 only on first use or after RemoveDialog(8), so
			// the pin and userName captured there come from that creation.
			ShowDialog (8, data);
		}

		void ShowProfileEditor (string userName)
		{
			Intent intent = new Intent (this, typeof(EditProfileActivity));
			intent.BundleProfile (userName);
			// Request code 10 is the one OnActivityResult checks.
			this.StartActivityForResult (intent, 10);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Only an Ok result from the editor refreshes the view model; cancelled or other
			// results are ignored.
			if (requestCode == 10 && resultCode == Result.Ok) {
				_viewModel.NewProfileWasAdded ();
			}
		}

		protected override Dialog OnCreateDialog (int id, Bundle args)
		{
			Dialog dialog = null;
			var builder = new AlertDialog.Builder (this);

			switch (id) {
				case 4: // no profile selected
					builder.SetMessage ("No Profile selected");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate { });
					dialog = builder.Create ();
					break;
				case 5: // no profile present
					builder.SetMessage ("No Profile present");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate { });
					dialog = builder.Create ();
					break;
				case 6: // more than one selected
					builder.SetMessage ("More than Profile chosen. Choose one.");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate { });
					dialog = builder.Create ();
					break;
				case 7: // could not delete profile
					builder.SetMessage ("Could not delete profile. Please report the issue.");
					builder.SetCancelable (false);
					builder.SetPositiveButton ("Ok", delegate { });
					dialog = builder.Create ();
					break;
				case 8: // password validation dialog
					// The closures read userName from args when they run, not when the dialog is
					// built.
					Action onLoginSuccess = () => OnLoginSuccess (args.GetString ("userName"));
					Action onLoginFailure = () => OnLoginFailure (args.GetString ("userName"));
					dialog = new PinValidationDialogHelper(_viewModel.MaxPinLength)
							.CreateDialog (8, this, onLoginSuccess, onLoginFailure, 
								_viewModel.NumbersOnlyFilter, args.GetString ("pin"));
					dialog.Show ();
					break;
				default:
					dialog = base.OnCreateDialog (id, args);
					break;
			}
			return dialog;
		}
		
		public void OnLoginSuccess (string username)
		{	
			// Counters live in this activity's private preferences under "lockout_" plus the user
			// name, so each user has a separate count.
			var preferences = GetPreferences(FileCreationMode.Private);
			var editor = preferences.Edit ();
			editor.PutInt ("lockout_" + username, 0);
			editor.Commit();
		
			// Only the delete action is tracked; other actions go straight to the view model.
			if (_invokedAction == (int)ManageProfilesViewModel.InvokedAction.DeleteProfile) {
				MixpanelService.Track (new MixpanelPageViewEvent("Profiles", "Delete"), this);
			} 
			
			_viewModel.ProceedPostValidation (username, _invokedAction);
		}
	
		public void OnLoginFailure (string username)
		{
			var preferences = GetPreferences(FileCreationMode.Private);	
			// A missing key reads as 0, so the first failure stores 1. With LockoutAttempts 3,
			// failures store 1 and 2 and report 2 and then 1 attempts remaining, and the third
			// triggers removal.
			int count = preferences.GetInt ("lockout_" + username, 0); 
			count++;
			var editor = preferences.Edit();
			editor.PutInt ("lockout_" + username, count);
			editor.Commit();
	
			var builder = new A.App.AlertDialog.Builder (this);
			var cfg = AppConfig.i;
			// The check is equality, so removal fires only on the attempt whose count exactly
			// reaches the limit.
			if (count == cfg.LockoutAttempts) {
				builder.SetTitle ("Invalid Password");
				var msg = "The username/password combination did not match.\nThis profile has been removed.";
		
				builder.SetMessage (msg).SetPositiveButton (Android.Resource.String.Ok, delegate {}).Show ();

				// Dropping the key means a later profile with the same name starts counting from
				// 0.
				editor.Remove("lockout_" + username);
				editor.Commit();

				// remove profile
				_viewModel.ProceedPostValidation(username, (int)ManageProfilesViewModel.InvokedAction.DeleteProfile);
				// Discarding the cached dialog forces the next ShowDialog(8) to rebuild it with
				// fresh arguments.
				RemoveDialog (8);
			} else { 
				builder.SetTitle ("Invalid Password");
				var msg = "The username/password combination did not match.\nYou have " + 
					(cfg.LockoutAttempts - count) + " attempts remaining before the profile will be removed.";
				builder.SetMessage (msg).SetPositiveButton (Android.Resource.String.Ok, delegate {}).Show ();
			}
		}

	}
}
