/*
 * Handles taps on a pharmacy's map, navigation, phone and web entries. Each handler records a
 * Mixpanel page view and then starts an Android intent built from the Pharmacy property, which
 * must be set before any handler runs.
 */
using RalsaNexBusiness.Persistence;
using AldeNix.Mixpanel;
using AldeNix.Core.Extensions;

namespace AldeNix.PocketLocations
{
    using System;

    using Android.Content;
    using Android.Views;

    public class PharmacyInfoController
    {
        public PharmacyInfoController() {}

        public Pharmacy Pharmacy { get; set; }

        public void OnMapClicked(View view)
        {
            MixpanelService.Track(new MixpanelPageViewEvent("Locations", "Map"), view.Context);

            // The street address and city/state/zip are joined with a space and URL-encoded into a
            // geo query. Coordinates 0,0 with q make the map app search for that address.
            var geoUri = Android.Net.Uri.Parse("geo:0,0?q=" + Java.Net.URLEncoder.Encode(Pharmacy.address + " " + Pharmacy.CityStateZip));
            var mapIntent = new Intent(Intent.ActionView, geoUri);

            view.Context.StartActivity(mapIntent);
        }

        public void OnNavigationClicked(View view)
        {
            MixpanelService.Track(new MixpanelPageViewEvent("Locations", "Map"), view.Context);

            var geoUri = Android.Net.Uri.Parse("google.navigation:q=" + Java.Net.URLEncoder.Encode(Pharmacy.address + " " + Pharmacy.CityStateZip));
            var mapIntent = new Intent(Intent.ActionView, geoUri);

            view.Context.StartActivity(mapIntent);
        }

        public void OnPhoneClicked(View view)
        {
            MixpanelService.Track(new MixpanelPageViewEvent("Locations", "Call"), view.Context);

            var telUri = Android.Net.Uri.Parse("tel:" + Pharmacy.contact_phone);
            // ActionCall places the call directly instead of opening the dialer, which needs the
            // CALL_PHONE permission.
            var callIntent = new Intent(Intent.ActionCall, telUri);

            view.Context.StartActivity(callIntent);
        }

        public void OnWebClicked(View view)
        {
            var mixpanelEvent = new MixpanelPageViewEvent("Locations", "URL");
            mixpanelEvent.AddProperty("URL", Pharmacy.website_url);
            MixpanelService.Track(mixpanelEvent, view.Context);
            
            var url = Android.Net.Uri.Parse(Pharmacy.website_url.StartsWith("http") ? Pharmacy.website_url : "http://" + Pharmacy.website_url);
            Logger.i.Info("ralsanex", "URL: " + url);
            var urlIntent = new Intent(Intent.ActionView, url);

            view.Context.StartActivity(urlIntent);
        }
    }
}
