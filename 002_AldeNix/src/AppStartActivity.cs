/*
 * Launcher activity that routes the user at startup: it records an open event, then sends the user
 * to the terms screen, the preferred location picker or straight to the home screen. Screens are
 * started for a result, and OnActivityResult picks the next step from the request code, finishing
 * this activity if either screen returns anything but Ok. Preferences are resolved from the
 * container in OnCreate and must be set before ContinueIntoApplication reads them. Reaching the
 * home screen also finishes this activity, so it does not sit behind home on the back stack.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Preferences;
using AldeNix.Mixpanel;
using AldeNix.PocketHome;
using AldeNix.PocketLocations;
using AldeNix.PocketRefills;
using AldeNix.PocketSettings;
using AldeNix.Properties;
using Android.Runtime;
using AldeNix.Core.Bundlers;
using AldeNix.Security;
using RalsaNexBusiness.Persistence;

namespace AldeNix
{
	[Activity (Label = "Sample Pharmacy", Theme = "@style/MainTheme", Name="com.ralsanex.AppStartActivity", MainLauncher = true, Icon = "@drawable/icon")]
	[IntentFilter(new[] { Intent.ActionView, Intent.ActionMain }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme="ralsanex")]
	public class AppStartActivity : Activity
	{
		IPreferences prefs;

		public AppStartActivity ()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate(bundle);
			prefs = TinyIoCContainer.Current.Resolve<IPreferences>();
			MixpanelService.Track(new MixpanelAppStatusEvent(MixpanelAppStatusEvent.OPEN_STATUS), this);

			// Terms come first; location selection is reached only after they are accepted, here
			// or in OnActivityResult.
			if (!prefs.TermsAccepted)
				StartActivityForResult(typeof(AcceptTermsActivity), (int)RequestCode.Terms);
			else
				ContinueIntoApplication();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// The cast maps the raw code back to the enum; unknown codes fall to default and are
			// ignored.
			switch ((RequestCode)requestCode)
			{
				case RequestCode.Terms:
					if (resultCode == Result.Ok)
						ContinueIntoApplication();
					else
						Finish();
					break;
				case RequestCode.SelectPreferredLocation:
					if (resultCode == Result.Ok)
					{
						Toast.MakeText(this, Resource.String.selectPreferredLocationSuccessful, ToastLength.Long).Show();
						ContinueToHomeScreenActivity();
					}
					else
					{
						Finish();
					}

					break;
				default:
					break;
			}
		}

		private void ContinueIntoApplication()
		{
			// A missing or empty preferred location forces the picker before the home screen.
			if (prefs.PreferredLocation.IsNullOrEmpty ()) {
				StartSelectPreferredLocationActivity ();
			} else
				ContinueToHomeScreenActivity();
		}

		private void StartSelectPreferredLocationActivity()
		{
			var intent = new Intent(this, typeof(SelectPreferredLocationActivity));
			StartActivityForResult(intent, (int)RequestCode.SelectPreferredLocation);
		}

		private void ContinueToHomeScreenActivity()
		{
			StartActivity(typeof(HomeScreenActivity));
			// Finishing removes this router, so Back from home does not return to it.
			Finish();
		}

		internal void StartTermsActivity(string caller)
		{
			StartActivityForResult(typeof(AcceptTermsActivity), (int)RequestCode.Terms);
		}
	}
}
