/*
 * Adapter that shows store hours rows; each covers a run of days ending at the row's day_of_week
 * and starting the day after the previous row's, with the row's open_between text beside it.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Persistence;
using System.Collections.Generic;
using AldeNix.Properties;

namespace AldeNix.PocketLocations
{
	public class StoreHoursAdapter : ArrayAdapter<StoreHours>
	{
		public StoreHoursAdapter(Context context, IList<StoreHours> hours)
			: base(context, Resource.Layout.StoreHoursRow, Resource.Id.TxtDay, hours)
		{

		}

		static Dictionary<int, string> dayAbbreviations = new Dictionary<int, string>() {
			{ 0, "Sun." },
			{ 1, "Mon." },
			{ 2, "Tue." },
			{ 3, "Wed." },
			{ 4, "Thur."},
			{ 5, "Fri." },
			{ 6, "Sat." }
		};

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = base.GetView(position, convertView, parent);
			var item = GetItem(position);

			if (item != null)
			{
				// The first row starts at 1. If the first row's day is 5 it shows "Mon. - Fri.";
				// after a row ending on 5, a row for 6 gets fromDay 6 and shows only "Sat."; after
				// a row ending on 6, a row for 0 wraps to 0 and shows "Sun.".
				var fromDay = position > 0 ? (GetItem(position - 1).day_of_week + 1) % 7 : 1;
				var toDay = item.day_of_week;

				if (fromDay != toDay)
				{
					var dayOfWeek = view.FindViewById<TextView>(Resource.Id.TxtDay);
					dayOfWeek.Text = dayAbbreviations[fromDay] + " - " + dayAbbreviations[toDay];
				}
				else
				{
					var dayOfWeek = view.FindViewById<TextView>(Resource.Id.TxtDay);
					dayOfWeek.Text = dayAbbreviations[fromDay];
				}

				var openBetween = view.FindViewById<TextView>(Resource.Id.TxtTimeRange);
				openBetween.Text = item.open_between;
			}

			return view;
		}

	}
}
