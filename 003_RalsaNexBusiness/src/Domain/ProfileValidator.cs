/*
 * Checks a patient profile against the fields a given pharmacy requires and records at most one
 * message per failing field. Each public entry point first runs Initialize, which stores the
 * profile and clears the shared ErrorMessages dictionary. The private checks then read the stored
 * profile and the pharmacy's flags and add their messages to that dictionary. IsValid runs the
 * basic checks first and then the account checks, so its result covers both groups. ErrorMessages
 * stays readable after a call, keyed by field, until the next call clears it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Domain
{
    public class ProfileValidator
    {
        /// <summary>
        /// The pharmacy is fixed for the validator's lifetime and its flags decide which optional
        /// fields are required; the profile is supplied with each call.
        /// </summary>
        public ProfileValidator(Pharmacy pharmacy)
        {
            _pharmacy = pharmacy;
            ErrorMessages = new Dictionary<Field, string>();
        }

        /// <summary>
        /// Each check adds at most one entry through its if/else chain, and each check uses its own
        /// field key, so Dictionary.Add never meets a duplicate key within one run.
        /// </summary>
        public Dictionary<Field, string> ErrorMessages {get; private set;}


        /// <summary>
        /// These fields and ErrorMessages belong to the instance, so two validations running at
        /// once on one validator would overwrite each other's profile and messages.
        /// </summary>
        private Profile _profile;
        private readonly Pharmacy _pharmacy;
        private bool _validateInitialRxNumber;

        // For UI element parity between integrated and non-integrated pharmacies in regards to validation
        public enum Field
        {
            NeedsProof,
            FirstName,
            LastName,
            PhoneNumber,
            DateOfBirth,
            Email,
            LocationId,
            Username,
            Pin,
            ConfirmPin,
            PatientAuthCode
        }

        /// <summary>
        /// Must run before any check: without the Clear, a field that failed on the previous call
        /// would make Add throw on the same key.
        /// </summary>
        private void Initialize(Profile profile, bool validateInitialRxNumber = false)
        {
            _profile = profile;
            _validateInitialRxNumber = validateInitialRxNumber;
            ErrorMessages.Clear();
        }

        public IValidationResult IsBasicInfoValid(Profile profile, bool validateInitialRxNumber = false)
        {
            Initialize(profile, validateInitialRxNumber);
            ValidateRxNumber();
            ValidateFirstName();
            ValidateLastName();
            ValidatePhoneNumber();
            ValidateDateOfBirth();
            ValidateEmail();
            ValidateLocationId();
            return new ValidationResult(ErrorMessages.Count == 0, string.Join(", ", ErrorMessages.Values));
        }

        /// <summary>
        /// The basic result is discarded because the account checks add to the same dictionary, and
        /// the returned result is built from all of its messages.
        /// </summary>
        public IValidationResult IsValid(Profile profile, bool validateInitialRxNumberIfIntegrated = false)
        {
            IsBasicInfoValid(profile, validateInitialRxNumberIfIntegrated);
            ValidatePatientAuthCode();
            ValidateUsername();
            ValidatePin();
            ValidateConfirmPin();
            return new ValidationResult(ErrorMessages.Count == 0, string.Join(", ", ErrorMessages.Values));
        }

        private void ValidateRxNumber()
        {
            if (_pharmacy.needs_rxnumber_proof)
            {
                // With validateInitialRxNumber set, a blank number reports "Cannot be empty";
                // without it, a blank number falls to the next branch and gets the
                // letters-and-digits message. "AB12" passes, and "AB-12" fails as a special
                // character.
                if (_validateInitialRxNumber && string.IsNullOrWhiteSpace(_profile.rxNumber))
                {
                    ErrorMessages.Add(Field.NeedsProof, "Cannot be empty");
                }
                else if (string.IsNullOrWhiteSpace(_profile.rxNumber) || _profile.rxNumber.HasSpecialCharacters())
                {
                    ErrorMessages.Add(Field.NeedsProof, "Only numbers and letters are allowed");
                }
                else if (_profile.rxNumber.HasInteriorSpaces())
                {
                    ErrorMessages.Add(Field.NeedsProof, "No spaces allowed");
                }
            }
        }

        private void ValidateFirstName()
        {
            if (_pharmacy.needs_firstname && string.IsNullOrWhiteSpace(_profile.firstName))
            {
                ErrorMessages.Add(Field.FirstName, "Cannot be empty");
            }
        }

        private void ValidateLastName()
        {
            if (string.IsNullOrWhiteSpace(_profile.lastName))
            {
                ErrorMessages.Add(Field.LastName, "Cannot be empty");
            }
        }

        private void ValidatePhoneNumber()
        {
            // Length is measured after trimming, but the digit test below uses the raw string, so
            // " 5551234567" passes this branch and then fails with "Must only contain digits".
            if (string.IsNullOrWhiteSpace(_profile.phoneNumber) || _profile.phoneNumber.Trim().Length != 10)
            {
                ErrorMessages.Add(Field.PhoneNumber, "Must be 10 digits");
            }
            else if (!_profile.phoneNumber.OnlyHasDigits())
            {
                ErrorMessages.Add(Field.PhoneNumber, "Must only contain digits");
            }
            else if (_profile.phoneNumber.HasInteriorSpaces())
            {
                ErrorMessages.Add(Field.PhoneNumber, "Must only contain digits, spaces are not allowed");
            }
        }

        private void ValidateDateOfBirth()
        {
            if (_pharmacy.needs_dob)
            {
                if (_profile.dateOfBirth == null)
                {
                    ErrorMessages.Add(Field.DateOfBirth, "Please select your date of birth");
                }
            }
        }

        private void ValidateEmail()
        {
            if (_pharmacy.needs_email)
            {
                if (string.IsNullOrWhiteSpace(_profile.email) || !IsEmailAddressValid(_profile.email))
                {
                    ErrorMessages.Add(Field.Email, "Must be a valid email");
                }
            }
        }

        private void ValidateLocationId()
        {
            // A location equal to the NotSetPharmacy placeholder's location_id counts as
            // unselected, the same as a blank one.
            if (string.IsNullOrWhiteSpace(_profile.location_id)
                || _profile.location_id.Equals(Pharmacy.NotSetPharmacy.location_id))
            {
                ErrorMessages.Add(Field.LocationId, "Please select a location");
            }
        }

        private void ValidatePatientAuthCode()
        {
            if (_pharmacy.needs_profile_patient_auth_code && string.IsNullOrWhiteSpace(_profile.patient_auth_code))
            {
                ErrorMessages.Add(Field.PatientAuthCode, "Cannot be empty");
            }
        }

        private void ValidateUsername()
        {
            if (string.IsNullOrWhiteSpace(_profile.userName))
            {
                ErrorMessages.Add(Field.Username, "Cannot be empty");
            }
            else if (_profile.userName.HasSpecialCharacters())
            {
                ErrorMessages.Add(Field.Username, "Can only contain numbers and letters");
            }
            else if (_profile.userName.HasInteriorSpaces())
            {
                ErrorMessages.Add(Field.Username, "Cannot have spaces");
            }
        }

        private void ValidatePin()
        {
            if (string.IsNullOrWhiteSpace(_profile.pin))
            {
                ErrorMessages.Add(Field.Pin, "Cannot be empty");
            }
            else if (_profile.pin.HasSpecialCharacters())
            {
                ErrorMessages.Add(Field.Pin, "Can only contain numbers and letters");
            }
            else if (_profile.pin.HasInteriorSpaces())
            {
                ErrorMessages.Add(Field.Pin, "Cannot have spaces");
            }
            else if (_profile.pin.Length != 4 || !_profile.pin.OnlyHasDigits())
            {
                ErrorMessages.Add(Field.Pin, "Must be 4 digits");
            }
        }

        private void ValidateConfirmPin()
        {
            if (string.IsNullOrWhiteSpace(_profile.ConfirmPin))
            {
                ErrorMessages.Add(Field.ConfirmPin, "Cannot be empty");
            }
            else if (_profile.ConfirmPin.HasSpecialCharacters())
            {
                ErrorMessages.Add(Field.ConfirmPin, "Can only contain numbers and letters");
            }
            else if (_profile.ConfirmPin.HasInteriorSpaces())
            {
                ErrorMessages.Add(Field.ConfirmPin, "Cannot have spaces");
            }
            else if (_profile.ConfirmPin.Length != 4 || !_profile.ConfirmPin.OnlyHasDigits())
            {
                ErrorMessages.Add(Field.ConfirmPin, "Must be 4 digits");
            }
            else if (!_profile.ConfirmPin.Equals(_profile.pin, StringComparison.OrdinalIgnoreCase))
            {
                ErrorMessages.Add(Field.ConfirmPin, "Pins do not match");
            }
        }

        private static bool IsEmailAddressValid(string emailAddress)
        {
            const string expression = "^[A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,4}$";
            var regex = new Regex(expression, RegexOptions.IgnoreCase);
            return regex.IsMatch(emailAddress);
        }
    }
}
