/*
 * Inflates the settings layout and sends each settings row's click to the matching
 * SettingsActivity method. It resolves IPreferences from the TinyIoC container to decide whether
 * the pickup location row is shown. The host must be a SettingsActivity, and the constructor's
 * parameter type guarantees this.
 */
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness;
using RalsaNexBusiness.Preferences;

namespace AldeNix.PocketSettings
{
	public class SettingsView : LinearLayout
	{
		private SettingsActivity activity;
		private IPreferences prefs;
		
		public SettingsView(SettingsActivity context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		private void Initialize()
		{
			activity = (SettingsActivity)Context;
			// Preferences are resolved before SetupHandlers runs, because SetupHandlers reads
			// IsMultiLocation.
			prefs = TinyIoCContainer.Current.Resolve<IPreferences>();
			LayoutInflater.From(activity).Inflate (Resource.Layout.SettingsLayout, this, true);
			SetupHandlers();
		}

		private void SetupHandlers()
		{
			FindViewById(Resource.Id.txtAbout).Click += (s, e) => activity.ShowAboutScreen();
			FindViewById(Resource.Id.txtFeedback).Click += (s, e) => activity.ShowFeedbackScreen();
			FindViewById(Resource.Id.txtPrivacy).Click += (s, e) => activity.ShowPrivacyScreen();
			FindViewById(Resource.Id.txtTerms).Click += (s, e) => activity.ShowTermsScreen();
			FindViewById(Resource.Id.txtPickupLocation).Click += (s, e) => activity.ShowPreferredLocationScreen();
			FindViewById(Resource.Id.txtRefresh).Click += (s, e) => activity.RefreshData();

			// This code only ever shows the pickup location group. When the app is not
			// multi-location, the group keeps whatever visibility the layout gives it.
			if (prefs.IsMultiLocation)
			{
				FindViewById(Resource.Id.grpPickupLocation).Visibility = ViewStates.Visible;
			}
		}	
	}
}
