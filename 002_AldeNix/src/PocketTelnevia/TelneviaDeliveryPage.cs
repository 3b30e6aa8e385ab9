/*
 * Lets the patient pick a delivery method from a spinner and a pharmacy from a list that depends
 * on that method. Spinner labels come from the view model and are turned into options with
 * DeliveryOptions.GetDeliveryOptionFor. Each selection is pushed into
 * DeliveryBasedPharmacyListAdapter. The adapter reports back through two events that add or remove
 * a header saying no pharmacy choice is needed. Validate requires a selected location id from the
 * adapter, and SendDataToViewModel copies out the current option and that id.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using AldeNix.Core.CustomControls;
using AldeNix.Core.Wizard;

namespace AldeNix.PocketTelnevia
{
    public class TelneviaDeliveryPage : ContentPage
    {
        public const string TITLE = "Delivery Method";

        private Spinner _deliverySpinner;
        private ArrayAdapter<string> _deliveryAdapter;

        private ListView _pharmaciesListView;
        private DeliveryBasedPharmacyListAdapter _pharmacyListAdapter;
        /// <summary>
        /// Built once in OnFinishInflate and kept, so the same view can be added and removed as a
        /// list header many times.
        /// </summary>
        private TextView _noSelectionNecessaryHeader;

        public TelneviaDeliveryPage(Context context) : base(context) { }
        public TelneviaDeliveryPage(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TelneviaDeliveryPage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }


        public TelneviaDeliveryViewModel ViewModel
        {
            get { return base.ViewModel as TelneviaDeliveryViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Title = TITLE;
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.dolly_delivery_page, this);
            SetupNoSelectionHeader();
        }

        private void SetupNoSelectionHeader()
        {
            // Passing false inflates with this view's layout parameters but does not attach it,
            // leaving the header free to be added to the ListView later.
            _noSelectionNecessaryHeader = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.list_empty_message, this, false) as TextView;
            _noSelectionNecessaryHeader.Text = "This method does not require pharmacy selection.";
        }

        private void SetupDeliverySpinner()
        {
            _deliverySpinner = FindViewById<Spinner>(Resource.Id.spinner_delivery);
            
            // The spinner shows the view model's labels as they are. Each label is later turned
            // back into an option by its text.
            _deliveryAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem, ViewModel.AvailableDeliveryOptionLabels);
            _deliveryAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _deliverySpinner.Adapter = _deliveryAdapter;
            _deliverySpinner.ItemSelected += OnDeliveryMethodSelection;
        }

        private void OnDeliveryMethodSelection(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Reads the label at the selected position and maps it to an option. The pharmacy
            // adapter then redraws its list for that method.
            var selectedOption = _deliveryAdapter.GetItem(e.Position).ToString();
            var deliveryOption = DeliveryOptions.GetDeliveryOptionFor(selectedOption);

            _pharmacyListAdapter.UpdateDeliveryMethod(deliveryOption);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // The spinner and the pharmacy adapter are rebuilt on every attach. Spinner and adapter
            // events are subscribed here and removed in OnDetachedFromWindow.
            SetupDeliverySpinner();
            SetupPharmacyAdapter();
            AddPharmacyAdapterEvents();
        }

        protected override void OnDetachedFromWindow()
        {
            _deliverySpinner.ItemSelected -= OnDeliveryMethodSelection;
            RemovePharmacyAdapterEvents();
            base.OnDetachedFromWindow();
        }

        private void SetupPharmacyAdapter()
        {
            _pharmaciesListView = FindViewById<ListView>(Resource.Id.list_pharmacies);
            // Starts with the option of the first label, which matches the spinner's first
            // position.
            _pharmacyListAdapter = new DeliveryBasedPharmacyListAdapter(Context, ViewModel.Pharmacies, DeliveryOptions.GetDeliveryOptionFor(ViewModel.AvailableDeliveryOptionLabels.FirstOrDefault()));
            _pharmaciesListView.Adapter = _pharmacyListAdapter;
        }

        private void AddPharmacyAdapterEvents()
        {
            _pharmacyListAdapter.OnIsPopulated += OnIsPopulated;
            _pharmacyListAdapter.OnSingleNoDisplayChoiceAvailable += OnIsSingleNoDisplayChoiceAvailable;
        }

        private void RemovePharmacyAdapterEvents()
        {
            _pharmacyListAdapter.OnIsPopulated -= OnIsPopulated;
            _pharmacyListAdapter.OnSingleNoDisplayChoiceAvailable -= OnIsSingleNoDisplayChoiceAvailable;
        }

        private void OnIsPopulated()
        {
            // Called when the adapter has pharmacies to choose from, so the "no selection needed"
            // header is taken off the list.
            _pharmaciesListView.RemoveHeaderView(_noSelectionNecessaryHeader);
        }

        private void OnIsSingleNoDisplayChoiceAvailable()
        {
            // Called when the method offers one choice with nothing to display. The header
            // explains why there is nothing to pick. It is taken off first, as the method before may
            // have added it already.
            _pharmaciesListView.RemoveHeaderView(_noSelectionNecessaryHeader);
            _pharmaciesListView.AddHeaderView(_noSelectionNecessaryHeader);
        }

        public override bool Validate()
        {
            // Null means nothing was chosen.
            var result = _pharmacyListAdapter.SelectedLocationId != null;

            if (!result)
            {
                ((Activity)Context).RunOnUiThread(() => Toast.MakeText(Context, "Please select a location.", ToastLength.Short).Show());
            }

            return result;
        }

        public override void SendDataToViewModel()
        {
            base.SendDataToViewModel();
            // The option is taken from the spinner's current label at the moment of sending, not
            // from the last selection event.
            ViewModel.SelectedDeliveryOptions = DeliveryOptions.GetDeliveryOptionFor(_deliverySpinner.SelectedItem.ToString());
            ViewModel.SelectedLocationId = _pharmacyListAdapter.SelectedLocationId;
        }
    }
}
