/*
 * Builds a modal PIN check dialog and prepares PIN input fields. Ok compares the typed text with
 * the expected PIN: on a match it removes the activity's managed dialog, dismisses it and runs the
 * success action; otherwise it clears the field, runs the failure action and leaves the dialog
 * open for another try. SetupPinField applies the caller's numbers-only filter, the length cap
 * given to the constructor and masked display.
 */
using System;
using Android.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AldeNix.Core.Filters;

namespace AldeNix.PocketProfiles
{
    public class PinValidationDialogHelper
    {
        private readonly int _maxPinLength;

        public PinValidationDialogHelper(int maxPinLength)
        {
            _maxPinLength = maxPinLength;
        }

        public Dialog CreateDialog(int dialogId, Activity parentActivity, Action actionToExecuteIfPinValid, Action actionToExecuteIfPinNotValid, INumbersOnly numbersOnlyFilter, string pinToCompareWith)
        {                      
            Dialog pinDialog = new Dialog(parentActivity);
            pinDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            pinDialog.SetContentView(Resource.Layout.dialog_pin);
            // With cancel disabled, back presses and outside taps can't close it, so the buttons
            // are the only way out.
            pinDialog.SetCancelable(false);

            var btnNo = pinDialog.FindViewById(Resource.Id.btnDialogCancel);
            // Cancel is wired only if the layout has that view; the Ok button below is used
            // without such a check.
            if (btnNo != null)
            {
                btnNo.Click += (s, e) =>
                {
                    // RemoveDialog drops the activity's cached dialog for this id, so the next
                    // ShowDialog with it builds a fresh one with an empty field.
                    parentActivity.RemoveDialog(dialogId);                    
                    pinDialog.Dismiss();
                };
            }

            var txtPin = (EditText)pinDialog.FindViewById(Resource.Id.txtPINCheck);

            SetupPinField(txtPin, numbersOnlyFilter);
            var btnYes = (Button)pinDialog.FindViewById(Resource.Id.btnDialogOk);
            btnYes.Click += (s, e) =>
            {
                var txtPinCheck = (TextView)pinDialog.FindViewById(Resource.Id.txtPINCheck);
                // Plain string equality, so case and any extra characters count.
                if (txtPinCheck.Text == pinToCompareWith)
                {
                    parentActivity.RemoveDialog(dialogId);                    
                    pinDialog.Dismiss();
                    // The success action runs only after the dialog is gone.
                    actionToExecuteIfPinValid();
                }
                else
                {
                    txtPinCheck.Text = string.Empty;
                    actionToExecuteIfPinNotValid();
                }
            };

            return pinDialog;
        }

        public void SetupPinField(EditText txtPin, INumbersOnly numbersOnlyFilter)
        {
            // With a max length of 4, a fifth digit is rejected by the length filter.
            var newFilters = new IInputFilter[] { numbersOnlyFilter, new InputFilterLengthFilter(_maxPinLength) };
            txtPin.InputType = InputTypes.ClassPhone;
            txtPin.TransformationMethod = PasswordTransformationMethod.Instance;
            txtPin.SetFilters(newFilters);
        }
    }
}
