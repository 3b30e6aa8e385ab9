/*
 * Writes a refresh flag to an Intent as a boolean extra and reads it back. Null is written as
 * false and a missing extra reads as false, so UnBundle never returns null.
 */
using Android.Content;

namespace AldeNix.Core.Bundlers
{
    internal class RefreshBundler : IBundler<bool?>
    {
        private readonly Intent _intent;
        private const string KEY = "refreshIsNeeded";

        public RefreshBundler(Intent intent)
        {
            _intent = intent;
        }

        public void Bundle(bool? options)
        {
            _intent.PutExtra(KEY, options ?? false);
        }

        public bool? UnBundle()
        {
            return _intent.GetBooleanExtra(KEY, false);
        }
    }
}
