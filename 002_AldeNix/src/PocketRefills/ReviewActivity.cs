/*
 * Shows the refill review screen by hosting a ReviewFragment built from the launching intent's
 * extras. IntentBuilder writes those extras under the same keys that OnCreate reads, with the
 * profile stored as a JSON string and the rx numbers as a string array. OnCreate adds the fragment
 * only when none with the review_fragment tag exists. A recreated activity therefore keeps the
 * restored fragment instead of stacking a second one.
 */
using Android.App;
using Android.Content;
using Android.OS;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.fastJson;
using AldeNix.Core;
using AldeNix.Mixpanel;

namespace AldeNix.PocketRefills
{
	[Activity(Label = "ReviewActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class ReviewActivity : NavDrawerActivity
    {
        /// <summary>
        /// These extra keys are shared by IntentBuilder and OnCreate; changing a key on one side
        /// only leaves the fragment with a null value for that extra.
        /// </summary>
        private const string EXTRA_LOCATION_ID = "location_id";
        private const string EXTRA_SUBMISSION_METHOD = "submission_method";
        private const string EXTRA_DELIVERY_OPTION = "delivery_option";
        private const string EXTRA_COMMENTS = "comments";
        private const string EXTRA_PROFILE = "profile";
        private const string EXTRA_RX_NUMBERS = "rx_numbers";

	    protected override void OnCreate(Bundle bundle)
	    {
		    base.OnCreate(bundle);

				MixpanelService.Track(new MixpanelPageViewEvent("Refill", "Review"), this);

				var fragment = (ReviewFragment)SupportFragmentManager.FindFragmentByTag("review_fragment");

				if (fragment == null)
				{
						fragment = ReviewFragment.From(Intent.GetStringExtra(EXTRA_LOCATION_ID),
																					 Intent.GetStringExtra(EXTRA_SUBMISSION_METHOD),
																					 Intent.GetStringExtra(EXTRA_DELIVERY_OPTION),
																					 Intent.GetStringExtra(EXTRA_COMMENTS),
																					 Intent.GetStringExtra(EXTRA_PROFILE),
																					 Intent.GetStringArrayExtra(EXTRA_RX_NUMBERS));

						SupportFragmentManager
							.BeginTransaction()
							.Add(Android.Resource.Id.Content, fragment, "review_fragment")
							.Commit();
				}
		}

		/// <summary>
		/// Chains setters onto one Intent aimed at ReviewActivity, and extras that are never set
		/// come back as null in OnCreate. Build returns that same Intent instance, so setter calls
		/// made after Build still change it.
		/// </summary>
		public class IntentBuilder
        {
            private Intent intent;

            public IntentBuilder(Context context)
            {
                intent = new Intent(context, typeof (ReviewActivity));
            }

            public IntentBuilder LocationId(string locationId)
            {
                intent.PutExtra(EXTRA_LOCATION_ID, locationId);
                return this;
            }

            public IntentBuilder SubmissionMethod(string submissionMethod)
            {
                intent.PutExtra(EXTRA_SUBMISSION_METHOD, submissionMethod);
                return this;
            }

            public IntentBuilder DeliveryOption(string deliveryOption)
            {
                intent.PutExtra(EXTRA_DELIVERY_OPTION, deliveryOption);
                return this;
            }

            public IntentBuilder Comments(string comments)
            {
                intent.PutExtra(EXTRA_COMMENTS, comments);
                return this;
            }

            public IntentBuilder Profile(Profile profile)
            {
                // These serializer options are set on the JSON.Instance object before the profile
                // is turned into the string that OnCreate later passes to ReviewFragment.From.
                var json = JSON.Instance;
                json.UseOptimizedDatasetSchema = false;
                json.UseSerializerExtension = false;
                string serializedProfile = json.ToJSON(profile);
                intent.PutExtra(EXTRA_PROFILE, serializedProfile);
                return this;
            }

            public IntentBuilder RxNumbers(string[] rxNumbers)
            {
                intent.PutExtra(EXTRA_RX_NUMBERS, rxNumbers);
                return this;
            }

            public Intent Build()
            {
                return intent;
            }
        }
    }
}
