/*
 * Adapter that shows a list of strings as settings option rows, writing each string into the row's
 * option text view. Base GetView inflates or reuses the row before the text is set.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using AldeNix.Properties;

namespace AldeNix.PocketSettings
{
	public class SettingOptionsAdapter : ArrayAdapter<String>
	{
		public SettingOptionsAdapter(Context context, IList<String> profiles)
			: base(context, Resource.Layout.RowOption, Resource.Id.TxtSettingOptions, profiles)
		{

		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = base.GetView(position, convertView, parent);
			var item = GetItem(position);

			if (item != null)
			{
				var textView = view.FindViewById<TextView>(Resource.Id.TxtSettingOptions);
				textView.Text = item;
			}

			return view;
		}
	}
}
