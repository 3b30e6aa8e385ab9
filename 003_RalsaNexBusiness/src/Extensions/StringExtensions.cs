/*
 * String helpers used for validating and formatting user input.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RalsaNexBusiness.Extensions
{
    public static class StringExtensions
    {
        public static string Capitalize(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input);
        }

        public static string FormatAsPhoneNumber(this string phone)
        {
            // "5551234567" becomes "(555) 123-4567"; input shorter than six characters makes
            // Substring throw.
            string prefix = phone.Substring(0, 3);
            string middle = phone.Substring(3, 3);
            string postfix = phone.Substring(6);
            return string.Format("({0}) {1}-{2}", prefix, middle, postfix);
        }

        public static Boolean OnlyHasDigits(this string input)
        {
            // Null or blank input counts as all digits, so callers must test for emptiness
            // separately.
            if (string.IsNullOrWhiteSpace(input))
            {
                return true;
            }
            var onlyDigitsRegex = new Regex(@"[^0-9]");
            return !onlyDigitsRegex.IsMatch(input);
        }

        public static Boolean HasSpecialCharacters(this string input)
        {
            // A space counts as special, and blank input never does.
            var regex = new Regex(@"[^a-z0-9]", RegexOptions.IgnoreCase);
            return !string.IsNullOrWhiteSpace(input) && regex.IsMatch(input);
        }

        public static Boolean HasInteriorSpaces(this string input)
        {
            // Only the ' ' character splits: "a b" gives two parts, so the result is true, while
            // padding spaces are trimmed first. Null input throws.
            var parts = input.Trim().Split(' ');
            return parts.Length > 1;
        }

        public static bool IsNullOrEmpty(this string input)
        {
            return string.IsNullOrEmpty(input);
        }

        public static bool IsPresent(this string input)
        {
            return !string.IsNullOrEmpty(input);
        }

        public static int? ToInt(this string input)
        {
            try
            {
                // A null string converts to 0, while text like "12.5" or an out-of-range number
                // throws and becomes null.
                return Convert.ToInt32(input);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
