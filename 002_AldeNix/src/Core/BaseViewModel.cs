/*
 * Base class for view models that lets subclasses signal the UI through three events: finish,
 * finish an activity by id, and show a toast message.
 */
using System;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Core
{
	public class BaseViewModel : IViewModel
	{
	    public BaseViewModel() {}

	    public event System.Action Finish;
	    public event Action<int> FinishActivity;
        public event Action<string, bool> Toaster;
        
        protected void RaiseFinish()
        {
            Finish.RaiseIfNotNull();
        }

        protected void RaiseFinishActivity(int activityId)
        {
            FinishActivity.RaiseIfNotNull(activityId);
        }

        /// <summary>
        /// The message and long-duration flag are passed unchanged to Toaster subscribers.
        /// </summary>
        protected void RaiseToast(string message, bool durationLong)
        {
            Toaster.RaiseIfNotNull (message, durationLong);
        }
	}
}
