/*
 * Activity helpers that build spinner adapters, hide the soft keyboard and read the app's version
 * label.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views.InputMethods;
using Android.Widget;

namespace AldeNix.Core.Extensions
{
	public static class ActivityEx
	{
		public static ArrayAdapter<T> CreateSpinnerArrayAdapter<T>(this Activity activity, IEnumerable<T> items)
		{
			// The items are copied into a list once, so later changes to the source sequence do
			// not reach the adapter.
			var adapter = new ArrayAdapter<T>(activity, Android.Resource.Layout.SimpleSpinnerItem, items.ToList());
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			return adapter;
		}

		public static void HideKeyboard(this Activity activity)
		{
		}

		public static void HideKeyboard(this Activity activity, EditText textBox)
		{
			// Hides the keyboard tied to the given text box's window token.
			var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow(textBox.WindowToken, HideSoftInputFlags.None);
		}

		public static string GetVersionName(this Activity activity)
		{
			// Success yields "Version " plus the package's version name; a missing package yields
			// "0.0.0" with no prefix.
			try { return "Version " + activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionName; }
			catch (PackageManager.NameNotFoundException) { return "0.0.0"; }
		}
	}
}
