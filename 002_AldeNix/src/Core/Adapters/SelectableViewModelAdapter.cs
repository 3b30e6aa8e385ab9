/*
 * List adapter that shows selectable view models as rows with a checkbox and a text label,
 * reporting checkbox changes to a handler as the item's index and new state. Rows are recycled, so
 * each bind resets the checkbox from the item before listening again.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using AldeNix.Core.ViewModels;
using AldeNix.Properties;

namespace AldeNix.Core.Adapters
{
	public class SelectableViewModelAdapter : ArrayAdapter<ISelectableViewModel>
	{
		private readonly Action<int, bool> _itemSelectedHandler;

		public SelectableViewModelAdapter(Context context, int rowId, int textViewId, IList<ISelectableViewModel> items, Action<int, bool> itemSelectedHandler, bool enableCheckBox = false)
			: base(context, rowId, textViewId, items)
		{
			EnableSelection = enableCheckBox;
			_itemSelectedHandler = itemSelectedHandler;
		}

		public bool EnableSelection { get; set; }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = base.GetView(position, convertView, parent);
			var item = GetItem(position);

			if (item != null)
			{
				var checkBox = view.FindViewById<CheckBox>(Resource.Id.SelectableCheckbox);
				// Detaching first stops setting Checked on a recycled row from reporting a change
				// the user never made; reattaching afterwards keeps real taps reported.
				checkBox.CheckedChange -= chkSelected_CheckedChange;
				checkBox.Checked = item.Selected;

				checkBox.CheckedChange += chkSelected_CheckedChange;

				// The tag holds the item's own Index rather than the row position, and the change
				// handler parses it back.
				checkBox.Tag = item.Index;
				checkBox.Enabled = EnableSelection;

				var textView = view.FindViewById<TextView>(Resource.Id.SelectableText);
				textView.Text = item.GetText();
			}

			return view;
		}

		private void chkSelected_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			var checkBox = (CheckBox)sender;
			_itemSelectedHandler.RaiseIfNotNull<int, bool>(int.Parse(checkBox.Tag.ToString()), e.IsChecked);
		}

	}
}
