/*
 * Collects first and last name, phone, email and date of birth for the transfer. On attach, the
 * text fields are filled from the view model. The birth date is picked in a DatePicker dialog,
 * kept in SelectedDateOfBirth and shown as short-date text in a TextView. Validate checks every
 * field in one pass so all errors show at once. SendDataToViewModel then copies the values back,
 * including SelectedDateOfBirth.Value.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Business;
using RalsaNexBusiness.Extensions;
using AldeNix.Core.Extensions;
using AldeNix.Core.Wizard;

namespace AldeNix.PocketTelnevia
{
    public class TelneviaDemographicsPage : ContentPage
    {
        public const string TITLE = "Personal Info";

        private EditText _firstNameInput;
        private EditText _lastNameInput;
        private EditText _phoneNumberInput;
        private EditText _emailInput;
        private TextView _dateOfBirthInput;

        public TelneviaDemographicsPage(Context context) : base(context) { }
        public TelneviaDemographicsPage(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TelneviaDemographicsPage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>
        /// Null until a date is picked or restored. Only UpdateDateOfBirth sets it, and always
        /// together with the visible text that Validate checks.
        /// </summary>
        private DateTime? SelectedDateOfBirth { get; set; }

        public TelneviaDemographicsViewModel ViewModel
        {
            get { return base.ViewModel as TelneviaDemographicsViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Title = TITLE;
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.dolly_demographics_page, this);
        }

        /// <summary>
        /// The fields are filled on every attach, so reattaching loads the view model's values over
        /// anything typed meanwhile.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            InitializeFormFields();
        }

        private void InitializeFormFields()
        {
            _firstNameInput = FindViewById<EditText>(Resource.Id.edit_text_first_name);
            _firstNameInput.Text = ViewModel.FirstName;

            _lastNameInput = FindViewById<EditText>(Resource.Id.edit_text_last_name);
            _lastNameInput.Text = ViewModel.LastName;

            _phoneNumberInput = FindViewById<EditText>(Resource.Id.edit_text_phone_number);
            _phoneNumberInput.Text = ViewModel.PhoneNumber;

            _emailInput = FindViewById<EditText>(Resource.Id.edit_text_email);
            _emailInput.Text = ViewModel.Email;

            InitializeDateOfBirthField();
        }

        private void InitializeDateOfBirthField()
        {
            _dateOfBirthInput = FindViewById<TextView>(Resource.Id.edit_text_dob);

            // DateTime.MinValue means no stored date. Any other value restores both the text and
            // SelectedDateOfBirth.
            if (ViewModel.DateOfBirth != DateTime.MinValue)
            {
                UpdateDateOfBirth(ViewModel.DateOfBirth);
            }

            _dateOfBirthInput.Click += OnDateOfBirthClick;
        }

        private void OnDateOfBirthClick(object sender, EventArgs e)
        {
            // Clears an earlier "Please select a date of birth" error as soon as the user
            // opens the picker.
            _dateOfBirthInput.Error = null;
            ShowDateOfBirthDialog();
        }

        protected override void OnDetachedFromWindow()
        {
            _dateOfBirthInput.Click -= OnDateOfBirthClick;
            base.OnDetachedFromWindow();
        }

        private void ShowDateOfBirthDialog()
        {
            var datePicker = GetDatePicker();
            SetDatePickerToSelectedDate(datePicker);
            ShowDatePicker(datePicker);
        }

        private DatePicker GetDatePicker()
        {
            // MaxDate is now, converted to Java milliseconds, so future birth dates cannot be
            // picked. The calendar view is hidden, leaving only the date fields.
            return new DatePicker(Context)
            {
                CalendarViewShown = false,
                MaxDate = DateTime.Now.ToJavaTimeInMillis(),
            };
        }

        private void SetDatePickerToSelectedDate(DatePicker picker)
        {
            // Without a stored date, the picker keeps its own starting date.
            if (SelectedDateOfBirth.HasValue)
            {
                var selectedDate = SelectedDateOfBirth.Value;
                // DatePicker months are zero-based, so a stored March (3) is passed as 2.
                picker.Init(selectedDate.Year, selectedDate.Month - 1, selectedDate.Day, null);
            }
        }

        private void ShowDatePicker(DatePicker picker)
        {
            // There is only an OK button. Dismissing the dialog any other way leaves the previous
            // date unchanged.
            new AlertDialog.Builder(Context)
                .SetView(picker)
                .SetPositiveButton(Android.Resource.String.Ok, (s, e) => UpdateDateOfBirth(picker.DateTime))
                .Show();
        }

        private void UpdateDateOfBirth(DateTime birthDate)
        {
            SelectedDateOfBirth = birthDate;
            _dateOfBirthInput.Text = birthDate.ToShortDateString();
        }

        public override bool Validate()
        {
            // Uses non-short-circuit & so every check runs and marks its own field. With &&, a
            // blank first name would stop the phone, email and date checks and hide their errors.
            return _firstNameInput.ValidatePresence("First name cannot be blank")
                & _lastNameInput.ValidatePresence("Last name cannot be blank")
                & ValidPhoneNumber()
                & ValidateEmail()
                & _dateOfBirthInput.ValidatePresence("Please select a date of birth");
        }

        private bool ValidPhoneNumber()
        {
            // Uses && here, so the format check runs only on a non-blank number and a blank field
            // gets just one message.
            return _phoneNumberInput.ValidatePresence("Phone number cannot be blank")
                && _phoneNumberInput.ValidatePhoneFormat("Phone number invalid");
        }

        private bool ValidateEmail()
        {
            return _emailInput.ValidatePresence("Email cannot be blank")
                && _emailInput.ValidateEmailFormat("Email format is invalid");
        }

        public override void SendDataToViewModel()
        {
            ViewModel.FirstName = _firstNameInput.Text;
            ViewModel.LastName = _lastNameInput.Text;
            ViewModel.PhoneNumber = _phoneNumberInput.Text;
            ViewModel.Email = _emailInput.Text;
            // Read as .Value; a passing Validate guarantees the date text, which is set only
            // together with this property.
            ViewModel.DateOfBirth = SelectedDateOfBirth.Value;
        }
    }
}
