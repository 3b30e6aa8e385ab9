using Android.App;
using Android.Content;
using Android.Telephony;

namespace AldeNix.Core
{
    /// <summary>
    /// Watches a call placed from a screen: once the call has been answered or dialled (off hook) and then ends (idle),
    /// it stops listening and brings that screen back to the front.
    /// </summary>
    public class CustomPhoneStateListener : PhoneStateListener
    {
        readonly Activity _activity;
        readonly TelephonyManager _telephonyManager;
        bool _inCall;

        public CustomPhoneStateListener(Activity activity, TelephonyManager telephonyManager)
        {
            _activity = activity;
            _telephonyManager = telephonyManager;
        }

        public override void OnCallStateChanged(CallState state, string incomingNumber)
        {
            base.OnCallStateChanged(state, incomingNumber);

            if (state == CallState.Offhook)
            {
                _inCall = true;
            }
            else if (state == CallState.Idle && _inCall)
            {
                _inCall = false;
                _telephonyManager.Listen(this, PhoneStateListenerFlags.None);

                var intent = new Intent(_activity, _activity.GetType());
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                _activity.StartActivity(intent);
            }
        }
    }
}
