/*
 * Reports the outcome of a refill submission in a dialog that cannot be cancelled, and tracks a
 * Mixpanel page-view event for success or for failure. The success text comes from the
 * SuccessMessage delegate, which is evaluated at the moment of success. On success, pressing OK
 * sets Result.Ok and finishes the activity. On failure, the activity stays open. When
 * isThroughProfile is false, both paths add a tip about refilling from a profile. The context
 * argument must be an Activity.
 */
using System;
using Android.App;
using Android.Content;
using RalsaNexBusiness;
using RalsaNexBusiness.Extensions;
using AldeNix.Mixpanel;

namespace AldeNix.PocketRefills.RefillResponseHandlers
{
	public class DialogRefillResponseHandler : IRefillResponseHandler
	{
		public DialogRefillResponseHandler(Func<String> successMessage)
		{
			SuccessMessage = successMessage;
		}

		public Func<String> SuccessMessage { get; set; }

		public virtual void OnSuccess(Object context, Boolean isThroughProfile)
		{
			var activity = (Activity)context;
			MixpanelService.Track(new MixpanelPageViewEvent("Refill", "Single Submission Success"), activity);
			var message = SuccessMessage();
		
			if (!isThroughProfile)
			{
				message += "\nTip: To save time, refill from a profile.";
			}

			// Only the success path passes a callback, so only here does OK close the activity.
			ShowDialog(activity, "Thanks", message, () => {
				activity.SetResult(Result.Ok);
				activity.Finish();
			});
		}

		public virtual void OnFailure(Object context, String message, Boolean isThroughProfile)
		{
			// The tip is added before tracking, so the tracked message includes it.
			if (!isThroughProfile)
			{
				message += "\nTip: To save time, refill from a profile.";
			}
			var activity = (Activity)context;
			var evt = new MixpanelPageViewEvent("Refill", "Single Submission Failure");
			evt.AddProperty("Mesasage", message);
			MixpanelService.Track(evt, activity);
			ShowDialog(activity, "Could not submit", message, null);
		}

		protected void ShowDialog(Activity activity, String title, String message, Action onClick)
		{
			new AlertDialog.Builder(activity)
				.SetTitle(title)
				.SetMessage(message)
				.SetCancelable(false)
				.SetPositiveButton(Android.Resource.String.Ok, (s, e) => onClick.RaiseIfNotNull())
			.Show();
		}
	}
}
