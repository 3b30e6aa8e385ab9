/*
 * Shows the terms page from the view model's TermsUrl in a WebView, with Accept and Reject
 * buttons. Accept tracks a Mixpanel event, stores acceptance through the view model, and finishes
 * with Result.Ok. Reject tracks an event, stores rejection, and ends the whole process with
 * Environment.Exit(0). Back steps through the WebView's history before falling back to the default
 * back behaviour.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using RalsaNexBusiness;
using AldeNix.Core;
using AldeNix.Mixpanel;

namespace AldeNix.Security
{
	[Activity(Label = "AcceptTermsActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
	public class AcceptTermsActivity : BaseActivity<AcceptTermsViewModel>
	{
		WebView webView;

		protected override void OnCreate(Bundle bundle)
		{
			// Initialize reads _viewModel, so it must be available once base.OnCreate returns.
			base.OnCreate (bundle);	
			Initialize();

			_viewModel.TermsAccepted += () => FinishWithResult(Result.Ok);
			// Rejection exits the process rather than finishing the activity, so no result reaches
			// the caller.
			_viewModel.TermsRejected += () => System.Environment.Exit(0);
		}

		private void Initialize()
		{
			SetContentView(Resource.Layout.AcceptTermsLayout);
			SetupWebView();
			SetupHandlers();
		}

		private void SetupWebView()
		{
			webView = FindViewById<WebView>(Resource.Id.webView);
			webView.SetWebViewClient(new AldeNix.Core.InternallyLinkingWebViewClient());
			webView.LoadUrl(_viewModel.TermsUrl);
		}

		private void SetupHandlers()
		{
			FindViewById(Resource.Id.btnAccept).Click += (s, e) =>
			{
				MixpanelService.Track(new MixpanelTermsEvent(MixpanelTermsEvent.TERMS_ACCEPTED), this);
				_viewModel.AcceptTerms();
			};
			FindViewById(Resource.Id.btnReject).Click += (s, e) =>
			{
				MixpanelService.Track(new MixpanelTermsEvent(MixpanelTermsEvent.TERMS_REJECTED), this);
				_viewModel.RejectTerms();
			};
		}

		public void FinishWithResult(Result result)
		{
			base.SetResult(result);
			Finish();
		}

		public override void OnBackPressed()
		{
			// Back goes to the previous page inside the WebView while there is history, and only
			// then leaves the screen.
			if (webView.CanGoBack())
			{
				webView.GoBack();
			}
			else
			{
				base.OnBackPressed();
			}
		}
	}
}
