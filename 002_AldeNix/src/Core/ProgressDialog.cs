/*
 * Builds and shows a dialog that places a title over an inflated progress layout on a transparent
 * window. The shorter Show overloads each fill in defaults (not indeterminate, not cancelable, no
 * cancel listener) and forward to the six-argument Show. That overload creates the dialog, applies
 * the cancel settings, adds the inflated layout as content, shows the dialog and returns it, so
 * the caller holds the instance it must later dismiss.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AldeNix.Core
{
    public class ProgressDialog : Dialog
    {

        public ProgressDialog(Context context) : base(context) { }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            return Show(context, title, message, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            return Show(context, title, message, indeterminate, false, null);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            return Show(context, title, message, indeterminate, cancelable, null);
        }

        public static ProgressDialog Show(Context context, string title, string message,
            bool indeterminate, bool cancelable, IDialogInterfaceOnCancelListener cancelListener)
        {
            var dialog = new ProgressDialog(context);
            // Clears the window's default background so only the inflated layout is drawn around
            // the content.
            dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

            // When cancelable is false, Back and outside taps do not cancel the dialog, so the
            // cancel listener is only reached when cancelable is true.
            dialog.SetCancelable(cancelable);
            dialog.SetOnCancelListener(cancelListener);

            var view = dialog.LayoutInflater.Inflate(Resource.Layout.dialog_progress, (ViewGroup)dialog.FindViewById(Resource.Id.root));
            var layout = (LinearLayout)view;

            var titleText = layout.FindViewById<TextView>(Resource.Id.title);
            titleText.Text = title;

            // Wrap-content sizing keeps the dialog only as large as the inflated layout.
            dialog.AddContentView(layout, new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent));

            dialog.Show();
            return dialog;
        }
    }
}
