/*
 * A clickable FrameLayout that inflates an icon-and-label layout into itself and fills the icon
 * and text from styled attributes. Both constructors go through Initialize; the two-argument one
 * passes the HomeButtonStyle theme attribute as the default style.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;

namespace AldeNix.PocketHome
{
    // cannonicalization of FrameLayouts
    public class HomeButton : FrameLayout
    {
        private ImageView Icon;
        private TextView Name;

        public HomeButton(Context context, IAttributeSet attrs)
            : base(context, attrs, Resource.Attribute.HomeButtonStyle)
        {
            Initialize(context, attrs, Resource.Attribute.HomeButtonStyle);
        }

        public HomeButton(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize(context, attrs, defStyle);
        }

        private void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            Clickable = true;

            // Removes any padding set by the style, so the inflated content fills the frame.
            SetPadding(0, 0, 0, 0);

            // Inflating with this as the root attaches the layout's views to the button, so the
            // FindViewById calls below must come after it.
            LayoutInflater.From(context).Inflate(Resource.Layout.homebutton, this);

            Icon = FindViewById<ImageView>(Resource.Id.icon);
            Name = FindViewById<TextView>(Resource.Id.name);

            TypedArray a = context.ObtainStyledAttributes(attrs, Resource.Styleable.HomeButton, defStyle, 0);

            var indexCount = a.IndexCount;
            // Only attributes that are actually set, in the XML or the style, are visited; indices
            // other than icon and name are ignored.
            for (int i = 0; i < indexCount; ++i)
            {
                var attr = a.GetIndex( i );

                switch( attr )
                {
                    case Resource.Styleable.HomeButton_homeButtonStyleIcon:
                        Icon.SetImageDrawable( a.GetDrawable( attr ) );
                        break;
                    case Resource.Styleable.HomeButton_homeButtonStyleName:
                        Name.SetText(a.GetText(attr), TextView.BufferType.Normal);
                        break;
                }
            }

            // The TypedArray must not be read after Recycle.
            a.Recycle();
        }
    }
}
