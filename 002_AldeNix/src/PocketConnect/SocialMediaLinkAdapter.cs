/*
 * Fills each social link row with its label and icon. GetView inflates the row layout only when no
 * recycled view is offered, and keeps a ViewHolder with the found child views in the view's Tag.
 * On every call it rebinds that holder to the item at the position, so recycled rows show current
 * data without repeating the view lookups.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketConnect
{
    public class SocialMediaLinkAdapter : ArrayAdapter<SocialMediaItem>
    {
        /// <summary>
        /// Resource id 0 is passed because GetView inflates its own row layout.
        /// </summary>
        public SocialMediaLinkAdapter(Context context, IList<SocialMediaItem> items)
            : base(context, 0, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.link_list_item, parent, false);
                convertView.Tag = new ViewHolder(convertView);
            }

            convertView.Tag.As<ViewHolder>().Bind(GetItem(position));
            return convertView;
        }

        private class ViewHolder : Java.Lang.Object
        {
            private TextView text;
            private ImageView image;

            public ViewHolder(View parent)
            {
                text = parent.FindViewById<TextView>(Resource.Id.tvLinkviewtxt);
                image = parent.FindViewById<ImageView>(Resource.Id.ivlinkviewimg);
            }

            public void Bind(SocialMediaItem item)
            {
                text.SetText(item.TextId);
                image.SetImageResource(item.ImageId);
            }
        }
    }
}
