/*
 * Inflates the home menu layout into this view, finds the welcome banner and the four buttons, and
 * routes each button's click to a method on the hosting HomeScreenActivity. The constructor does
 * all setup, so every field is set before UpdateButtonColors can run. That method depends on those
 * fields and later repaints the banner and buttons from a CustomColors set.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using AldeNix.Core;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;

namespace AldeNix.PocketHome
{
	public class HomeScreenView : LinearLayout
	{
		private RelativeLayout _welcomeBanner;
		private HomeButton _buttonRefill;
		private HomeButton _buttonConnect;
		private HomeButton _buttonInfo;
		private HomeButton _buttonReminders;

		public HomeScreenView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		/// <summary>
		/// Relies on the view's context being a HomeScreenActivity, because the `as` cast yields
		/// null for any other context.
		/// </summary>
		private HomeScreenActivity Activity
		{
			get { return Context as HomeScreenActivity; }
		}

		private void Initialize()
		{
			// Attaching to root makes the menu's children this view's own children, which is what
			// lets the FindViewById calls below find them.
			LayoutInflater.From(Activity).Inflate(Resource.Layout.HomeMenu, this, true);
			InitializeButtons();
		}

		private void InitializeButtons()
		{
			InitializeWelcomeBanner();
			InitializeRefillButton();
			InitializeConnectButton();
			InitializeInfoButton();
			InitializeRemindersButton();
		}

		private void InitializeWelcomeBanner()
		{
			_welcomeBanner = FindViewById<RelativeLayout>(Resource.Id.pocketHomeWelcomeLayout);
		}

		private void InitializeRefillButton()
		{
			_buttonRefill = FindViewById<HomeButton>(Resource.Id.pocketHomeRefillButton);
			_buttonRefill.Click += (sender, e) =>
			{
				// The page view is tracked before the dialog opens.
				MixpanelService.Track(new MixpanelPageViewEvent("Refill", "Landing"), Context);
				Activity.ShowDialog(NavDrawerActivity.RefillDialogId);
			};
		}

		private void InitializeConnectButton()
		{
			_buttonConnect = FindViewById<HomeButton>(Resource.Id.pocketHomeConnectButton);
			_buttonConnect.Click += (sender, e) =>
			{
				Activity.ConnectWithUsClicked();
			};
		}

		private void InitializeRemindersButton()
		{
			_buttonReminders = FindViewById<HomeButton>(Resource.Id.pocketHomeRemindersButton);
			_buttonReminders.Click += (sender, e) =>
			{
				Activity.RemindersClicked();
			};
		}

		private void InitializeInfoButton()
		{
			_buttonInfo = FindViewById<HomeButton>(Resource.Id.pocketHomeShowLocationsButton);
			_buttonInfo.Click += (sender, e) =>
			{
				Activity.ShowLocationsClicked();
			};
		}

		/// <summary>
		/// Each color field maps to exactly one view, and colors must not be null.
		/// </summary>
		public void UpdateButtonColors(CustomColors colors)
		{
			_welcomeBanner.SetBackgroundColor(colors.welcome_color);
			_buttonRefill.SetBackgroundColor(colors.refill_color);
			_buttonConnect.SetBackgroundColor(colors.connect_color);
			_buttonInfo.SetBackgroundColor(colors.info_color);
			_buttonReminders.SetBackgroundColor(colors.reminders_color);

			// Requests a redraw so the new background colors appear.
			Invalidate();
		}
	}
}
