/*
 * Binds each TwoLineCheckedViewModel to a row with primary and secondary text and a checkbox, and
 * writes checkbox changes back to the view model. Row subviews are looked up once and cached as
 * view tags keyed by their ids. Because rows are recycled, each checkbox keeps at most one
 * handler, tracked in a dictionary so it can be detached before the row shows another view model.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AldeNix.Core.ViewModels;

namespace AldeNix.Core.Adapters
{
    public class TwoLineCheckedAdapter : ArrayAdapter<TwoLineCheckedViewModel>
    {
        private const int PRIMARY_TEXT = Resource.Id.primary;
        private const int SECONDARY_TEXT = Resource.Id.secondary;
        private const int CHECKBOX = Resource.Id.checkbox;

		private readonly int _listItemResource;

        private readonly Dictionary<View, EventHandler<CompoundButton.CheckedChangeEventArgs>> _handlers;

        public TwoLineCheckedAdapter(Context context, IList<TwoLineCheckedViewModel> viewModels, int listItemResource = Resource.Layout.two_line_check_item)
            : base(context, 0, viewModels)
        {
			_handlers = new Dictionary<View, EventHandler<CompoundButton.CheckedChangeEventArgs>>();
			_listItemResource = listItemResource;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;

            // A recycled view without the cached tags is not treated as this adapter's row and is
            // inflated anew.
            if (convertView == null || view.GetTag(PRIMARY_TEXT) == null)
            {
                var inflater = LayoutInflater.From(Context);

				view = inflater.Inflate(_listItemResource, parent, false);
                view.SetTag(PRIMARY_TEXT, view.FindViewById(PRIMARY_TEXT));
                view.SetTag(SECONDARY_TEXT, view.FindViewById(SECONDARY_TEXT));
                view.SetTag(CHECKBOX, view.FindViewById(CHECKBOX));
            }

            var viewModel = GetItem(position);

            ((TextView)view.GetTag(PRIMARY_TEXT)).Text = viewModel.PrimaryText;
            ((TextView)view.GetTag(SECONDARY_TEXT)).Text = viewModel.SecondaryText;

            var checkbox = (CheckBox)view.GetTag(CHECKBOX);
            SetupCheckBox(checkbox, viewModel);

            return view;
        }

        private void SetupCheckBox(CheckBox checkbox, TwoLineCheckedViewModel vm)
        {
            EventHandler<CompoundButton.CheckedChangeEventArgs> handler;
            // The old handler is detached first; otherwise setting Checked below could raise it
            // and write into the view model this row showed before.
            if(_handlers.TryGetValue(checkbox, out handler))
            {
                checkbox.CheckedChange -= handler;
                _handlers.Remove(checkbox);
            }

            handler = (o, e) => vm.IsChecked = e.IsChecked;

            // Set before attaching the new handler, so the programmatic change does not echo back
            // into the view model.
            checkbox.Checked = vm.IsChecked;

            checkbox.CheckedChange += handler;

            _handlers.Add(checkbox, handler);
        }
    }
}
