/*
 * Shows Telnevia refill responses as a list with one section per status. On create it sets the
 * layout, runs the view model's startup actions in order and then builds a SeparatedListAdapter
 * with a TelneviaRefillResponseAdapter for each status group. Unlike the refill response screen,
 * it records no Mixpanel event and turns raw status keys into readable headers.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness;
using RalsaNexBusiness.Cart;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.FileUpload;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.Utils;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.DTOs.Response;
using AldeNix.Core;
using AldeNix.Core.Adapters;
using AldeNix.Core.CustomControls;
using AldeNix.PocketRefills;

namespace AldeNix.PocketTelnevia
{
    using RalsaNexBusiness.WebService.DTOs;

    [Activity(
        Label = "RalsaNex - Refill Response",
        Theme = "@style/CompatTheme",
        WindowSoftInputMode = SoftInput.StateHidden,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class TelneviaResponseActivity : NavDrawerActivity<TelneviaRefillResponseViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set before UpdateListView looks up the list view.
            SetContentView(Resource.Layout.multi_refill_response);

            foreach (var action in _viewModel.StartupActions)
            {
                action();
            }

            UpdateListView();
        }

        private void UpdateListView()
        {
            var lv = FindViewById<ListView>(Resource.Id.list);
            var adapter = CreateAdapter(_viewModel.GetRefillResponseGroupByStatus());
            lv.Adapter = adapter;
        }

        private SeparatedListAdapter CreateAdapter(Dictionary<String, List<PrescriptionResponseDTO>> sortedObjects)
        {
            var adapter = new SeparatedListAdapter(this, Resource.Layout.list_section_item);
            foreach (var entry in sortedObjects)
            {
                // Dictionary keys are never null, so FormatLabel can call StartsWith without a
                // null check.
                var title = FormatLabel(entry.Key);
                var value = entry.Value;

                adapter.AddSection(title, new TelneviaRefillResponseAdapter(this, value));
            }
            return adapter;
        }

        private static String FormatLabel(String status)
        {
            if (status.StartsWith("TELNEVIA::"))
            {
                // Replace removes every occurrence of the prefix, not just the leading one.
                status = status.Replace("TELNEVIA::", string.Empty);
            }
            // Example: "TELNEVIA::READY_FOR_PICKUP" becomes "READY_FOR_PICKUP", then "ready for
            // pickup" before Capitalize is applied.
            return status.Replace("_", " ").ToLower().Capitalize();
        }
    }
}
