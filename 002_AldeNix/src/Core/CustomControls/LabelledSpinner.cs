/*
 * Builds a composite control that inflates a layout holding a label and a drop-down, fills the
 * drop-down with the given strings, and forwards each selection to subscribers. The constructor
 * must run its steps in order: inflation finds the two child views, and only then can SetupLabel
 * and SetupChoices fill them. Subclasses can pass another layout resource, provided it holds views
 * with the label and spinner ids, and can override the selection handler and SelectedItem.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Core.CustomControls {
    public class LabelledSpinner : FrameLayout {
        /// <summary>
        /// Raised from OnItemSelected with the spinner's own sender and arguments; nothing is
        /// raised when there are no subscribers.
        /// </summary>
        public event System.Action<object, AdapterView.ItemSelectedEventArgs> OnChoiceSelected;

        protected TextView LabelView;
        protected Spinner ChoicesSpinner;
        protected ArrayAdapter<string> ChoiceAdapter;

        public LabelledSpinner(Context context, string label, IList<string> choices, int viewResource = Resource.Layout.labelled_spinner) : base(context) {
            Initialize(context, viewResource);
            SetupLabel(label);
            SetupChoices(choices);
        }

        protected void Initialize(Context context, int viewResource) {
            // Passing this as root with attachToRoot true adds the inflated views as children of
            // this FrameLayout, so the returned view is the control itself and the lookups below
            // search its children.
            var view = LayoutInflater.From(context).Inflate(viewResource, this, true);
            LabelView = view.FindViewById<TextView>(Resource.Id.label);
            ChoicesSpinner = view.FindViewById<Spinner>(Resource.Id.spinner);
        }

        private void SetupLabel(string text) {
            LabelView.Text = text;
        }

        private void SetupChoices(IList<string> choices) {
            // The cast requires the control to be created with an Activity context; any other
            // Context type throws InvalidCastException here.
            ChoiceAdapter = new ArrayAdapter<string>((Activity)Context, Android.Resource.Layout.SimpleSpinnerItem, choices);
            ChoiceAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            ChoicesSpinner.Adapter = ChoiceAdapter;
            ChoicesSpinner.ItemSelected += OnItemSelected;
        }

        protected virtual void OnItemSelected(object sender, AdapterView.ItemSelectedEventArgs args) {
            OnChoiceSelected.RaiseIfNotNull(sender, args);
        }

        public virtual string SelectedItem {
            // Returns the text of the current spinner item; with an empty choice list the spinner
            // has no selected item and this call throws.
            get { return ChoicesSpinner.SelectedItem.ToString(); }
        }
    }
}
