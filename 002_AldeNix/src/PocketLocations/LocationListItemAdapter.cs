/*
 * Feeds Pharmacy records to a ListView. It inflates a row layout only when no recycled row is
 * passed in. It then binds the row by calling As<PreferredLocationListItem>() on the view and
 * passing Bind the item at that position.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using AldeNix.PocketLocations;

namespace AldeNix.PocketLocations
{
    public class LocationListItemAdapter : ArrayAdapter<Pharmacy>
    {
        private LayoutInflater inflater;

        public LocationListItemAdapter(Context context, IList<Pharmacy> items)
            : base(context, 0, items)
        {
            inflater = LayoutInflater.From(context);
        }

        public override View GetView(int position, View view, ViewGroup parent)
        {
            if (view == null)
            {
                // attachToRoot is false because the ListView adds the returned row itself.
                view = inflater.Inflate(Resource.Layout.location_list_item_with_notification, parent, false);
            }

            var item = GetItem(position);
            view.As<PreferredLocationListItem>().Bind(item);
            return view;
        }
    }
}
