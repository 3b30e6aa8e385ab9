/*
 * Writes a string to an Intent extra under a fixed key and reads it back; UnBundle returns null if
 * the extra was never set.
 */
namespace AldeNix.Core.Bundlers
{
    using System;

    using Android.Content;

    /// <summary>
    /// Bundler for scanID - necessary when using the camera component.
    /// </summary>
    internal class ScanMapBundler : IBundler<String>
    {
        private readonly Intent _intent;
        private const string KEY = "ScanMap";

        public ScanMapBundler(Intent intent)
        {
            _intent = intent;
        }

        public void Bundle(String options)
        {
            _intent.PutExtra(KEY, options);
        }

        public string UnBundle()
        {
            return _intent.GetStringExtra(KEY);
        }
    }
}
