/*
 * Shows prescriptions as list rows and, in selection mode, lets each row's checkbox mark its
 * prescription as selected. GetView reuses a recycled row or inflates a new one with a ViewHolder,
 * then binds the prescription and its position. Checkbox changes go back through the holder's
 * handler to onSelectionChanged, which writes IsSelected into the same list the adapter displays.
 * The state therefore survives row recycling and is read back on the next Bind.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketRefills
{
	public class PrescriptionListAdapter : ArrayAdapter<Prescription>
	{
		/// <summary>
		/// Set at construction and applied only when a row view is created; the two-argument
		/// constructor leaves it false.
		/// </summary>
		private bool isSelectionAllowed;
		private List<Prescription> prescriptions;

		public PrescriptionListAdapter(Context context, List<Prescription> prescriptions)
			: this(context, prescriptions, false)
		{
		}

		public PrescriptionListAdapter(Context context, List<Prescription> prescriptions, bool allowSelection)
			: base(context, 0, prescriptions)
		{
			isSelectionAllowed = allowSelection;
			this.prescriptions = prescriptions;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			convertView = convertView ?? CreateView(parent);
			convertView.Tag.As<ViewHolder>().Bind(GetItem(position), position);
			return convertView;
		}

		private void onSelectionChanged(int itemPosition, bool isSelected)
		{
			prescriptions[itemPosition].IsSelected = isSelected;
		}

		private View CreateView(ViewGroup parent)
		{
			var view = LayoutInflater.From(Context).Inflate(Resource.Layout.prescription_list_item, parent, false);
			view.Tag = new ViewHolder(view, isSelectionAllowed, onSelectionChanged);
			return view;
		}

		private class ViewHolder : Java.Lang.Object
		{
			private readonly TextView description;
			private readonly TextView rxNumber;
			private readonly TextView lastFilled;
			private readonly TextView refillsRemaining;
			private readonly CheckBox checkBox;
			private int position;
			private Action<int, bool> onSelectionHandler;

			private readonly string descriptionFormat = "{0}";
			private readonly string rxNumberFormat = "Rx: {0}";
			private readonly string lastFilledFormat = "Last Filled: {0}";
			private readonly string refillsRemainingFormat = "Refills: {0}";

			public ViewHolder(View container, bool isSelectionAllowed, Action<int, bool> onSelectionHandler)
			{
				description = container.FindViewById<TextView>(Resource.Id.txt_prescription_description);
				rxNumber = container.FindViewById<TextView>(Resource.Id.txt_prescription_rx_number);
				lastFilled = container.FindViewById<TextView>(Resource.Id.txt_prescription_last_filled);
				refillsRemaining = container.FindViewById<TextView>(Resource.Id.txt_prescription_refills_remaining);
				checkBox = container.FindViewById<CheckBox>(Resource.Id.prescription_checkbox);
				this.onSelectionHandler = onSelectionHandler;

				// In selection mode the checkbox takes the place of the refill count; otherwise
				// the refill count is shown and the checkbox is hidden.
				if (isSelectionAllowed)
				{
					refillsRemaining.Visibility = ViewStates.Gone;
					checkBox.Visibility = ViewStates.Visible;
				}
				else
				{
					refillsRemaining.Visibility = ViewStates.Visible;
					checkBox.Visibility = ViewStates.Gone;
				}
			}

			public void Bind(Prescription prescription, int position)
			{
				description.Text = Format(descriptionFormat, prescription.name);
				rxNumber.Text = Format(rxNumberFormat, prescription.rx_number);
				lastFilled.Text = Format(lastFilledFormat, prescription.last_filled);
				refillsRemaining.Text = Format(refillsRemainingFormat, prescription.refills_rem);
				// The handler is detached before Checked is set, so restoring a recycled row's
				// state does not report a change for that row's previous position; it is
				// reattached after position is updated.
				checkBox.CheckedChange -= checkChanged;
				checkBox.Checked = prescription.IsSelected;
				this.position = position;
				checkBox.CheckedChange += checkChanged;
			}

			private void checkChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
			{
				onSelectionHandler.RaiseIfNotNull(position, e.IsChecked);
			}

			private String Format(String format, String text)
			{
				// Blank values, and the text nil in any letter case, give an empty string. For
				// example, rx number 12345 becomes Rx: 12345, while NIL becomes empty.
				return String.IsNullOrWhiteSpace(text) || text.ToLower().Equals("nil") ? String.Empty : String.Format(format, text);
			}
		}
	}
}
