/*
 * Extends the labelled drop-down with a free-text box that is shown only while the choice "Other"
 * is selected. A selection first shows or hides the box and then lets the base handler raise
 * OnChoiceSelected, so subscribers already see the box in its new state. While "Other" is chosen,
 * SelectedItem returns the typed text instead of the word "Other". Edits in the box are forwarded
 * through OnOtherTextChanged. The default layout must contain views with the otherContainer and
 * otherInput ids as well as the base label and spinner.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Core.CustomControls {
    public class LabelledSpinnerWithOther : LabelledSpinner {
        private const string OTHER_STRING = "Other";
        protected LinearLayout OtherContainerView;
        protected EditText OtherInputView;

        public LabelledSpinnerWithOther(Context context, string label, IList<string> choices, int viewResource = Resource.Layout.labelled_spinner_with_other)
            : base(context, label, choices, viewResource) {
            SetupOtherView();
        }

        public event System.Action<object, TextChangedEventArgs> OnOtherTextChanged;

        private void SetupOtherView() {
            OtherContainerView = FindViewById<LinearLayout>(Resource.Id.otherContainer);
            OtherInputView = FindViewById<EditText>(Resource.Id.otherInput);
            OtherInputView.TextChanged += OnOtherInputTextChanged;
        }

        protected override void OnItemSelected(object sender, AdapterView.ItemSelectedEventArgs args) {
            // Compares the adapter item at the selected position with the exact, case-sensitive
            // string "Other"; a choice spelled "other" would hide the box instead.
            if (ChoiceAdapter.GetItem(args.Position).Equals(OTHER_STRING)) {
                ShowOtherInput();
            } else {
                HideOtherInput();
            }
            base.OnItemSelected(sender, args);
        }

        private void ShowOtherInput() {
            OtherContainerView.Visibility = ViewStates.Visible;
            OtherInputView.RequestFocus();
        }

        private void HideOtherInput() {
            // Invisible keeps the box's space in the layout, so the control's height does not
            // change as the box toggles; Gone would collapse it.
            OtherContainerView.Visibility = ViewStates.Invisible;
            OtherInputView.ClearFocus();
        }

        public override string SelectedItem {
            get {
                // When "Other" is chosen the typed text is returned, which may be empty; otherwise
                // the spinner item's own text is returned.
                return base.SelectedItem.Equals(OTHER_STRING) ? OtherInputView.Text : base.SelectedItem;
            }
        }

        private void OnOtherInputTextChanged(object sender, TextChangedEventArgs args) {
            OnOtherTextChanged.RaiseIfNotNull(sender, args);
        }
    }
}
