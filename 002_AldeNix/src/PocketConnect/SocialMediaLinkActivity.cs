/*
 * Builds the connect screen's list of social links from the company record and opens the tapped
 * link in another app. OnCreate logs a page view, inflates the layout, hooks the click handler and
 * attaches the adapter made by CreateAdapter. CreateAdapter reads the company's website, facebook,
 * twitter and blog links in that order, and AddItem keeps only the ones that are not empty. Row
 * positions therefore match the filtered list, which the click handler reads back through the same
 * adapter.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;
using AldeNix.Mixpanel;

namespace AldeNix.PocketConnect
{
	/// <summary>
	/// Portrait is fixed, and orientation and keyboard changes are handled by the activity itself
	/// instead of restarting it.
	/// </summary>
	[Activity(Label = "SocialMediaLinkActivity", ScreenOrientation = ScreenOrientation.Portrait,
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
	public class SocialMediaLinkActivity : NavDrawerActivity
	{
		private ListView _listView;
		private ArrayAdapter<SocialMediaItem> _adapter;

		protected override int SelectedNavDrawerItem { get { return Resource.Id.connect; } }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			MixpanelService.Track (new MixpanelPageViewEvent ("Connect", "Landing"), this);

			SetContentView(Resource.Layout.social_media_link);
			_listView = FindViewById<ListView>(Android.Resource.Id.List);
			_listView.ItemClick += OnListItemClick;
            _adapter = CreateAdapter();
            _listView.Adapter = _adapter;
		}

        private ArrayAdapter<SocialMediaItem> CreateAdapter()
        {
            var items = new List<SocialMediaItem>();

            SocialMediaLink socials = CompanyRepository.i.Company.social_media;
            AddItem(socials.website, Resource.Drawable.website, Resource.String.menu_website, items);
            AddItem(socials.facebook, Resource.Drawable.facebook, Resource.String.menu_facebook, items);
            AddItem(socials.twitter, Resource.Drawable.twitter, Resource.String.menu_twitter, items);
            AddItem(socials.blog, Resource.Drawable.blog,  Resource.String.menu_blog, items);

            return new SocialMediaLinkAdapter(this, items);
        }

	    private static void AddItem(string link, int drawableId, int stringId, ICollection<SocialMediaItem> items)
	    {
	        // Empty links are dropped, so a company with no blog link shows three rows instead of
	        // four with one that opens nothing.
	        if(!link.IsNullOrEmpty())
	        {
	            items.Add(new SocialMediaItem(drawableId, stringId, link));
	        }
	    }

	    protected void OnListItemClick(object sender, AdapterView.ItemClickEventArgs args)
		{
            string url = _adapter.GetItem(args.Position).Link;
            Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
			StartActivity(i);
		}
	}

}
