/*
 * Spinner adapter for Profile items that lets ArrayAdapter inflate spinner_item and then replaces
 * the default text in textViewItem with the profile's userName; a null item keeps whatever text
 * the base adapter set.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;

namespace AldeNix.PocketProfiles
{
    public class ProfileAdapter : ArrayAdapter<Profile>
    {
        public ProfileAdapter(Context context, IList<Profile> profiles)
            : base(context, Resource.Layout.spinner_item, Resource.Id.textViewItem, profiles)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View myView = base.GetView(position, convertView, parent);
            Profile profile = GetItem(position);
            if (profile != null)
            {
                TextView textView = myView.FindViewById<TextView>(Resource.Id.textViewItem);
                textView.Text = profile.userName;
            }
            return myView;
        }
    }
}
