/*
 * Receiver tied to one BaseActivity that reports sync results. It shows a toast chosen by the
 * action only when the SHOW_TOAST extra is present. It then always passes the intent to the
 * activity's OnSyncResult and aborts the broadcast, which stops lower-priority receivers of an
 * ordered broadcast from getting it.
 */
using System;
using Android.Content;
using Android.Widget;
using AldeNix.Core;
using Android.Util;

namespace AldeNix.PocketSync
{
    public class SyncCompletedReceiver : BroadcastReceiver
    {
        readonly BaseActivity _activity;

        public SyncCompletedReceiver (BaseActivity activity)
        {
            _activity = activity;
        }

        public override void OnReceive (Context context, Intent intent)
        {
            if (intent.HasExtra ("com.elvetec.sync.SHOW_TOAST")) 
            {
                ShowToast (context, intent.Action);
            }
            _activity.OnSyncResult (intent);
            InvokeAbortBroadcast ();
        }

        /// <summary>
        /// Actions other than the three sync results show no toast.
        /// </summary>
        static void ShowToast(Context context, string action)
        {
            if (action == "com.elvetec.sync.NO_SYNC_NEEDED") {
                Toast.MakeText (context, Resource.String.sync_no_sync_needed, ToastLength.Short).Show ();
            } else if (action == "com.elvetec.sync.SYNC_SUCCESS") {
                Toast.MakeText (context, Resource.String.sync_success, ToastLength.Short).Show ();
            } else if (action == "com.elvetec.sync.SYNC_FAILED") {
                Toast.MakeText (context, Resource.String.sync_failed, ToastLength.Short).Show ();
            }
        }
    }
}
