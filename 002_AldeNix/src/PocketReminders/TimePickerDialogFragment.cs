/*
 * Dialog fragment that wraps a TimePicker in an AlertDialog. From stores the starting hour and
 * minute in Arguments so they survive fragment recreation, and uses the current time when given
 * null. Pressing OK passes the picked hour and minute to Listener. Listener is a plain property
 * and is not kept in Arguments.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Content;
using Android.Widget;
using Android.Text.Format;
using Android.Views;
using DateTime = System.DateTime;

namespace AldeNix.PocketReminders
{
    public class TimePickerDialogFragment : Android.Support.V4.App.DialogFragment, IDialogInterfaceOnClickListener
    {
        const string ARG_MINUTE = "minute";
        const string ARG_HOUR = "hour";

        TimePicker timePicker;

        /// <summary>
        /// A public empty constructor lets the fragment manager recreate the fragment; its state
        /// comes from Arguments.
        /// </summary>
        public TimePickerDialogFragment()
        {}

        public static TimePickerDialogFragment From(Time time)
        {
            var fragment = new TimePickerDialogFragment();
            // Example: null at 14:05 becomes Time(14, 5).
            time = time ?? new Time(DateTime.Now.Hour, DateTime.Now.Minute);

            var arguments = new Bundle();
            arguments.PutInt(ARG_HOUR, time.Hour);
            arguments.PutInt(ARG_MINUTE, time.Minute);
            fragment.Arguments = arguments;

            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            timePicker = new TimePicker(Activity);
            // This only changes the display; CurrentHour stays 0–23 in both modes.
            timePicker.SetIs24HourView (DateFormat.Is24HourFormat (Activity));
            timePicker.CurrentHour = Arguments.GetInt (ARG_HOUR);
            timePicker.CurrentMinute = Arguments.GetInt (ARG_MINUTE);

            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Select Time");
            // Passing this sends the OK click to OnClick. There is no negative button, and
            // dismissing by other means calls nothing.
            builder.SetPositiveButton(Android.Resource.String.Ok, this);
            builder.SetView (timePicker);

            return builder.Create();
        }

        public TimePickerDialog.IOnTimeSetListener Listener { get; set; }

        public void OnClick (IDialogInterface dialog, int which)
        {
            // Reads the picker created in OnCreateDialog, so this runs only after the dialog
            // exists.
            var minute = (int)timePicker.CurrentMinute;
            var hour = (int)timePicker.CurrentHour;

            if (Listener != null)
                Listener.OnTimeSet (timePicker, hour, minute);
        }

        /// <summary>
        /// Immutable hour and minute pair, set only through the constructor.
        /// </summary>
        public class Time
        {
            public Time(int hour, int minute)
            {
                Hour = hour;
                Minute = minute;
            }

            public int Hour { get; private set; }
            public int Minute { get; private set; }
        }
    }
}
