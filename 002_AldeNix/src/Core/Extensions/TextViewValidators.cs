/*
 * Checks a TextView's text for presence, a global phone number format or an email pattern. Each
 * check has a plain form that only returns the result, and a form taking a message that also sets
 * the view's Error text when the check fails. A passing check leaves any earlier Error in place.
 */
using Android.Telephony;
using Android.Util;
using Android.Widget;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Core.Extensions
{
    public static class TextViewValidators
    {
        public static bool ValidatePresence(this TextView candidate)
        {
            return !candidate.Text.IsNullOrEmpty();
        }

        public static bool ValidatePresence(this TextView candidate, string errorMsg)
        {
            bool valid = ValidatePresence(candidate);
            if (!valid)
                candidate.Error = errorMsg;

            return valid;
        }

        public static bool ValidatePhoneFormat(this TextView candidate)
        {
            return PhoneNumberUtils.IsGlobalPhoneNumber(candidate.Text);
        }

        public static bool ValidatePhoneFormat(this TextView candidate, string errorMsg)
        {
            bool valid = ValidatePhoneFormat(candidate);
            if (!valid)
                candidate.Error = errorMsg;

            return valid;
        }

        public static bool ValidateEmailFormat(this TextView candidate)
        {
            // The whole text must match the platform's email pattern, because Matches is used
            // rather than a partial find.
            return Patterns.EmailAddress.Matcher(candidate.Text).Matches();
        }

        public static bool ValidateEmailFormat(this TextView candidate, string errorMsg)
        {
            bool valid = ValidateEmailFormat(candidate);
            if (!valid)
                candidate.Error = errorMsg;

            return valid;
        }
    }
}
