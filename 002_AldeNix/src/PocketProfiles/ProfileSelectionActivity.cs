/*
 * Lists saved profiles and puts each use behind a PIN check. Tapping a row stores the profile and
 * action 3, then shows managed dialog 8 with that profile's username and PIN; the dialog calls
 * OnLoginSuccess or OnLoginFailure, which read the stored action and profile. A success clears the
 * per-user failure count and either returns refill data to the caller (action 3) or hands the
 * action to managerViewModel. Failures are counted in private preferences under "lockout_" plus
 * the username, and reaching the configured limit deletes the profile. New profiles are created in
 * EditProfileActivity under request code 10.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using RalsaNexBusiness.Domain;
using AldeNix.Core;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;

namespace AldeNix.PocketProfiles
{
    [Activity(Label = "RalsaNex - Select a Profile", 
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public partial class ProfileSelectionActivity : NavDrawerActivity<ProfileSelectionViewModel>
    {
        /// <summary>
        /// _invokedAction and profile carry state from the call that opened the PIN dialog to that
        /// dialog's success or failure callback.
        /// </summary>
        ManageProfilesViewModel managerViewModel;
        int _invokedAction;
        Profile profile;

        /// <summary>
        /// Reports navProfileEditor as this screen's drawer item.
        /// </summary>
        protected override int SelectedNavDrawerItem
        {
            get { return Resource.Id.navProfileEditor; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MixpanelService.Track(new MixpanelPageViewEvent("Profiles", "List"), this);

            SetupManagerViewModel();
            SetContentView(Resource.Layout.ProfileSelector);

            SetupListView();
            var createNewProfile = FindViewById(Resource.Id.createNewProfile);
            if (createNewProfile != null)
            {
                // An empty username opens the editor for a new profile.
                createNewProfile.Click += (s, e) => ShowProfileEditor(string.Empty);
            }
            var manageProfiles = FindViewById(Resource.Id.manageProfiles);
            if (manageProfiles != null)
            {
                manageProfiles.Click += (s, e) => StartActivity(typeof(ManageProfilesActivity));
            }
        }
        
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Request 10 with Result.Ok is what EditProfileActivity returns after a successful
            // save.
            if (requestCode == 10 && resultCode == Result.Ok)
            {
                managerViewModel.NewProfileWasAdded();
            }
        }

        /// <summary>
        /// Both handlers first select only the given row, then prepare managerViewModel for removal
        /// or editing.
        /// </summary>
        internal void OnProfileDeleteSelected(int indexOfProfileToDelete)
        {
            SelectOnlyProfileAt(indexOfProfileToDelete);
            managerViewModel.SetUpForRemoval();
        }

        internal void OnProfileEditSelected(int indexOfProfileToEdit)
        {
            SelectOnlyProfileAt(indexOfProfileToEdit);
            managerViewModel.SetupForEditing();
        }

        /// <summary>
        /// The action code is kept in a field because the dialog callbacks receive only the
        /// username. The PIN and username travel to OnCreateDialog in the bundle.
        /// </summary>
        void ShowValidationPopup(string userName, string pin, int invokedAction)
        {
            _invokedAction = invokedAction;
            var bundle = new Bundle();
            bundle.PutString("pin", pin);
            bundle.PutString("userName", userName);
            ShowDialog(8, bundle);
        }

        void SetupListView()
        {
            var listView = FindViewById<ListView>(Resource.Id.listview);
            listView.ItemClick += ProfileClicked;
            listView.Adapter = new ProfileListAdapter(this, _viewModel.GetProfiles());
        }

        void ShowProfileEditor(string userName)
        {
            var intent = new Intent(this, typeof(EditProfileActivity));
            intent.BundleProfile(userName);
            // Started for a result, so a saved profile comes back through OnActivityResult with
            // request 10.
            StartActivityForResult(intent, 10);
        }

        void ProfileClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The tapped profile is kept for FilterPrescriptionPassedInFor after a valid PIN.
            profile = _viewModel.GetProfileAtIndex(e.Position);
            ShowValidationPopup(profile.userName, profile.pin, 3);
        }

        /// <summary>
        /// Ids 4 to 7 are fixed alerts shown by the helper methods at the end of the class; id 8 is
        /// the PIN dialog.
        /// </summary>
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            Dialog dialog = null;

            var builder = new AlertDialog.Builder(this);

            switch (id)
            {
                case 4:
                    builder.SetMessage("No Profile selected");
                    builder.SetCancelable(false);
                    builder.SetPositiveButton("Ok", (s, e) => { });
                    dialog = builder.Create();
                    break;
                case 5:
                    builder.SetMessage("No Profile present");
                    builder.SetCancelable(false);
                    builder.SetPositiveButton("Ok", (s, e) => { });
                    dialog = builder.Create();
                    break;
                case 6:
                    builder.SetMessage("More than Profile chosen. Choose one.");
                    builder.SetCancelable(false);
                    builder.SetPositiveButton("Ok", (s, e) => { });
                    dialog = builder.Create();
                    break;
                case 7:
                    builder.SetMessage("Could not delete profile. Please report the issue.");
                    builder.SetCancelable(false);
                    builder.SetPositiveButton("Ok", (s, e) => { });
                    dialog = builder.Create();
                    break;

                case 8:

                    // The PIN that is typed in is compared with the stored PIN from the bundle.
                    // The callbacks read the username from the args this dialog was built with,
                    // and RemoveDialog(8) after a lockout drops the cached instance.
                    dialog = new PinValidationDialogHelper(_viewModel.MaxPinLength)
                        .CreateDialog(8,
                            this,
                            actionToExecuteIfPinValid: () => OnLoginSuccess(args.GetString("userName")),
                            actionToExecuteIfPinNotValid: () => OnLoginFailure(args.GetString("userName")),
                            numbersOnlyFilter: _viewModel.NumbersOnlyFilter,
                            pinToCompareWith: args.GetString("pin")
                        );
                    dialog.Show();
                    break;

                default:
                    dialog = base.OnCreateDialog(id, args);
                    break;
            }

            return dialog;
        }

        void OnLoginSuccess(string username)
        {

            // A valid PIN resets this username's failure counter to 0.
            var prefs = GetPreferences(FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.PutInt("lockout_" + username, 0);
            editor.Commit();

            // Action 3 is the list-tap path: the passed-in prescriptions are filtered for the
            // chosen profile and returned to the caller. Any other action code is passed to
            // managerViewModel to finish.
            if (_invokedAction == 3)
            {
                _viewModel.FilterPrescriptionPassedInFor(profile);
                Close(username);
            }
            else
            {
                if (_invokedAction == (int)ManageProfilesViewModel.InvokedAction.DeleteProfile)
                    MixpanelService.Track(new MixpanelPageViewEvent("Profiles", "Delete"), this);

                managerViewModel.ProceedPostValidation(username, _invokedAction);
            }
        }
        public void OnLoginFailure(string username)
        {
            var prefs = GetPreferences(FileCreationMode.Private);
            // Example with LockoutAttempts 3: the first failure stores 1 and reports 2 attempts
            // remaining. The third failure stores 3, matches the limit, and the profile is
            // deleted.
            int numberOfAttemptsForProfile = prefs.GetInt("lockout_" + username, 0);
            numberOfAttemptsForProfile++;

            var editor = prefs.Edit();
            editor.PutInt("lockout_" + username, numberOfAttemptsForProfile);
            editor.Commit();

            var alertDialogBuilder = new AlertDialog.Builder(this);
            var appConfig = AppConfig.i;
            if (numberOfAttemptsForProfile == appConfig.LockoutAttempts)
            {

                alertDialogBuilder.SetTitle("Invalid Password")
                               .SetMessage("The username/password combination did not match.\n" +
                                 "This profile has been removed.")
                               .SetPositiveButton(Android.Resource.String.Ok, (s, e) => { })
                               .Show();

                // The counter key is removed and the profile is deleted through the same
                // DeleteProfile action as a user-chosen delete. The cached PIN dialog is then
                // discarded.
                editor.Remove("lockout_" + username);
                editor.Commit();
                managerViewModel.ProceedPostValidation(username, (int)ManageProfilesViewModel.InvokedAction.DeleteProfile);
                RemoveDialog(8);
            }
            else
            {
                alertDialogBuilder.SetTitle("Invalid Password")
                    .SetMessage("The username/password combination did not match.\n" +
                    "You have " + (appConfig.LockoutAttempts - numberOfAttemptsForProfile) + " attempts remaining before the profile will be removed.")
                    .SetPositiveButton(Android.Resource.String.Ok, (s, e) => { })
                    .Show();
            }
        }

        void Close(string userName)
        {
            // Returns the username, the passed-in prescriptions and SubmissionMethod.ViaProfile to
            // the caller with Result.Ok.
            var intent = new Intent();
            intent.BundleRefillData(userName, _viewModel.PrescriptionsPassedIn, SubmissionMethod.ViaProfile);
            SetResult(Result.Ok, intent);
            Finish();
        }
        void ShowNoProfileSelectedAlert()
        {
            ShowDialog(4);
        }
  
        void ShowNoProfileMessage()
        {
            ShowDialog(5);
        }
  
        void ShowMultipleProfileFoundAlert()
        {
            ShowDialog(6);
        }
        void ShowCouldNotDeleteProfileAlert()
        {
            ShowDialog(7);
        }
    }
}
