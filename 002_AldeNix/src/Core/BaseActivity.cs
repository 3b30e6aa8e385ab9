using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using AldeNix.Core.Extensions;
using AldeNix.PocketSync;
using SyncResult = AldeNix.PocketSync.SyncResult;

namespace AldeNix.Core
{
    /// <summary>
    /// Base of the app's screens. It keeps RalsaNexApplication.CurrentActivity on the activity in front, because the
    /// container's Context, Activity and Intent registrations (and so every bundler a view model takes) read it, and it
    /// hands the sync service's results to OnSyncResult while the activity is in front.
    /// </summary>
    public class BaseActivity : FragmentActivity
    {
        // SyncService sends its result as an ordered broadcast, which the receiver aborts once handled.
        const int SyncReceiverPriority = 1;

        SyncCompletedReceiver _syncReceiver;

        protected override void OnCreate(Bundle bundle)
        {
            RalsaNexApplication.CurrentActivity = this;
            base.OnCreate(bundle);
        }

        protected override void OnResume()
        {
            base.OnResume();
            RalsaNexApplication.CurrentActivity = this;

            var filter = new IntentFilter();
            filter.AddAction(SyncResult.SYNC_SUCCESS);
            filter.AddAction(SyncResult.SYNC_FAILED);
            filter.AddAction(SyncResult.NO_SYNC_NEEDED);
            filter.Priority = SyncReceiverPriority;
            _syncReceiver = new SyncCompletedReceiver(this);
            RegisterReceiver(_syncReceiver, filter);
        }

        protected override void OnPause()
        {
            if (_syncReceiver != null)
            {
                UnregisterReceiver(_syncReceiver);
                _syncReceiver = null;
            }
            base.OnPause();
        }

        /// <summary>
        /// Called with the sync service's result broadcast (its action is one of the SyncResult values).
        /// </summary>
        public virtual void OnSyncResult(Intent syncIntent)
        {
        }

        /// <summary>
        /// Lets the view model close this screen, close a screen started from it, and show toasts.
        /// </summary>
        protected void JoinViewModel(BaseViewModel viewModel)
        {
            viewModel.Finish += Finish;
            viewModel.FinishActivity += FinishActivity;
            viewModel.Toaster += (message, durationLong) => RunOnUiThread(() => this.MakeToast(message, durationLong));
        }
    }

    /// <summary>
    /// A screen with its own view model, resolved from the container once CurrentActivity points at this screen.
    /// </summary>
    public class BaseActivity<T> : BaseActivity where T : BaseViewModel
    {
        protected T _viewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            _viewModel = TinyIoCContainer.Current.Resolve<T>();
            JoinViewModel(_viewModel);
        }
    }
}
