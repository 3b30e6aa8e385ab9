/*
 * Feeds a list of Pharmacy items to an Android list view and draws each row as a PharmacyListItem
 * filled with the pharmacy and today's hours from PharmacySelectionViewModel. A null pharmacy, a
 * null view model or a NullReferenceException while building a row is reported to Raygun in the
 * background. The user then sees a toast and is sent back to the home screen, and an empty View
 * takes that row's place.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Mindscape.Raygun4Net;
using RalsaNexBusiness.Persistence;
using AldeNix.Core.Extensions;
using AldeNix.PocketHome;
using Log = Android.Util.Log;

namespace AldeNix.PocketLocations
{

    public class PharmacyListAdapter : BaseAdapter<Pharmacy>
    {

        readonly Context context;
        readonly IList<Pharmacy> pharmacies;
        /// <summary>
        /// Supplies today's hours for each location; GetView checks it for null before building
        /// every row.
        /// </summary>
        readonly PharmacySelectionViewModel vm;


        public PharmacyListAdapter(Context context, IList<Pharmacy> pharmacies, PharmacySelectionViewModel vm)
        {
            this.context = context;
            this.pharmacies = pharmacies;
            this.vm = vm;
        }

        public override Pharmacy this[int position] { get { return pharmacies[position]; } }

        public override int Count { get { return pharmacies.Count; } }

        public override Java.Lang.Object GetItem(int position) { return null; }

        Pharmacy GetPharmacy(int position) { return pharmacies[position]; }

        /// <summary>
        /// The position is used as the row id, so ids follow list order rather than which pharmacy
        /// sits in the row.
        /// </summary>
        public override long GetItemId(int position) { return position; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                if (GetPharmacy(position) == null)
                    throw new ManagedException("Pharmacy null for PharmacyListAdapter for position: " + position);
                if (vm == null)
                    throw new ManagedException("Viewmodel null in PharmacyListAdapter.");
                Log.Debug("PHARMACY_LIST_ADAPTER", "Get View called for position " + position);

                // Reuses the recycled row when the list passes one in, so scrolling does not build
                // a new item for each position; otherwise a fresh item is created.
                var pharmacyListItem = (PharmacyListItem)convertView ?? new PharmacyListItem(context, null);
                var pharmacy = GetPharmacy(position);
                // Hours are looked up by the pharmacy's location_id, not by its position in the
                // list.
                var hours = vm.GetTodaysHoursFor(GetPharmacy(position).location_id);
                
                pharmacyListItem.UpdateWith(pharmacy, hours);
                return pharmacyListItem;
            }
            catch(ManagedException me)
            {
                RaygunClient.Current.SendInBackground(me);
                HandleError();
                // Returning an empty View keeps the list from failing on this row while the app
                // navigates home.
                return new View(context);
            }
            catch(System.NullReferenceException nre)
            {
                RaygunClient.Current.SendInBackground("Unmanaged NullPointException in Pharmacy List Adapter", nre);
                HandleError();
                return new View(context);
            }
        }

        private void HandleError()
        {
            Android.Widget.Toast.MakeText(context, "We're sorry, an error has occured.", Android.Widget.ToastLength.Short).Show();

            if(context != null)
            {
                Intent intent = new Intent(context, typeof(HomeScreenActivity));
                // ClearTop brings an existing home activity to the front and closes the activities
                // above it, instead of stacking another copy.
                intent.AddFlags(ActivityFlags.ClearTop);
                context.StartActivity(intent);
            }
        }
    }
}
