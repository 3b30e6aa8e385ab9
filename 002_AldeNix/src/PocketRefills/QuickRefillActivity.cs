/*
 * Runs the quick refill form: it builds a QuickRefillView, binds its fields to
 * QuickRefillViewModel through a ControlModelMapper and MappedControlBuilder, and hooks view-model
 * events that reshape the form, show validation errors and start submission. Setup order in
 * OnCreate matters, because the mapper must exist before controls are registered and the delivery
 * adapter must exist before RefreshDeliveryOptions or any UpdateUI handler runs. Three child
 * screens report back through OnActivityResult by request code: 7 for pharmacy selection, 11 for
 * managing prescriptions and 12 for review, whose Ok result also closes this screen with Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.Core.Extensions;
using AldeNix.Core.ViewMapper;
using AldeNix.PocketProfiles;
using ActivityEx = AldeNix.Core.Extensions.ActivityEx;
using Log = Android.Util.Log;

namespace AldeNix.PocketRefills
{
    [Activity(Label = "RalsaNex - Quick Refill", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.KeyboardHidden))]
    public class QuickRefillActivity : NavDrawerActivity<QuickRefillViewModel>
    {
        /// <summary>
        /// Registers each form control with _mapper, together with a getter and a setter on the
        /// view model.
        /// </summary>
        private MappedControlBuilder _mapBuilder;
        /// <summary>
        /// Holds the control bindings; MapFromModelAll is called after every model change here so
        /// the controls show current values.
        /// </summary>
        private ControlModelMapper _mapper;
        private ProfileActivityHelper _profileActivityHelper;
        private PersonalInfoView _view;
        /// <summary>
        /// Backs the delivery spinner; RefreshDeliveryOptions refills this same adapter in place
        /// instead of replacing it.
        /// </summary>
        private ArrayAdapter<string> _deliveryOptionsAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _view = new QuickRefillView(this,null);
            SetContentView(_view);
            // Keeps the soft keyboard closed when the form first opens.
            Window.SetSoftInputMode(SoftInput.StateHidden);
            _profileActivityHelper = new ProfileActivityHelper(this, _viewModel.AppConfig, false, _viewModel.BasicInfoViewModel, _mapBuilder, _view);
            InitializeMappers();
            SetupViewModelActions();
            SetupProfileActivityHelper();
            SetupDeliveryOptionsSpinner();
            RefreshDeliveryOptions();
            SetupComment();
            SetupPrescriptionsButton();
            SetupRefillButton();
            SetupResetButton();
            SetupLocationChooser();
            Android.Util.Log.Info("QUICK_REFILL_ACTIVITY", "Mapping all from model");
            // Pushes all view-model values into the newly bound controls before the location is
            // initialized.
            _mapper.MapFromModelAll();
            _viewModel.InitializeLocation();
            // Manage prescriptions is enabled only when the view model allows it; OnActivityResult
            // repeats this after a new pharmacy is picked.
            _view.GetFieldView(PersonalInfoView.FormField.ManagePrescription).Enabled = _viewModel.ManagePrescriptionsIsEnabled;
            // Queued view-model actions run last, once every control and handler is in place.
            foreach (var action in _viewModel.ActionsToRunOnLoad)
                action();
        }

        private void InitializeMappers()
        {
            _mapper = new ControlModelMapper();
            _mapBuilder = new MappedControlBuilder(this, _mapper);
        }

        private void SetupViewModelActions()
        {
            // The refill view model and its nested BasicInfoViewModel both raise UpdateUI, and
            // each one triggers the same visibility pass and a full remap.
            _viewModel.UpdateUI += SetupFieldVisibility;
            _viewModel.UpdateUI += _mapper.MapFromModelAll;
            _viewModel.BasicInfoViewModel.UpdateUI += SetupFieldVisibility;
            _viewModel.BasicInfoViewModel.UpdateUI += _mapper.MapFromModelAll;
            _viewModel.PerformRefillSubmission += PerformRefillSubmission;
            _viewModel.DisplayError += DisplayError;
        }

        /// <summary>
        /// Shows or hides form fields from the current pharmacy's flags, always hides the
        /// prescription number field, and rebuilds the delivery list because the options depend on
        /// the pharmacy.
        /// </summary>
        private void SetupFieldVisibility()
        {
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.Comment,_viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.allows_comments);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.DateOfBirth, _viewModel.ProfileViewModel.Pharmacy.needs_dob);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.Email, _viewModel.ProfileViewModel.Pharmacy.needs_email);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.FirstName, _viewModel.ProfileViewModel.Pharmacy.needs_firstname);
            SetVisibilityOfFormFieldTo(PersonalInfoView.FormField.PrescriptionNumber, false);
            RefreshDeliveryOptions();
        }

        private void SetVisibilityOfFormFieldTo(PersonalInfoView.FormField field, bool isVisible)
        {
            if (isVisible)
                _view.Activate(field);
            else
                _view.Deactivate(field);
        }

        private void PerformRefillSubmission()
        {
            // Packs comments, delivery choice, submission method, profile, location and the rx
            // number of every listed prescription into the review screen's intent.
            var intent = new ReviewActivity.IntentBuilder(this)
                .Comments(_viewModel.Comment)
                .DeliveryOption(_viewModel.SelectedDeliveryOption)
                .SubmissionMethod(_viewModel.MethodOfSubmission.MethodName)
                .Profile(_viewModel.ProfileViewModel.Profile)
                .LocationId(_viewModel.ProfileViewModel.Pharmacy.location_id)
                .RxNumbers(_viewModel.Prescriptions.Select(p => p.rx_number).ToArray())
                .Build();
            // Request code 12 is matched in OnActivityResult so this screen closes when the review
            // succeeds.
            this.StartActivityForResult(intent, 12);
        }

        /// <summary>
        /// Shows each validation message beside the field it belongs to.
        /// </summary>
        private void DisplayError(Dictionary<ProfileValidator.Field, string> errorMessages)
        {
            foreach (var k in errorMessages)
                _view.DisplayError(k.Value, k.Key);
        }
        
        private void SetupProfileActivityHelper()
        {
            // Built after InitializeMappers, so the helper gets the current _mapBuilder and its
            // quick refill mappings go into the same mapper as the rest of the form.
            _profileActivityHelper = new ProfileActivityHelper(this,_viewModel.AppConfig,false, _viewModel.BasicInfoViewModel, _mapBuilder, _view);
            _profileActivityHelper.ShowHideOptionsBasedOnCompany();
            _profileActivityHelper.SetupDateDialog();
            _profileActivityHelper.SetupQuickRefillMappings();
            
        }

        private void SetupDeliveryOptionsSpinner()
        {
            _deliveryOptionsAdapter = this.CreateSpinnerArrayAdapter(_viewModel.DeliveryOptionList.Select(p => p.Name));
            // Binds the spinner to SelectedDeliveryOption in both directions, reading and writing
            // the option name.
            _mapBuilder.AddSpinner(_view.GetFieldView<Spinner>(PersonalInfoView.FormField.Delivery).Id, _deliveryOptionsAdapter,() => _viewModel.SelectedDeliveryOption,v => { _viewModel.SelectedDeliveryOption = v;},()=>true);
        }

        /// <summary>
        /// Replaces the spinner entries with the current option names and selects the first one;
        /// when pickup is the only option, the field is deactivated and the choice is forced to
        /// "Pickup", so the user cannot pick anything else.
        /// </summary>
        private void RefreshDeliveryOptions()
        {
            _deliveryOptionsAdapter.Clear();
            var deliveryOptions = _view.GetFieldView<Spinner>(PersonalInfoView.FormField.Delivery);
            _viewModel.DeliveryOptionList.ToList().ForEach(x => _deliveryOptionsAdapter.Add(x.Name));
            deliveryOptions.SetSelection(0);
            if (_viewModel.IsPickupTheOnlyDeliveryOption)
            {
                _view.Deactivate(PersonalInfoView.FormField.Delivery);
                _viewModel.SelectedDeliveryOption = "Pickup";
            }
            else
                _view.Activate(PersonalInfoView.FormField.Delivery);

        }

        private void SetupComment()
        {
            // Without basic info or company details, the comment field is left unbound and its
            // visibility is not changed.
            if (_viewModel.BasicInfoViewModel == null)
                return;

            if (_viewModel.BasicInfoViewModel.CompanyDetails == null)
                return;

            var commentId = _view.GetFieldView<EditText>(PersonalInfoView.FormField.Comment).Id;
            // Trims the entered text before storing it, so "  call first  " is saved as "call
            // first".
            _mapBuilder.AddEditText(commentId, () => _viewModel.Comment, v => _viewModel.Comment = v.Trim(), () => true);
            if (_viewModel.BasicInfoViewModel.ProfileVM.Pharmacy.allows_comments)
                _view.Activate(PersonalInfoView.FormField.Comment);
            else
                _view.Deactivate(PersonalInfoView.FormField.Comment);
        }


        private void SetupPrescriptionsButton()
        {
            // The button label is bound to RxButtonText, so a remap updates it.
            _mapBuilder.AddButton(_view.GetFieldView<Button>(PersonalInfoView.FormField.ManagePrescription).Id,() => _viewModel.RxButtonText);

            var managePrescriptionButton = _view.GetFieldView<Button>(PersonalInfoView.FormField.ManagePrescription);
            managePrescriptionButton.Click += (s, e) => ManagePrescriptionsClicked();
        }

        private void SetupRefillButton()
        {
            var refillbutton = _view.GetFieldView<Button>(PersonalInfoView.FormField.Refill);
            refillbutton.Click += (s, e) => _viewModel.RefillClicked();
        }

        private void SetupResetButton()
        {
            var resetButton = _view.GetFieldView<Button>(PersonalInfoView.FormField.Reset);
            resetButton.Click += (s, e) => _viewModel.Reset();
        }

        private void SetupLocationChooser()
        {
            var storeSelectionButton = _view.GetFieldView<Button>(PersonalInfoView.FormField.Pharmacy);
            storeSelectionButton.Click += delegate
            {
                // Request code 7 identifies the pharmacy selection result in OnActivityResult.
                _profileActivityHelper.SelectPharmacyClicked(7); 
            };
        }

        /// <summary>
        /// Builds dialog 3, the refill result alert; any other id falls back to the base
        /// implementation.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            Dialog dialog = null;
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            switch (id)
            {
                case 3:
                    var message = _viewModel.GetRefillResultMessage();
                    // A profileId of -1 marks a refill made without a saved profile, so the
                    // message adds a tip.
                    if(_viewModel.ProfileViewModel.Profile.profileId == -1)
                    {
                        message += "\nTip: To save time, refill from a profile.";
                    }
                    alert.SetMessage(message);
                    // The alert cannot be cancelled, so the user must press Ok, and SyncComplete
                    // then runs.
                    alert.SetCancelable(false);
                    alert.SetPositiveButton("Ok", (s, e) =>
                        {
                            // Removing the dialog makes the next request rebuild it with a fresh
                            // result message instead of reusing the old one.
                            RemoveDialog(id);
                            // alert.Create assigns dialog before the button can be pressed, so the
                            // captured variable is set by the time this runs.
                            dialog.Dismiss();
                            SyncComplete();
                        });
                    dialog = alert.Create();
                    break;

                default:
                    dialog = base.OnCreateDialog(id);
                    break;
            }

            return dialog;
        }

        /// <summary>
        /// Closes with Ok only on success; after a failed refill the form stays open for another
        /// try.
        /// </summary>
        private void SyncComplete()
        {
            if (_viewModel.RefillSuccess)
            {
                SetResult(Result.Ok);
                this.Finish();
            }
        }

        private void ManagePrescriptionsClicked()
        {
            var intent = new Intent(this, typeof(MultiRefillActivity));
            // The profile id is sent only when the profile has a non-blank user name.
            if(!string.IsNullOrWhiteSpace(_viewModel.ProfileViewModel.Profile.userName))
            {
                intent.PutExtra("profile_id", _viewModel.ProfileViewModel.Profile.profileId);
            }
            // Current prescriptions, scan map and location are sent along so the prescription
            // screen starts from this form's state.
            intent.BundlePrescriptions(_viewModel.Prescriptions);
            new ScanMapBundler(intent).Bundle(_viewModel.ScanMap);
            intent.PutExtra("location_id", _viewModel.ProfileViewModel.Pharmacy.location_id);
            this.StartActivityForResult(intent, 11);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Log.Info("ralsanex","QuickRefillActivity.OnActivityResult Result: {0}", resultCode);
            Log.Info("ralsanex","QuickRefillActivity.OnActivityResult data is null: {0}", data == null);
            Log.Info("ralsanex","QuickRefillActivity.OnActivityResult requestcode is : {0}", requestCode);
            Log.Info("ralsanex","QuickRefillActivity.OnActivityResult requestcode == PHARMACY_SELECTION_ACTIVITY: {0}", requestCode == 7);

            if (requestCode == 11)
            {
                // Both Ok and Canceled bring the prescription list back, so either result replaces
                // the model's list and refreshes the controls.
                if (resultCode == Result.Ok || resultCode == Result.Canceled)
                {                    
                    var prescriptions = new PrescriptionsBundler(data).UnBundle();
                    _viewModel.Prescriptions = prescriptions;
                    _mapper.MapFromModelAll();
                }
            }

            if (requestCode == 7)
            {
                Log.Info("ralsanex", "back from pharmacy selection with result code ok = {0}", resultCode == Result.Ok);
                if (resultCode == Result.Ok)
                {
                    var locationId = new PharmacyBundler(data).UnBundle();
                    
                    // When the selection screen flags a refresh, the pharmacy list is reloaded
                    // before the chosen location is applied.
                    var refresh = new RefreshBundler(data).UnBundle();
                    if (refresh == true)
                    {
                        _viewModel.RefreshPharmacyList();
                    }
                    
                    _viewModel.SetPharmacyWith(locationId);
                    
                    _view.GetFieldView(PersonalInfoView.FormField.ManagePrescription).Enabled = _viewModel.ManagePrescriptionsIsEnabled;
                }
            }
            else if (requestCode == 12 && resultCode == Result.Ok)
            {
                // The review succeeded, so this screen passes Ok up to its own caller and closes.
                SetResult(resultCode);
                this.Finish();
            }
        }
    }
}
