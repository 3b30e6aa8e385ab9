/*
 * Lists a profile's prescriptions grouped by status and lets the user choose ones to refill. The
 * view model raises events that this activity turns into UI: loading prescriptions on a worker
 * thread behind a progress dialog, managed alert dialogs for a missing profile, an unfillable
 * prescription or a failed service call, and a toast when there is nothing to refill. When the
 * view model raises FillPrescriptions, the user name and chosen prescriptions are returned as an
 * Ok result and the activity finishes. Handlers are attached before the view model's startup
 * actions run, so events those actions raise already have listeners.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AldeNix.Core;
using AldeNix.Core.CustomControls;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using System.Threading;
using ProgressDialog = AldeNix.Core.ProgressDialog;

namespace AldeNix.PocketRefills
{
    [Activity(
        Label = "RalsaNex - Prescriptions",
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden,
        Theme = "@style/CompatTheme")]
    public class PrescriptionsListActivity : NavDrawerActivity<PrescriptionsListViewModel>
    {
        /// <summary>
        /// Set on the UI thread before the worker is queued and dismissed on the UI thread once the
        /// service call returns.
        /// </summary>
        private ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PrescriptionsListLayout);
            
            var button = FindViewById<Button>(Resource.Id.buttonMoreRefills);
            button.Click += (s, e) =>
            {
                _viewModel.RefillClicked();
            };

            _viewModel.PullPrescriptions += PullProfilePrescriptions;
            // This dialog's Ok button does nothing beyond closing it; the activity stays open.
            _viewModel.NoProfileSoClose += () =>{ ShowDialog((int) DialogStates.NeedSetupProfile); };
            _viewModel.CannotFillPrescription += msg =>
            {
                // The message travels under the "msg" key, which OnCreateDialog reads back.
                Bundle args = new Bundle();
                args.PutString("msg", msg);

                ShowDialog((int)DialogStates.CannotFillPrescription, args);
            };
            _viewModel.NothingToRefill += msg => this.MakeToast(msg, false);

            _viewModel.FillPrescriptions += CloseScreen;

            var listview = FindViewById<ListView>(Resource.Id.listView1);
            listview.ItemClick += listview_ItemClick;

            // Runs only after every handler is attached so that any event raised here reaches this
            // activity.
            foreach (var startAction in _viewModel.StartupActions)
            {
                startAction();
            }
        }

        private void CloseScreen(string userName, List<Prescription> prescriptions)
        {
            var refillTrack = new MixpanelPageViewEvent("Refill", "Manual Entry Start");
            // The tracked count is the number of prescriptions returned, e.g. three chosen
            // prescriptions send Count 3.
            refillTrack.AddProperty("Count", prescriptions.Count);
            MixpanelService.Track(refillTrack, this);

            var returnIntent = new Intent();
            returnIntent.BundleProfile(userName);
            returnIntent.BundlePrescriptions(prescriptions);

            SetResult(Result.Ok, returnIntent);

            this.Finish();
        }      

        void listview_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Logger.i.Info("ralsanex", "item index clicked = {0}", e.Position);
            // The adapter position is passed on unchanged; the view model maps it to a
            // prescription.
            _viewModel.PrescriptionSelected(e.Position);
        }

        /// <summary>
        /// Managed dialogs are built once per id; unless RemoveDialog is called, a later ShowDialog
        /// with the same id reuses the first dialog, message included.
        /// </summary>
        protected override Dialog OnCreateDialog(int id, Bundle args)
        {
            Dialog dialog = null;

            switch (id)
            {
                case (int)DialogStates.CannotFillPrescription:
                    AlertDialog.Builder cannotFillBuilder = new AlertDialog.Builder(this);

                    // Falls back to a placeholder text when ShowDialog was called without args.
                    String message = (args != null) ? args.GetString("msg") : "args are empty";

                    cannotFillBuilder
                        .SetPositiveButton("Ok", (s, e) =>  { RemoveDialog(id); })
                        .SetMessage(message)
                        .SetCancelable(false);
                    
                    dialog = cannotFillBuilder.Create();
                    break;
                case (int)DialogStates.NeedSetupProfile:
                    AlertDialog.Builder profileNotFoundBuilder = new AlertDialog.Builder(this);

                    String profileNotFoundMessage = "Profile not found. Please contact pharmacy to verify required information.";

                    profileNotFoundBuilder
                        .SetPositiveButton("Ok", (s, e) => { })
                        .SetMessage(profileNotFoundMessage)
                        .SetCancelable(false);

                    dialog = profileNotFoundBuilder.Create();
                    break;
                                     
                case (int)DialogStates.ServiceFailedToRetrievePrescriptionsForProfile:
                    AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(this);

                    String serviceFailedMessage = (args != null) ? args.GetString("msg") : "args are empty";

                    dialogBuilder
                        .SetPositiveButton("Ok", (s, e) => 
                        { 
                            // A failed retrieval leaves nothing to show, so Ok closes the whole
                            // screen.
                            this.Finish();
                        })
                        .SetMessage(serviceFailedMessage)
                        .SetCancelable(false);

                    dialog = dialogBuilder.Create();
                    break;

                default:
                    dialog = base.OnCreateDialog(id, args);
                    break;
            }

            return dialog;
        }

        private void PullProfilePrescriptions()
        {
            progressDialog = ProgressDialog.Show(this, "Retrieving Profile", "Retrieving");
            // The service call runs on a pool thread so the UI thread stays free while the
            // progress dialog is up.
            ThreadPool.QueueUserWorkItem(state =>
            {
                PullPrescriptions();
            });
        }

        private void PullPrescriptions()
        {
            var result = _viewModel.PullPrescriptionsViaService();                        

            // The progress dialog and list view are touched only on the UI thread, and the
            // progress dialog is dismissed before either outcome.
            RunOnUiThread(() =>
            {
                progressDialog.Dismiss();
                
                // On failure the list is left unchanged and only the error dialog appears.
                if (result.Result == false)
                {
                    Bundle args = new Bundle();
                    args.PutString("msg", result.Message);

                    this.ShowDialog((int)DialogStates.ServiceFailedToRetrievePrescriptionsForProfile, args);
                    return;
                }

                UpdateListView();
            });
        }
       
        private void UpdateListView()
        {
            var listview = FindViewById<ListView>(Resource.Id.listView1);

            var adapter = CreateAdapter(_viewModel.GetPrescriptionsGroupByStatus());
            listview.Adapter = adapter;            
        }

        private SeparatedListAdapter CreateAdapter(Dictionary<string, List<Prescription>> sortedObjects)
        {
            var adapter = new SeparatedListAdapter(this, Resource.Layout.PrescriptionsSinglePresInfo);

            // One section per status key, in the dictionary's enumeration order, each backed by
            // its own PrescriptionListAdapter.
            foreach(var entry in sortedObjects)
            {
                var status = entry.Key;
                var items = entry.Value;

                adapter.AddSection(status, new PrescriptionListAdapter(this, items));
            }

            return adapter;
        }
    }
}
