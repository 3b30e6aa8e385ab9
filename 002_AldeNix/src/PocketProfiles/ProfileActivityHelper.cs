/*
 * Does the setup a profile-style screen delegates: binding form fields to profile properties
 * through MappedControlBuilder, applying input types and length caps from IAppConfig, showing or
 * hiding fields per the pharmacy's requirements, opening the date-of-birth picker and starting
 * pharmacy selection for a result. Each text binding gets a getter, a setter that stores trimmed
 * text, a required check read from the pharmacy and a "Required" message. SetupBasicInfoMappings
 * covers the shared fields; the quick refill path uses only those, while the profile path adds the
 * patient auth code. The lambdas read ProfileVM at call time, so they see whatever profile and
 * pharmacy are current then.
 */
using System;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using AldeNix.Core.Filters;
using AldeNix.Core.ViewMapper;
using AldeNix.PocketLocations;
using RalsaNexBusiness;
using RalsaNexBusiness.Extensions;


namespace AldeNix.PocketProfiles
{
    public class ProfileActivityHelper
    {
        private readonly Activity _profileActivity;
        private readonly IAppConfig _appConfig;
        private readonly bool _showInitialRxNumberIfIntegrated;
        private readonly IBasicInfoViewModel _viewModel;
        private readonly MappedControlBuilder _mapBuilder;
        private readonly PersonalInfoView _personalInfoView;

        public ProfileActivityHelper(Activity profileActivity, IAppConfig appConfig, bool showInitialRxNumberIfIntegrated, IBasicInfoViewModel viewModel, MappedControlBuilder mappedControlBuilder, PersonalInfoView personalInfoView)
        {
            _profileActivity = profileActivity;
            _appConfig = appConfig;            
            _showInitialRxNumberIfIntegrated = showInitialRxNumberIfIntegrated;
            _viewModel = viewModel;
            _mapBuilder = mappedControlBuilder;
            _personalInfoView = personalInfoView;
        }

        /// <summary>
        /// intentId is the request code the calling activity gets back; PharmacySelectionActivity
        /// returns the chosen location id in its Ok result.
        /// </summary>
        public void SelectPharmacyClicked(int intentId)
        {
            var intent = new Intent(_profileActivity, typeof (PharmacySelectionActivity));

            // The "yes" value marks the request as a selection rather than plain browsing.
            new ReturnSelectionBundler(intent).Bundle("yes");

            _profileActivity.StartActivityForResult(intent, intentId);
        }
        
        public void SetupDateDialog()
        {
            var button = _personalInfoView.GetFieldView<Button>(PersonalInfoView.FormField.DateOfBirth);
            button.Click += (s, e) =>
            {
                // DatePickerDialog months are zero-based while DateTime months run 1 to 12, so a
                // date of birth of 15 March 1980 opens the picker at month index 2.
                var dialog = new DatePickerDialog(_profileActivity, Resource.Style.DatePickerStyle,
                    StartDateHandler, _viewModel.DateOfBirth.Year, _viewModel.DateOfBirth.Month - 1, _viewModel.DateOfBirth.Day);
                dialog.Show();
            };
        }

        private void StartDateHandler(object sender, DatePickerDialog.DateSetEventArgs args)
        {
            // The inverse shift: a picked month index of 2 is stored as March.
            _viewModel.DateOfBirth = new DateTime(args.Year, args.MonthOfYear + 1, args.DayOfMonth);
        }

        public void ShowHideOptionsBasedOnCompany()
        {
            // Returns without changing any field's visibility when there is no view model or
            // company details.
            if (_viewModel == null || _viewModel.CompanyDetails == null)
            {
                Log.Debug("ralsanex", "inside ShowHideOptionsBasedOnCompany = > Exiting on failed null check");
                return;
            }

            // Rx number is shown only when the pharmacy needs rx proof and the constructor flag
            // allows it; if proof is needed but the flag is false, the field is hidden.
            SetActivationForField(_viewModel.ProfileVM.Pharmacy.needs_rxnumber_proof && _showInitialRxNumberIfIntegrated, PersonalInfoView.FormField.PrescriptionNumber);
            SetActivationForField(_viewModel.ProfileVM.Pharmacy.needs_firstname         , PersonalInfoView.FormField.FirstName);            
            SetActivationForField(_viewModel.ProfileVM.Pharmacy.needs_dob               , PersonalInfoView.FormField.DateOfBirth);
            // Unlike the others, the pharmacy row follows a view model flag, not a pharmacy
            // requirement. Last name and phone are not toggled here at all.
            SetActivationForField(_viewModel.ShowPharmacySelectionOption                , PersonalInfoView.FormField.Pharmacy);
            SetActivationForField(_viewModel.ProfileVM.Pharmacy.needs_email             , PersonalInfoView.FormField.Email);
            SetActivationForField(_viewModel.ProfileVM.Pharmacy.needs_profile_patient_auth_code        , PersonalInfoView.FormField.PatientAuthCode);
        }

        private void SetActivationForField(bool isActive, PersonalInfoView.FormField field)
        {
            if (isActive)
            {
                _personalInfoView.Activate(field);
            }
            else
            {
                _personalInfoView.Deactivate(field);
            }
        }

        public void SetupQuickRefillMappings()
        {
            SetupBasicInfoMappings();
        }

        public void SetupProfileMappings()
        {
            SetupBasicInfoMappings();
            SetupProfilePatientAuthField();
        }

        /// <summary>
        /// Each step looks up its view by form field and registers it with the mapper; the patient
        /// auth code is not among them, so the quick refill path never maps it.
        /// </summary>
        public void SetupBasicInfoMappings()
        {
            SetupRxNumberField();
            SetupFirstNameField();            
            SetupLastNameField();
            SetupPhoneNumberField();
            SetupEmailField();
            SetupDateOfBirthButton();
            SetupPharmacyButton();
        }

