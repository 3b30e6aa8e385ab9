/*
 * Inflates the pharmacy selection layout and connects its location list and filter box to the
 * hosting PharmacySelectionActivity, which does the filtering and handles clicks on items. The
 * list is filled once with an empty filter during setup. After that, typing in the box filters the
 * list again, but only if the activity says a filter is needed; otherwise the box is hidden.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness;
using AldeNix.Mixpanel;

namespace AldeNix.PocketLocations
{
	public class PharmacySelectionView : LinearLayout
	{
		private PharmacySelectionActivity activity;

		public PharmacySelectionView(PharmacySelectionActivity context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		private void Initialize()
		{
			activity = (PharmacySelectionActivity)Context;
			LayoutInflater.From(activity).Inflate (Resource.Layout.PharmacySelectionLayout, this, true);
			SetupHandlers();
		}

		private void SetupHandlers()
		{
			SetupListViewHandlers();
			SetupTextFilterHandlers();
		}

		private void SetupListViewHandlers()
		{
			var lstLocations = FindViewById<ListView>(Resource.Id.lstLocations);
			lstLocations.ItemClick += (s, e) => activity.ListViewItemClicked(e.Position);
			// An empty string fills the list with all locations before the user types anything.
			activity.FilterWithText(string.Empty, lstLocations);
		}

		private void SetupTextFilterHandlers()
		{
			var txtFilter = FindViewById<TextView>(Resource.Id.txtFilter);

			if (activity.NeedsFilter())
			{
				txtFilter.TextChanged += (s, e) => activity.FilterWithText(txtFilter.Text, FindViewById<ListView>(Resource.Id.lstLocations));			
			}
			else
			{
				txtFilter.Visibility = ViewStates.Gone;
			}
		}
	}
}
