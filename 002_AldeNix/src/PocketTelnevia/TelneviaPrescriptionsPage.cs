/*
 * Lets the patient collect prescription numbers, typed in or scanned from a barcode, and tick the
 * ones to transfer. Typed and scanned numbers both go to the view model's AddRxNumber. The view
 * model answers through the events wired in SetupViewModelEvents: either a toast, or UpdateUi,
 * which clears the input, hides the keyboard and rebuilds the whole list. The list stacks four
 * adapters: a header and checked rows for new numbers, then a header and either checked history
 * rows or a login prompt. Validate requires a selection before SendDataToViewModel asks the view
 * model to store it.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Business;
using RalsaNexBusiness.Domain;
using AldeNix.Core;
using AldeNix.Core.Adapters;
using AldeNix.Core.CustomControls;
using AldeNix.Core.Extensions;
using AldeNix.Core.ViewModels;
using AldeNix.Core.Wizard;
using AldeNix.PocketRefills;
using ZXing;
using ZXing.Mobile;


namespace AldeNix.PocketTelnevia
{
    public class TelneviaPrescriptionsPage : ContentPage
    {
        public const string TITLE = "Prescriptions";
        /// <summary>
        /// One row layout is shared by the new and the historic sections, so both render their
        /// TwoLineCheckedViewModel items the same way.
        /// </summary>
        private const int TELNEVIA_LIST_ITEM_LAYOUT_ID = Resource.Layout.dolly_two_line_checked_list_item;

        /// <summary>
        /// Found in OnFinishInflate. Its text is read when Add is pressed and wiped on every
        /// UpdateUi.
        /// </summary>
        private EditText _rxInput;

        public TelneviaPrescriptionsPage(Context context) : base(context) { }
        public TelneviaPrescriptionsPage(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TelneviaPrescriptionsPage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>
        /// Plain cast of Context, giving null when the page is not hosted by an Activity. Every
        /// RunOnUiThread call and HideKeyboard on this page go through it.
        /// </summary>
        private Activity Activity
        {
            get { return Context as Activity; }
        }


        /// <summary>
        /// Typed view of the base ViewModel. The `as` cast yields null if a different view model
        /// type was assigned.
        /// </summary>
        public TelneviaPrescriptionsViewModel ViewModel
        {
            get { return base.ViewModel as TelneviaPrescriptionsViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Title = TITLE;
            // The layout must be inflated into this view before the Initialize calls, because they
            // find their children with FindViewById.
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.dolly_prescription_page, this);

            InitializeRxInput();
            InitializeScanButton();
            InitializePrescriptionButton();
        }

        private void InitializeRxInput()
        {
            _rxInput = FindViewById<EditText>(Resource.Id.edit_text_rx_number);
        }

        private void InitializeScanButton()
        {
            var scanButton = FindViewById(Resource.Id.add_prescription_scan_button);
            scanButton.Click += (s, e) => StartScannerForResult();
        }

        private void InitializePrescriptionButton()
        {
            var addPrescriptionButton = FindViewById(Resource.Id.add_prescription_submit_button);
            addPrescriptionButton.Click += (s, e) => AddRxNumberClicked();
        }

        /// <summary>
        /// Passes the raw text, even when it is empty. The view model decides whether it is blank
        /// or a duplicate and reports back through its events.
        /// </summary>
        private void AddRxNumberClicked()
        {
            ViewModel.AddRxNumber(_rxInput.Text);
        }

        /// <summary>
        /// Awaits the scanner and then hands the result to ProcessScannerResult, which moves the
        /// work onto the UI thread before any view is touched.
        /// </summary>
        private async void StartScannerForResult()
        {
            var scanner = new MobileBarcodeScanner(Context);
            var result = await scanner.Scan();
            ProcessScannerResult(result);
        }



        /// <summary>
        /// A null result from Scan adds nothing and shows no message.
        /// </summary>
        private void ProcessScannerResult(ZXing.Result result)
        {
            if (result != null)
            {
                Activity.RunOnUiThread(() => OnScanResult(result));
            }
        }

        private void OnScanResult(ZXing.Result result)
        {
            // Scanned text is first translated by ScanMap into a prescription number. It then
            // takes the same AddRxNumber path as typed input, so the blank and duplicate checks
            // still apply.
            var rxNumber = ViewModel.ScanMap.GetRxNumber(result.Text);
            ViewModel.AddRxNumber(rxNumber);
        }

        /// <summary>
        /// Runs after OnFinishInflate, so _rxInput exists here. The final UpdateUi draws the list
        /// for the first time.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            SetupViewModelEvents();
            SetupFilter();
            UpdateUi();
        }

        public void SetupViewModelEvents()
        {
            ViewModel.ShowNoRxNumberToAddMessage += ShowNoRxNumberToAddMessage;
            ViewModel.ShowRxNumberAlreadyPresentMessage += ShowRxNumberAlreadyPresentMessage;
            // The same UpdateUi used for the first draw is also the handler for later changes, so
            // every change rebuilds the list from scratch.
            ViewModel.UpdateUi += UpdateUi;
        }

        protected override void OnDetachedFromWindow()
        {
            ViewModel.ShowNoRxNumberToAddMessage -= ShowNoRxNumberToAddMessage;
            ViewModel.ShowRxNumberAlreadyPresentMessage -= ShowRxNumberAlreadyPresentMessage;
            ViewModel.UpdateUi -= UpdateUi;
            base.OnDetachedFromWindow();
        }


        private void ShowNoRxNumberToAddMessage()
        {
            Activity.RunOnUiThread(() => Toast.MakeText(Context, Resource.String.dolly_error_empty_rx, ToastLength.Short).Show());
        }


        /// <summary>
        /// Only raised from Validate, and it uses the longer toast duration.
        /// </summary>
        private void ShowNoRxNumberSelectedMessage()
        {
            Activity.RunOnUiThread(() => Toast.MakeText(Context, Resource.String.dolly_error_no_rx_selected, ToastLength.Long).Show());
        }

        private void ShowRxNumberAlreadyPresentMessage()
        {
            Activity.RunOnUiThread(() => Toast.MakeText(Context, Resource.String.dolly_error_rx_number_exists, ToastLength.Short).Show());
        }

        private void SetupFilter()
        {
            // The numeric keyboard is used only when the view model asks for it. The filters below
            // are applied either way.
            if (ViewModel.OnlyAllowsNumbers)
            {
                _rxInput.InputType = Android.Text.InputTypes.ClassNumber;
            }

            // SetFilters replaces any filters already on the field. The view model's own filter
            // runs first, then the length cap. For example, with RxNumberMaxLength of 7, an eighth
            // character is dropped.
            _rxInput.SetFilters(new Android.Text.IInputFilter[]
            {
                ViewModel.InputFilter,
                new Android.Text.InputFilterLengthFilter(ViewModel.RxNumberMaxLength),
            });
        }

        private void UpdateUi()
        {
            // Clearing the field after each update means a successful add leaves the box empty,
            // ready for the next number.
            _rxInput.Text = string.Empty;
            Activity.HideKeyboard(_rxInput);
            SetupAdapter();
        }

        private void SetupAdapter()
        {
            var prescriptionList = FindViewById<ListView>(Resource.Id.list_prescriptions);
            // A new CompositeAdapter is built on every call instead of updating the old one. The
            // sections appear in the order they are added.
            var adapter = new CompositeAdapter();
            adapter.Add(CreateNewPrescriptionsHeader());
            adapter.Add(CreateNewPrescriptionsContent());
            adapter.Add(CreateHistoricPrescriptionsHeader());
            adapter.Add(CreateHistoricPrescriptionsContent());
            prescriptionList.Adapter = adapter;
        }

        public BaseAdapter CreateNewPrescriptionsHeader()
        {
            return new SingleStringAdapter(
                Context, Resources.GetString(Resource.String.dolly_new_prescription_for_transfer),
                Resource.Layout.list_header_delivery,
                Resource.Id.header_label
            );
        }

        public BaseAdapter CreateNewPrescriptionsContent()
        {
            var refills = ViewModel.NewPrescriptionViewModels;

            return new TwoLineCheckedAdapter(
                Context, refills.Cast<TwoLineCheckedViewModel>().ToList(), TELNEVIA_LIST_ITEM_LAYOUT_ID
            );
        }

        public BaseAdapter CreateHistoricPrescriptionsHeader()
        {
            return new SingleStringAdapter(
                Context, Resources.GetString(Resource.String.dolly_historic_prescriptions_for_transfer),
                Resource.Layout.list_header_delivery, Resource.Id.header_label
            );
        }

        public BaseAdapter CreateHistoricPrescriptionsContent()
        {
            // With no profile there is no history to show, so this section becomes a single
            // message row using the empty-message layout.
            if (ViewModel.HasProfile)
            {
                var adapterViewModels = ViewModel.PrescriptionHistoryViewModels;

                return new TwoLineCheckedAdapter(
                    Context, adapterViewModels.Cast<TwoLineCheckedViewModel>().ToList(), TELNEVIA_LIST_ITEM_LAYOUT_ID
                );
            }
            else
            {
                return new SingleStringAdapter(
                    Context, Resources.GetString(Resource.String.dolly_account_login_prompt),
                    Resource.Layout.list_empty_message, Resource.Id.empty_message
                );
            }
        }

        public override bool Validate()
        {
            // True passes silently. Only a failure shows the long "no prescription selected"
            // toast.
            if (ViewModel.HasSelectedPrescription)
            {
                return true;
            }

            ShowNoRxNumberSelectedMessage();
            return false;
        }

        public override void SendDataToViewModel()
        {
            // The page passes nothing itself; the choice is whatever selection state the view
            // model already holds.
            ViewModel.StoreSelectedPrescriptions();
        }
    }
}