        private void SetupRxNumberField()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping Rx Number");
            var txtRxNumber = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.PrescriptionNumber);
            // Arguments are the view id, the getter, the trimming setter, the pharmacy's
            // requirement flag and the message paired with it.
            _mapBuilder.AddEditText(
                txtRxNumber.Id,
                () => _viewModel.ProfileVM.Profile.rxNumber,
                v => _viewModel.ProfileVM.Profile.rxNumber = NullSafeTrim(v),
                () => _viewModel.ProfileVM.Pharmacy.needs_rxnumber_proof,
                "Required");

            // A phone input type brings up a numeric keypad; the filters then allow only digits,
            // up to RX_NUMBER_MAX of them.
            txtRxNumber.InputType = InputTypes.ClassPhone;
            txtRxNumber.SetFilters(new IInputFilter[] { _viewModel.NumbersOnlyFilter, new InputFilterLengthFilter(_appConfig.RX_NUMBER_MAX) });
        }

        private void SetupFirstNameField()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping First Name");
            var txtFirstName = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.FirstName);
            // The displayed value passes through Capitalize while the saved value is only trimmed,
            // so what is shown and what is stored can differ.
            _mapBuilder.AddEditText(
                txtFirstName.Id,
                () => _viewModel.ProfileVM.Profile.firstName.Capitalize(),
                v => _viewModel.ProfileVM.Profile.firstName = NullSafeTrim(v),
                () => _viewModel.ProfileVM.Pharmacy.needs_firstname,
                "Required");

            txtFirstName.InputType = InputTypes.TextFlagCapWords;
            txtFirstName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(_appConfig.FIRST_NAME_MAX_LENGTH) });
        }        

        private void SetupLastNameField()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping Last Name");
            var txtLastName = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.LastName);
            _mapBuilder.AddEditText(
               txtLastName.Id,
               () => _viewModel.ProfileVM.Profile.lastName.Capitalize(),
               v => _viewModel.ProfileVM.Profile.lastName = NullSafeTrim(v),
               () => _viewModel.ProfileVM.Pharmacy.needs_lastname,
               "Required");

            txtLastName.InputType = InputTypes.TextFlagCapWords;
            txtLastName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(_appConfig.LAST_NAME_MAX_LENGTH) });
        }

        private void SetupPhoneNumberField()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping Phone");
            var txtPhoneNumber = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.PhoneNumber);
            _mapBuilder.AddEditText(
                txtPhoneNumber.Id,
                () => _viewModel.ProfileVM.Profile.phoneNumber,
                v => _viewModel.ProfileVM.Profile.phoneNumber = NullSafeTrim(v),
                () => _viewModel.ProfileVM.Pharmacy.needs_phone_number,
                "Required");

            // Unlike the Rx field, no input type is set here, so whatever type the layout gives
            // this field stays in effect.
            txtPhoneNumber.SetFilters(new IInputFilter[] { _viewModel.NumbersOnlyFilter, new InputFilterLengthFilter(_appConfig.PHONE_MAX_LENGTH) });
        }

        private void SetupEmailField()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping Email");
            var txtEmail = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.Email);
            _mapBuilder.AddEditText(
                txtEmail.Id,
                () => _viewModel.ProfileVM.Profile.email,
                v => _viewModel.ProfileVM.Profile.email = NullSafeTrim(v),
                () => _viewModel.ProfileVM.Pharmacy.needs_email,
                "Required");
            // The email length cap is a fixed 50 characters rather than a config value.
            txtEmail.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(50) });
        }

        private void SetupDateOfBirthButton()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping DoB");
            // Buttons get only a getter for their text; the date-of-birth click itself is wired
            // separately in SetupDateDialog.
            _mapBuilder.AddButton(
                _personalInfoView.GetFieldView<View>(PersonalInfoView.FormField.DateOfBirth).Id,
                () => _viewModel.DateOfBirthString);
        }

        private void SetupPharmacyButton()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping Pharmacy");
            _mapBuilder.AddButton(
                _personalInfoView.GetFieldView<View>(PersonalInfoView.FormField.Pharmacy).Id,
                () => _viewModel.ProfileVM.Pharmacy.display_name);
        }

       
        private void SetupProfilePatientAuthField()
        {
            Log.Debug("PROFILE_ACTIVITY_HELPER", "Mapping Patient Auth Code");
            var txtPatientAuthCode = _personalInfoView.GetFieldView<EditText>(PersonalInfoView.FormField.PatientAuthCode);
            _mapBuilder.AddEditText(
                txtPatientAuthCode.Id,
                () => _viewModel.ProfileVM.Profile.patient_auth_code.Capitalize(),
                v => _viewModel.ProfileVM.Profile.patient_auth_code = NullSafeTrim(v),
                () => _viewModel.ProfileVM.Pharmacy.needs_profile_patient_auth_code,
                "Required");

            // Plain text input with the postal-address variation, capped at
            // PATIENT_AUTH_MAX_LENGTH.
            txtPatientAuthCode.InputType = InputTypes.ClassText | InputTypes.TextVariationPostalAddress;
            txtPatientAuthCode.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(_appConfig.PATIENT_AUTH_MAX_LENGTH) });
        }

        /// <summary>
        /// Turns null and empty into an empty string and trims the rest: "  123 " becomes "123",
        /// and whitespace-only input also ends up empty.
        /// </summary>
        public static string NullSafeTrim(string str)
        {
            return string.IsNullOrEmpty(str) ? string.Empty : str.Trim();
        }
    }
}
