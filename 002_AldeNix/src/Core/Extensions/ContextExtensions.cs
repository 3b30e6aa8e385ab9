/*
 * Adds a Context extension that shows a toast at once, choosing a long or short duration from a
 * flag.
 */
using Android.Content;
using Android.Widget;
using System;

namespace AldeNix.Core.Extensions
{
    public static class ContextExtensions
    {
        public static void MakeToast(this Context context, String message, bool durationLong)
        {
            var duration = durationLong ? ToastLength.Long : ToastLength.Short;
            Toast.MakeText(context, message, duration).Show();
        }
    }
}
