/*
 * Wraps an inflated pharmacy row layout in a LinearLayout and fills its three text fields from a
 * Pharmacy, collapsing the row for display-only entries.
 */
using Android.Content;
using Android.Util;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Persistence;

namespace AldeNix.PocketTelnevia
{
	public class TelneviaPharmacyListItem : LinearLayout
	{
		public TelneviaPharmacyListItem (Context context, IAttributeSet attrs) 
			: base(context, attrs)
		{
			Initialize ();
		}

		private void Initialize()
		{
			var inflater = LayoutInflater.From (Context);
			// Passing this with true attaches the inflated children directly to this view, so the
			// FindViewById calls in SetupTextViews find them.
			inflater.Inflate(Resource.Layout.telnevia_pharmacy_row, this, true);
		}

		public void UpdateWith(Pharmacy pharmacy)
		{
			if (pharmacy.IsDisplayOnly)
				this.Visibility = ViewStates.Gone;
				
			// Text is filled even when the row has just been collapsed.
			SetupTextViews (pharmacy);
		}

		private void SetupTextViews(Pharmacy pharmacy)
		{
			var displayNameView = FindViewById<TextView> (Resource.Id.pharmacy_row_display_name);
			var addressView = FindViewById<TextView> (Resource.Id.pharmacy_row_address);
			var cityStateZipView = FindViewById<TextView> (Resource.Id.pharmacy_row_city_state_zip);

			displayNameView.Text = pharmacy.display_name;
			addressView.Text = pharmacy.address;
			cityStateZipView.Text = pharmacy.CityStateZip;
		}
	}
}
