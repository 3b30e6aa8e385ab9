/*
 * A string counts as an email only when it is non-empty and fully matches Android's built-in email
 * address pattern.
 */
using Android.Text;
using Android.Util;

namespace AldeNix.Core.Extensions
{
    public static class StringExtensions
    {
        public static bool IsValidEmail(this string target)
        {
            return !TextUtils.IsEmpty(target) && Patterns.EmailAddress.Matcher(target).Matches();
        }
    }
}
