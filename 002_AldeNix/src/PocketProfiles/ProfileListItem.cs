/*
 * Profile row that inflates its layout, sends edit and delete clicks to the hosting
 * ProfileSelectionActivity, and names the profile by the index last passed to UpdateWith.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Apis;
using RalsaNexBusiness.Domain;

namespace AldeNix.PocketProfiles
{
    public class ProfileListItem : LinearLayout
    {
        private ProfileSelectionActivity context;
        private int index;

        public ProfileListItem(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {

            Initialize();
        }

        private void Initialize()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.profile_list_item, this, true);

            // The row must be created inside a ProfileSelectionActivity, because any other context
            // makes this cast throw.
            context = (ProfileSelectionActivity)Context;
            SetupHandlers();
        }

        private void SetupHandlers()
        {
            // The lambdas read the index field when clicked, so after UpdateWith rebinds the row
            // they report its new position.
            FindViewById(Resource.Id.edit_button).Click += (s, e) => context.OnProfileEditSelected(index);
            FindViewById(Resource.Id.delete_pill_box).Click += (s, e) => context.OnProfileDeleteSelected(index);
        }

        public void UpdateWith(Profile profile, int index)
        {
            FindViewById<TextView>(Resource.Id.name).Text = profile.userName;
            this.index = index;
        }
    }
}
