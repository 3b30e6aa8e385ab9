using Android.Content;
using Android.Views;
using Android.Widget;

using System;
using System.Collections.Generic;

using RalsaNexBusiness.Domain;

namespace AldeNix.PocketProfiles
{
    /// <summary>
    /// An adapter for a linear list of profiles.
    /// </summary>
    public class ProfileListAdapter : BaseAdapter<Profile>
    {
        private Context context;
        private IList<Profile> profiles;

        /// <summary>
        /// Constructs a list of profiles
        /// </summary>
        /// <param name="context">The android context</param>
        /// <param name="profiles">The list of profiles</param>
        public ProfileListAdapter(Context context, IList<Profile> profiles)
        {
            this.context = context;
            this.profiles = profiles;
        }

        public override Profile this[int position]
        {
            get { return profiles[position]; }
        }

        public override int Count
        {
            get
            {
                return profiles.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// Gets the Profile at a specific position
        /// </summary>
        /// <param name="position">The integer position of the item</param>
        /// <returns>The Profile</returns>
        private Profile GetProfile(int position)
        {
            return profiles[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Gets the view at a particular position, recycling using the viewholder pattern
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var listItem = (ProfileListItem) convertView ?? new ProfileListItem(parent.Context, null);
            listItem.UpdateWith(GetProfile(position), position);
            return listItem;            
        }
    }
}
