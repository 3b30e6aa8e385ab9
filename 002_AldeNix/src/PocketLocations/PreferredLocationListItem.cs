/*
 * Checkable row for preferred locations that stores its own check state and mirrors it onto a
 * child checkbox; implementing ICheckable lets a list in choice mode drive that state. Child views
 * are looked up only in OnFinishInflate, so Bind and Checked depend on inflation having finished.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using RalsaNexBusiness.Persistence;


namespace AldeNix.PocketLocations
{
    public class PreferredLocationListItem : LinearLayout, ICheckable
    {
        private TextView name;
        private TextView address;
        private ICheckable checkbox;
        private bool _checked;

        public PreferredLocationListItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            name = FindViewById<TextView>(Resource.Id.name);
            checkbox = (ICheckable)FindViewById(Resource.Id.checkbox);
            address = FindViewById<TextView>(Resource.Id.address);
        }

        public void Bind(Pharmacy pharmacy)
        {
            // Ids with this prefix hide the address, and the else branch shows it again for a
            // reused row.
            if (pharmacy.location_id.StartsWith("no_display"))
            {
                address.Visibility = ViewStates.Gone;
            }
            else
            {
                address.Visibility = ViewStates.Visible;
            }
            name.Text = pharmacy.display_name;
            address.Text = pharmacy.address + "\n" + pharmacy.CityStateZip;
        }

        public void Toggle()
        {
            // Flips the stored flag rather than the checkbox's own state, and goes through the
            // setter so the two stay in step.
            Checked = !_checked;
        }

        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                checkbox.Checked = value;
            }
        }
    }

}
