/*
 * Lists the pharmacies that offer a chosen delivery method, so the user can pick one location with
 * a radio button on each row. Changing the method refilters the full list, clears the pick, fires
 * one of the empty, single-hidden-choice or populated events and redraws the list. When the only
 * remaining pharmacy is marked no-display, its row is drawn invisible and that pharmacy becomes
 * the pick on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using Object = Java.Lang.Object;

namespace AldeNix.PocketTelnevia
{
    public class DeliveryBasedPharmacyListAdapter : BaseAdapter<Pharmacy>
    {
        private readonly Context _context;
        private readonly IList<Pharmacy> _allPharmacies;
        private IList<Pharmacy> _filteredPharmacies;

        public event Action OnIsEmpty;
        public event Action OnSingleNoDisplayChoiceAvailable;
        public event Action OnIsPopulated;

        public DeliveryBasedPharmacyListAdapter(Context context, IList<Pharmacy> allPharmacies, DeliveryOptions initialDeliveryOption)
        {
            _context = context;
            _allPharmacies = allPharmacies;
            // Events fire here too, but no handler can be attached before the constructor returns,
            // so only later method changes reach subscribers.
            UpdateDeliveryMethod(initialDeliveryOption);
        }

        public override bool IsEmpty
        {
            get { return _filteredPharmacies.Count == 0; }
        }

        public string SelectedLocationId { get; private set; }

        public DeliveryOptions DeliveryMethod { get; private set; }

        public bool SingleNoDisplayChoiceAvailable
        {
            get { return _filteredPharmacies.Count == 1 && _filteredPharmacies.First().IsNoDisplay; }
        }

        public void UpdateDeliveryMethod(DeliveryOptions method)
        {
            DeliveryMethod = method;
            // The previous pick may not offer the new method, so the selection starts empty after
            // each change.
            SelectedLocationId = null;
            FilterPharmacies();
            NotifyDataSetChanged();
        }

        private void FilterPharmacies()
        {
            // Display-only pharmacies never appear, whatever delivery methods they have.
            _filteredPharmacies = _allPharmacies.Where(p =>
              !p.IsDisplayOnly && p.HasDeliveryMethod(DeliveryMethod)).ToList();
            FireCallbacks();
        }

        private void FireCallbacks()
        {
            // One event fires per filtering: empty takes priority over the single no-display case,
            // and everything else counts as populated.
            if (IsEmpty)
                OnIsEmpty.RaiseIfNotNull();
            else if (SingleNoDisplayChoiceAvailable)
                OnSingleNoDisplayChoiceAvailable.RaiseIfNotNull();
            else OnIsPopulated.RaiseIfNotNull();
        }

        #region implemented abstract members of BaseAdapter

        public override Pharmacy this[int position]
        {
            get { return _filteredPharmacies[position]; }
        }

        public override int Count
        {
            get { return _filteredPharmacies.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override bool IsEnabled(int position)
        {
            // Every row reports itself disabled, so the list does not treat rows as clickable
            // items; picking happens only through each row's radio button.
            return false;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TelneviaPharmacyListItem)convertView ?? new TelneviaPharmacyListItem(_context, null);
            var selectionIndicator = view.FindViewById<RadioButton>(Resource.Id.selectorRadio);
            Pharmacy pharmacy = this[position];

            view.UpdateWith(pharmacy);

            SetupRadioOnClick(selectionIndicator, position);
            UpdateViewSelected(selectionIndicator, pharmacy);
            view.Visibility = ViewStates.Visible;

            if (SingleNoDisplayChoiceAvailable)
            {
                // Invisible hides the row but keeps its space in the layout, and the lone pharmacy
                // is picked without a tap.
                view.Visibility = ViewStates.Invisible;
                SelectedLocationId = pharmacy.location_id;
            }

            return view;
        }

        private void SetupRadioOnClick(RadioButton selectionIndicator, int position)
        {
            selectionIndicator.Focusable = false;
            selectionIndicator.FocusableInTouchMode = false;
            selectionIndicator.Clickable = true;
            // A recycled row keeps its one handler, which reads the position the row shows now.
            if (selectionIndicator.Tag == null)
                selectionIndicator.Click += (sender, args) => OnRadioClick((int)selectionIndicator.Tag);
            selectionIndicator.Tag = position;
        }

        private void OnRadioClick(int position)
        {
            SelectedLocationId = this[position].location_id;
            // Redrawing runs UpdateViewSelected for every visible row, which unchecks the radio
            // picked before and checks this one.
            NotifyDataSetChanged();
        }

        private void UpdateViewSelected(RadioButton selectionIndicator, Pharmacy pharmacy)
        {
            // Rows are matched by location id; with nothing picked, every radio is drawn
            // unchecked.
            var selected = !SelectedLocationId.IsNullOrEmpty() &&
                           pharmacy.location_id.Equals(SelectedLocationId);

            selectionIndicator.Checked = selected;
        }

        #endregion
    }
}
