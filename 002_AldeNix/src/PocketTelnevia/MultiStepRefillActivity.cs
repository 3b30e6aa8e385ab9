/*
 * Runs the refill as a four-page wizard. OnCreate binds each page view to its part of the shared
 * view model, sets the pharmacy to the preferred one and builds a ButtonedWizardPageAdapter around
 * the pages and the Next button. The Next button and the back key both go through the adapter,
 * which calls Show to swap the visible page and calls Submit once the pages are done. Submit runs
 * the submission on a pool thread, then returns to the UI thread to close the progress dialog. The
 * result is shown either on the response screen or through the handler in AppConfig.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Wizard;

namespace AldeNix.PocketTelnevia
{
    /// <summary>
    /// The multi-step refill: its four pages (layout multi_step_refill) shown one at a time with the view models of one
    /// TelneviaRefillViewModel. Next checks the page and moves on, Back goes to the page before (and leaves on the
    /// first), and Submit on the last page sends the refill.
    /// </summary>
    [Activity(
        Label = "RalsaNex - Refill",
        Theme = "@style/CompatTheme",
        WindowSoftInputMode = SoftInput.StateHidden,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class MultiStepRefillActivity : NavDrawerActivity<TelneviaRefillViewModel>
    {
        /// <summary>
        /// Marks the response screen's result so that OnActivityResult can tell it apart.
        /// </summary>
        const int ResponseRequestCode = 9;

        ButtonedWizardPageAdapter _wizard;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.multi_step_refill);

            var demographics = FindViewById<TelneviaDemographicsPage>(Resource.Id.page_demographics);
            demographics.ViewModel = _viewModel.DemographicsViewModel;
            var prescriptions = FindViewById<TelneviaPrescriptionsPage>(Resource.Id.page_prescriptions);
            prescriptions.ViewModel = _viewModel.PrescriptionsViewModel;
            var delivery = FindViewById<TelneviaDeliveryPage>(Resource.Id.page_delivery);
            delivery.ViewModel = _viewModel.DeliveryViewModel;
            var payment = FindViewById<TelneviaPaymentPage>(Resource.Id.page_payment);
            payment.ViewModel = _viewModel.PaymentViewModel;
            // Runs after every page has its view model.
            _viewModel.SetPharmacyToPreferred();

            var nextButton = FindViewById<Button>(Resource.Id.button_next);
            _wizard = new ButtonedWizardPageAdapter.Builder(new PageList(demographics, prescriptions, delivery, payment), nextButton, Finish)
                .WithNextPressedAction(() => Show(_wizard.NextPage))
                .WithBackPressedAction(() => Show(_wizard.PreviousPage))
                .WithCompletedAction(Submit)
                .Build();
            // The click does not move pages itself; the adapter decides whether the current page
            // lets it step forward.
            nextButton.Click += (s, e) => _wizard.TryStepForward();
        }

        public override void OnBackPressed()
        {
            // The back key goes to the wizard instead of closing the activity at once.
            _wizard.TryStepBack();
        }

        /// <summary>
        /// Called before the wizard changes its step, so CurrentPage is still the page being left.
        /// </summary>
        void Show(ContentPage page)
        {
            // Hides the page being left, which is only possible because the wizard has not changed
            // its step yet.
            _wizard.CurrentPage.Visibility = ViewStates.Gone;
            page.Visibility = ViewStates.Visible;
        }

        void Submit()
        {
            var progressDialog = AldeNix.Core.ProgressDialog.Show(this, "Submitting Refill Request", "Submitting");
            ThreadPool.QueueUserWorkItem(state =>
            {
                // The result starts as a failure, so an exception thrown by PerformSubmission
                // still reaches ShowResult as a failed submission.
                var result = new ValidationResult(false, "submission failed").GetSubmissionResult();
                try
                {
                    result = _viewModel.PerformSubmission();
                }
                catch (Exception)
                {
                    // shown as the failure above
                }
                // The dialog and the result screens are views, so they are handled back on the UI
                // thread.
                RunOnUiThread(() =>
                {
                    progressDialog.Dismiss();
                    ShowResult(result);
                });
            });
        }

        void ShowResult(SubmissionResult result)
        {
            var hasProfile = _viewModel.PrescriptionsViewModel.HasProfile;
            // A submission with several replies goes to the response screen. The replies are
            // passed in the shared ActivityArguments slot, which RefillResponseViewModel reads and
            // later empties.
            if (!result.SingleResult)
            {
                AppConfig.i.ActivityArguments = result.RefillResults;
                StartActivityForResult(new Intent(this, typeof(TelneviaResponseActivity)), ResponseRequestCode);
            }
            else if (result.AllSucceeded)
            {
                AppConfig.i.RefillResponseHandler.OnSuccess(this, hasProfile);
            }
            else
            {
                AppConfig.i.RefillResponseHandler.OnFailure(this, result.SingleResultMessage, hasProfile);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == ResponseRequestCode)
            {
                // Whatever the response screen returns, this activity closes with Ok.
                SetResult(Result.Ok);
                Finish();
            }
        }
    }
}
