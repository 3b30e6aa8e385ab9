/*
 * Hosts the form for creating or editing a profile. It builds a ProfileEditorView, binds its
 * controls to ProfileEditorViewModel through a ControlModelMapper and MappedControlBuilder, and
 * reacts to the view model's events. When the view model raises RetrieveProfile, the profile is
 * fetched on a thread-pool thread and the result comes back on the UI thread, which either saves
 * to the database or shows a message dialog. Message dialogs are Android managed dialogs keyed by
 * number, so each one is removed before it is shown again to pick up a new message. A pharmacy
 * picker is started with request code 7, and its result updates the view model.
 */
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.Core.ViewMapper;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;
using ProfileValidator = RalsaNexBusiness.Domain.ProfileValidator;
using ProgressDialog = AldeNix.Core.ProgressDialog;

namespace AldeNix.PocketProfiles
{
    /// <summary>
    /// Because KeyboardHidden and Orientation are declared as handled configuration changes, the
    /// activity is not recreated for them. The fields and the worker-thread callback therefore keep
    /// pointing at the same instance.
    /// </summary>
    [Activity(Label = "RalsaNex - Edit Profile", Theme = "@style/CompatTheme", 
        ScreenOrientation = ScreenOrientation.Portrait,
    ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class EditProfileActivity : NavDrawerActivity<ProfileEditorViewModel>
    {
        /// <summary>
        /// Holds the control-to-model bindings. MapFromModelAll is called once after every binding
        /// is registered and again on each UpdateUI event, to refresh the controls from the model.
        /// </summary>
        private ControlModelMapper _mapper;
        /// <summary>
        /// Registers bindings into _mapper. It is shared with the helper, so the helper's profile
        /// bindings and the auth bindings end up in one mapper.
        /// </summary>
        private MappedControlBuilder _mapBuilder;
        private ProfileActivityHelper _profileActivityHelper;
        /// <summary>
        /// Created in RetrieveProfile and dismissed in PerformRetrieval's UI-thread callback, so it
        /// must exist before the worker finishes.
        /// </summary>
        private ProgressDialog _progressDialog;

        private PersonalInfoView _personalInfoView;

        /// <summary>
        /// The order of steps matters. The helper needs the view from SetupView and the builder
        /// from SetupMappers, and MapFromModelAll runs only after the helper's mappings and
        /// SetupAuthMappings are registered, so every control gets its initial value.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetupView();
            SetupMappers();
            SetupProfileActivityHelper();
            SetupViewModelActions();
            // Keeps the soft keyboard closed when the form first appears.
            Window.SetSoftInputMode(SoftInput.StateHidden);
            SetupInputFilters();
            SetupAuthMappings();

            SetupPharmacySelectionButton();
            SetupSaveButton();
            SetupResetButton();

            _mapper.MapFromModelAll();
            _viewModel.InitializeLocation();

            // The page view is tracked as Create when the username is still editable and as Update
            // otherwise.
            if (_viewModel.AllowUserNameToBeEdited)
                MixpanelService.Track(new MixpanelPageViewEvent("Profiles", "Create"), this);
            else
                MixpanelService.Track(new MixpanelPageViewEvent("Profiles", "Update"), this);
        }

        private void SetupView()
        {
            // ProfileEditorView is held through its PersonalInfoView type, which is what the rest
            // of this class uses for field lookup, activation and error display.
            _personalInfoView = new ProfileEditorView(this, null);
            SetContentView(_personalInfoView);
        }

        private void SetupMappers()
        {
            _mapper = new ControlModelMapper();
            _mapBuilder = new MappedControlBuilder(this, _mapper);
        }

        private void SetupProfileActivityHelper()
        {
            // The helper receives the shared map builder and the view, so the profile bindings it
            // adds land in the same mapper before the initial MapFromModelAll.
            _profileActivityHelper = new ProfileActivityHelper(this, _viewModel.AppConfig, true,
                _viewModel.BasicInfoViewModel, _mapBuilder, _personalInfoView);
            _profileActivityHelper.ShowHideOptionsBasedOnCompany();
            _profileActivityHelper.SetupDateDialog();
            _profileActivityHelper.SetupProfileMappings();
        }

        private void SetupViewModelActions()
        {
            // The editor view model and its BasicInfoViewModel both raise UpdateUI. For each, the
            // controls are refreshed first and field visibility is then recomputed from the
            // pharmacy flags.
            _viewModel.UpdateUI += _mapper.MapFromModelAll;
            _viewModel.UpdateUI += SetupFieldVisibility;
            _viewModel.BasicInfoViewModel.UpdateUI += _mapper.MapFromModelAll;
            _viewModel.BasicInfoViewModel.UpdateUI += SetupFieldVisibility;
            // A true result shows dialog 13, whose Ok finishes the activity with Result.Ok; a
            // false result shows dialog 12, which only closes. Both ids are removed first because
            // a managed dialog is built once and cached, so without RemoveDialog the old message
            // would reappear.
            _viewModel.ProfileSaved += (saved, message) =>
            {
                var args = new Bundle();
                args.PutString("msg", message);
                RemoveDialog(12);
                RemoveDialog(13);
                ShowDialog(saved ? 13 : 12, args);
            };
            _viewModel.RetrieveProfile += RetrieveProfile;
            _viewModel.DisplayError += DisplayError;
        }

        private void SetupPharmacySelectionButton()
        {
            var pharmacyButton = _personalInfoView.GetFieldView<Button>(PersonalInfoView.FormField.Pharmacy);
            // Request code 7 is the code that OnActivityResult checks before applying the chosen
            // pharmacy.
            pharmacyButton.Click += (s, e) => _profileActivityHelper.SelectPharmacyClicked(7);
        }

        void SetupSaveButton()
        {
            var saveButton = _personalInfoView.GetFieldView(PersonalInfoView.FormField.Save);
            // Save and Reset may be absent from the layout; a missing button leaves that action
            // unbound.
            if (saveButton != null)
            {
                saveButton.Click += (s, e) => _viewModel.Save();
            }
        }

        void SetupResetButton()
        {
            var resetButton = _personalInfoView.GetFieldView(PersonalInfoView.FormField.Reset);
            if (resetButton != null)
            {
                resetButton.Click += (s, e) => _viewModel.Reset();
            }
        }

        /// <summary>
        /// Each entry pairs a validator field with its message, and the view shows that message on
        /// that field.
        /// </summary>
        private void DisplayError(Dictionary<ProfileValidator.Field, string> errorMessages)
        {
            foreach (var kvp in errorMessages)
                _personalInfoView.DisplayError(kvp.Value, kvp.Key);
        }

        /// <summary>
        /// Visibility follows the current pharmacy's flags. For example, a pharmacy whose needs_dob
        /// is false gets the date-of-birth field deactivated.
        /// </summary>
        private void SetupFieldVisibility()
        {
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.Comment, _viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.allows_comments);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.DateOfBirth, _viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.needs_dob);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.Email, _viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.needs_email);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.FirstName, _viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.needs_firstname);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.PrescriptionNumber, _viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.needs_rxnumber_proof);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.PatientAuthCode, _viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.needs_profile_patient_auth_code);
        }

        private void SetVisibilityOfFormFieldTo(PersonalInfoView.FormField field, bool isVisible)
        {
            if (isVisible)
                _personalInfoView.Activate(field);
            else
                _personalInfoView.Deactivate(field);
        }

        /// <summary>
        /// Shows a progress dialog and moves the service call off the UI thread, so the screen
        /// stays responsive during validation.
        /// </summary>
        private void RetrieveProfile()
        {
            _progressDialog = ProgressDialog.Show(this, "Validating Profile", "Validating");

            ThreadPool.QueueUserWorkItem(state => { PerformRetrieval(); });
        }

        void PerformRetrieval()
        {
            // This call runs on a thread-pool thread. Everything that touches views or dialogs is
            // sent back through RunOnUiThread.
            RetrieveResult result = _viewModel.RetrieveProfileFromService();

            this.RunOnUiThread(() =>
            {
                // All three message dialogs are removed so that the next ShowDialog rebuilds its
                // dialog with this result's message.
                RemoveDialog(12);
                RemoveDialog(13);
                RemoveDialog(14);
                _progressDialog.Dismiss();

                if (!result.Result)
                {
                    Bundle args = new Bundle();
                    args.PutString("msg", result.Message);
                    // A failure that requires authentication shows dialog 14, whose Ok still saves
                    // to the database. Any other failure shows the plain dialog 12, and a success
                    // saves immediately.
                    int id = result.AuthenticationRequired ? 14 : 12; 
                    ShowDialog(id, args);
                }
                else
                {
                    _viewModel.SaveToDatabase();
                }
            });
        }

        /// <summary>
        /// Runs the first time an id is shown and again after RemoveDialog; args carries the
        /// message under "msg". Each dialog is non-cancelable, so the user can leave it only
        /// through Ok and its action.
        /// </summary>
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            Dialog dialog;
            var builder = new AlertDialog.Builder(this);

            switch (id)
            {
                case 12:
                    builder.SetPositiveButton("Ok", (s, e) =>
                    {
                    });
                    var msg = args.GetString("msg");
                    builder.SetMessage(msg);
                    builder.SetCancelable(false);
                    dialog = builder.Create();

                    break;
                case 13:
                    builder.SetPositiveButton("Ok", (s, e) => ProfileSavedHandler());
                    msg = args.GetString("msg");
                    builder.SetMessage(msg);
                    builder.SetCancelable(false);
                    dialog = builder.Create();

                    break;
                case 14:
                    builder.SetPositiveButton("Ok", (s, e) =>
                    {
                        _viewModel.SaveToDatabase();
                    });
                    msg = args.GetString("msg");
                    builder.SetMessage(msg);
                    builder.SetCancelable(false);
                    dialog = builder.Create();
                    break;
                default:
                    dialog = base.OnCreateDialog(id, args);
                    break;
            }

            return dialog;
        }

        /// <summary>
        /// Returns Result.Ok, which ProfileSelectionActivity checks for its request 10, and closes
        /// the editor.
        /// </summary>
        void ProfileSavedHandler()
        {
            SetResult(Result.Ok);
            Finish();
        }

        void SetupInputFilters()
        {
            // Both PIN fields get the same digits-only filter and the configured maximum PIN
            // length through the helper.
            var dialogHelper = new PinValidationDialogHelper(_viewModel.AppConfig.PIN_MAX_LENGTH);
            var pinEditText = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.Pin);
            dialogHelper.SetupPinField(pinEditText, _viewModel.NumbersOnlyFilter);
            var confirmPinEditText = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.ConfirmPin);
            dialogHelper.SetupPinField(confirmPinEditText, _viewModel.NumbersOnlyFilter);

            var usernameEditText = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.Username);
            // SetFilters replaces the field's filter list. The username is therefore limited by
            // the view model's character filter and to at most 10 characters, both at once.
            usernameEditText.SetFilters(new IInputFilter[]
                {
                    _viewModel.CharactersAndNumbersOnlyInputFilter,
                    new InputFilterLengthFilter(10)
                });
        }

        /// <summary>
        /// Binds username, PIN and confirm-PIN to the profile. Each setter stores a trimmed value
        /// through NullSafeTrim, so " 1234 " is saved as "1234". The username binding is
        /// conditioned on AllowUserNameToBeEdited, while both PIN bindings pass a constant true.
        /// </summary>
        void SetupAuthMappings()
        {
            _mapBuilder.AddEditText(_personalInfoView.GetFieldView(PersonalInfoView.FormField.Username).Id,
                                   () => _viewModel.ProfileViewModel.Profile.userName,
                                   v => _viewModel.ProfileViewModel.Profile.userName = ProfileActivityHelper.NullSafeTrim(v),
                                   () => _viewModel.AllowUserNameToBeEdited,
                                   "Required");

            _mapBuilder.AddEditText(_personalInfoView.GetFieldView(PersonalInfoView.FormField.Pin).Id,
                                   () => _viewModel.ProfileViewModel.Profile.pin,
                                   v => _viewModel.ProfileViewModel.Profile.pin = ProfileActivityHelper.NullSafeTrim(v),
                                   () => true,
                                   "Required");

            _mapBuilder.AddEditText(_personalInfoView.GetFieldView(PersonalInfoView.FormField.ConfirmPin).Id,
                                    () => _viewModel.ProfileViewModel.Profile.ConfirmPin,
                                    v => _viewModel.ProfileViewModel.Profile.ConfirmPin = ProfileActivityHelper.NullSafeTrim(v),
                                    () => true,
                                    "Required");
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            Android.Util.Log.Debug("ralsanex", "QuickRefillActivity.OnActivityResult Result: {0}", resultCode);
            Android.Util.Log.Debug("ralsanex", "QuickRefillActivity.OnActivityResult data is null: {0}", data == null);
            Android.Util.Log.Debug("ralsanex", "QuickRefillActivity.OnActivityResult requestcode is : {0}", requestCode);
            Android.Util.Log.Debug("ralsanex", "QuickRefillActivity.OnActivityResult requestcode == PHARMACY_SELECTION_ACTIVITY: {0}",
                    (requestCode == 7));

            // Only a successful return from the pharmacy picker (request 7) is handled; other
            // codes and cancellations are ignored.
            if ((requestCode == 7) && (resultCode == Result.Ok))
            {
                var pharmacyVM = new PharmacyBundler(data).UnBundle();
                var forceRefresh = new RefreshBundler(data).UnBundle();
                // When the result asks for a refresh, the pharmacy list is reloaded before the
                // chosen pharmacy is set on the view model.
                if (forceRefresh == true)
                {
                    _viewModel.RefreshPharmacyList();
                }
                _viewModel.SetPharmacyWith(pharmacyVM);
            }
        }
    }
}
