/*
 * Inflates a pharmacy row into itself and wires its map, directions, phone and web buttons once to
 * a single PharmacyInfoController. Each UpdateWith call rebinds the row and points the controller
 * at the new Pharmacy, so clicks act on whichever pharmacy was bound last.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using RalsaNexBusiness.Apis;
using RalsaNexBusiness.Persistence;

namespace AldeNix.PocketLocations
{
    public class PharmacyListItem : LinearLayout
    {
        PharmacyInfoController controller;

        public PharmacyListItem(Context context, IAttributeSet attrs) 
            : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Passing this with true makes the layout's views children of the row, so the
            // FindViewById calls below find them.
            LayoutInflater.From(Context).Inflate(Resource.Layout.pharmacy_list_item, this, true);

            controller = new PharmacyInfoController();

            SetupHandlers();
        }

        public void UpdateWith(Pharmacy pharmacy, string todaysHours)
        {
            // Location ids that begin with this prefix drop the shield box entirely, because Gone
            // frees its space; the else branch restores it when a reused row is rebound.
            if(pharmacy.location_id.StartsWith("no_display")){
				FindViewById (Resource.Id.shield_box).Visibility = ViewStates.Gone;
            }else{
				FindViewById (Resource.Id.shield_box).Visibility = ViewStates.Visible;
            }

            FindViewById<TextView>(Resource.Id.pharmacy_name).Text = pharmacy.display_name;
            controller.Pharmacy = pharmacy;
            FindViewById<TextView>(Resource.Id.hours_info).Text = "Today's Hours: " + todaysHours;
            // Invisible rather than Gone keeps the web button's space, so the layout doesn't shift
            // when a pharmacy has no website.
            if (string.IsNullOrWhiteSpace(pharmacy.website_url)) {
                FindViewById (Resource.Id.web_button).Visibility = ViewStates.Invisible;
            } else {
                FindViewById (Resource.Id.web_button).Visibility = ViewStates.Visible;
            }
        }

        private void SetupHandlers()
        {
            FindViewById(Resource.Id.map_button).Click += (s, e) => controller.OnMapClicked(this);
            FindViewById(Resource.Id.nav_button).Click += (s, e) => controller.OnNavigationClicked(this);
            FindViewById(Resource.Id.phone_box).Click += (s, e) => controller.OnPhoneClicked(this);
            FindViewById(Resource.Id.web_button).Click += (s, e) => controller.OnWebClicked(this);
        }
    }
}
