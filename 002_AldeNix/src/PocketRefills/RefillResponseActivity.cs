/*
 * Shows the results of a multi-prescription refill as a list split into sections. On create it
 * records a Mixpanel page view, sets the layout and runs the view model's startup actions in
 * order. It then groups the prescriptions by status and gives each group its own
 * PrescriptionListAdapter under a header.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Widget;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.DTOs.Response;
using RalsaNexBusiness.WebService.DTOs.Result;
using AldeNix.Core;
using AldeNix.Core.Adapters;
using AldeNix.Core.CustomControls;
using AldeNix.Core.ViewModels;
using AldeNix.Mixpanel;

namespace AldeNix.PocketRefills
{
    [Activity(
        Label = "RalsaNex - Refill Response",
        WindowSoftInputMode = SoftInput.StateHidden,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class RefillResponseActivity : NavDrawerActivity<RefillResponseViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);            

            MixpanelService.Track(new MixpanelPageViewEvent("Refill", "Multi Refill Completed"), this);

            // Must come before UpdateListView, which looks up the list view in this layout.
            SetContentView(Resource.Layout.multi_refill_response);

            // Runs before the list is built, so whatever these actions change is seen by the
            // grouping call.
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

        private SeparatedListAdapter CreateAdapter(Dictionary<String, List<Prescription>> sortedObjects)
        {
            var adapter = new SeparatedListAdapter(this, Resource.Layout.list_section_item);
            foreach (var entry in sortedObjects)
            {
                // The dictionary key is used as the section header unchanged, and sections appear
                // in the order the dictionary enumerates them.
                var title = entry.Key;
                var value = entry.Value;
                adapter.AddSection(title, new PrescriptionListAdapter(this, value));
            }
            return adapter;
        }
    }
}
