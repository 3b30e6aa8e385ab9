/*
 * Adapter for prescription number rows, each a checkbox plus the number text, that forwards
 * checkbox changes to a handler as the item's Index and checked state. Checkboxes are enabled only
 * while EnableSelection is true; it starts from the constructor argument and can be changed later.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AldeNix.Properties;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketRefills
{
	public class RxNumberListAdapter : ArrayAdapter<RxNumberViewModel>
	{
		private readonly Action<int, bool> _rxNumberSelectedHandler;

		public RxNumberListAdapter(Context context, IList<RxNumberViewModel> items, Action<int,bool> rxNumberSelectedHandler, bool enableCheckBox = false)
			: base(context, Resource.Layout.RefillRxNumberCheckedListRow, Resource.Id.Text, items)
		{
			EnableSelection = enableCheckBox;
			_rxNumberSelectedHandler = rxNumberSelectedHandler;
		}

		public bool EnableSelection { get; set; }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = base.GetView(position, convertView, parent);
			var item = GetItem(position);

			if (item != null)
			{
				var checkBox = view.FindViewById<CheckBox>(Resource.Id.Checkbox);
				// Unhooking before setting Checked keeps binding a recycled row from reporting a
				// change the user did not make; hooking back afterwards restores reporting.
				checkBox.CheckedChange -= chkSelected_CheckedChange;
				checkBox.Checked = item.Selected;

				checkBox.CheckedChange += chkSelected_CheckedChange;

				checkBox.Tag = item.Index;
				checkBox.Enabled = EnableSelection;

				var textView = view.FindViewById<TextView>(Resource.Id.Text);
				textView.Text = item.RxNumber;
			}

			return view;
		}

		private void chkSelected_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			var checkBox = (CheckBox)sender;
			// The tag was set from item.Index at bind time, so the reported number is the item's
			// index even when rows are recycled.
			_rxNumberSelectedHandler.RaiseIfNotNull<int, bool>(int.Parse(checkBox.Tag.ToString()), e.IsChecked);
		}
	}
}
