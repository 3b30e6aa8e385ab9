/*
 * Builds every drawer screen in three steps: OnCreate lays out the drawer, sends later
 * SetContentView calls into the content frame and resolves the NavigationViewModel; OnResume shows
 * the drawer items that the view model's flags allow; item taps and the refill dialog's options
 * start the other screens. Profile and prescription choices come back through OnActivityResult,
 * which passes them on to a refill screen. The view model is shared state: its feature flags shape
 * both the drawer and the dialog, and it holds the chosen profile for the refill decision.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.WebService;
using AldeNix.Core.Bundlers;
using AldeNix.Core.Extensions;
using AldeNix.Core.ViewModels;
using AldeNix.PocketAskAPharmacist;
using AldeNix.PocketConnect;
using AldeNix.PocketCycleTracker;
using AldeNix.PocketHome;
using AldeNix.PocketLocations;
using AldeNix.PocketMessaging.BasicMessages;
using AldeNix.PocketNewPatient;
using AldeNix.PocketProfiles;
using AldeNix.PocketRefills;
using AldeNix.PocketReminders;
using AldeNix.PocketSettings;
using AldeNix.PocketSync;
using AldeNix.PocketTelnevia;
using AldeNix.PocketTransfer;

namespace AldeNix.Core
{
    /// <summary>
    /// A screen inside the navigation drawer (layout nav_drawer): the subclass's content goes into the fragment_content
    /// frame, the drawer's items are shown by the company's features and open their screens, and dialog 1 is the refill
    /// chooser that the home screen's Refill button opens.
    /// </summary>
    public class NavDrawerActivity : BaseActivity
    {
        /// <summary>
        /// Managed dialog id that the home screen's Refill button also uses; the prescription
        /// list's DialogStates start at 2, so the ids do not clash.
        /// </summary>
        internal const int RefillDialogId = 1;

        DrawerLayout _drawer;
        FrameLayout _content;
        NavigationViewModel _navigationViewModel;

        /// <summary>
        /// Set once in OnCreate; subclasses can read it after base.OnCreate has run.
        /// </summary>
        protected NavigationView Navigation { get; private set; }

        /// <summary>
        /// The drawer item checked while this screen is in front; 0 for none.
        /// </summary>
        protected virtual int SelectedNavDrawerItem { get { return 0; } }

        protected override void OnCreate(Bundle bundle)
        {
            // BaseActivity.OnCreate runs first and points CurrentActivity at this screen before
            // the container resolves the view model below.
            base.OnCreate(bundle);
            // Calls the base method on purpose, because this class's own SetContentView overrides
            // put views into _content, which is not looked up until the next lines.
            base.SetContentView(Resource.Layout.nav_drawer);
            _drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _content = FindViewById<FrameLayout>(Resource.Id.fragment_content);
            Navigation = FindViewById<NavigationView>(Resource.Id.nav_view);
            Navigation.NavigationItemSelected += (s, e) => OnNavigationItemSelected(e.MenuItem.ItemId);

            _navigationViewModel = TinyIoCContainer.Current.Resolve<NavigationViewModel>();
            // Subscribed before the load actions run, so any action that raises
            // CheckCompanyVersion reaches the handler.
            _navigationViewModel.CheckCompanyVersion += CheckCompanyVersion;
            // These run each time a drawer screen is created, not once for the whole app.
            foreach (var action in _navigationViewModel.ActionsToRunOnLoad)
                action();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Checked again on every resume, not only at creation, so the items follow flags that
            // changed while another screen was in front.
            ShowNavigationItems();
            // With 0 this screen checks no item, and the drawer keeps whatever item was checked
            // before.
            if (SelectedNavDrawerItem != 0)
                Navigation.SetCheckedItem(SelectedNavDrawerItem);
        }

        public override void SetContentView(int layoutResID)
        {
            // Subclasses call SetContentView as usual; their layout replaces the frame's children,
            // and the drawer around the frame stays.
            _content.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, _content, true);
        }

        public override void SetContentView(View view)
        {
            _content.RemoveAllViews();
            _content.AddView(view);
        }

        void ShowNavigationItems()
        {
            var menu = Navigation.Menu;
            menu.FindItem(Resource.Id.connect).SetVisible(_navigationViewModel.HasSocialMedia);
            menu.FindItem(Resource.Id.mi_messages).SetVisible(_navigationViewModel.IsMessagesEnabled);
            menu.FindItem(Resource.Id.nav_drug_information).SetVisible(_navigationViewModel.IsMedicationInfoEnabled);
            menu.FindItem(Resource.Id.mycouncilresponses).SetVisible(_navigationViewModel.IsPharmacistQuestionsEnabled);
            menu.FindItem(Resource.Id.transferPage).SetVisible(_navigationViewModel.IsPrescriptionTransferEnabled);
            menu.FindItem(Resource.Id.newPatientPage).SetVisible(_navigationViewModel.IsNewPatientRegistrationEnabled);
            menu.FindItem(Resource.Id.nav_cycle_tracker).SetVisible(_navigationViewModel.IsCycleTrackerEnabled);
            // No screen or address in the app opens the forms, so their item stays hidden.
            menu.FindItem(Resource.Id.nav_forms).SetVisible(false);
        }

        void OnNavigationItemSelected(int itemId)
        {
            _drawer.CloseDrawers();
            // Tapping the current screen's item only closes the drawer and does not open a second
            // copy of the screen.
            if (itemId == SelectedNavDrawerItem)
                return;

            switch (itemId)
            {
                case Resource.Id.nav_home:
                    var home = new Intent(this, typeof(HomeScreenActivity));
                    // ClearTop with SingleTop brings an existing home screen forward and finishes
                    // the screens above it, instead of stacking a new home screen.
                    home.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                    StartActivity(home);
                    break;
                case Resource.Id.pharmacy_select_menu_item:
                    ShowLocationsClicked();
                    break;
                case Resource.Id.connect:
                    ConnectWithUsClicked();
                    break;
                case Resource.Id.navBarSettings:
                    StartActivity(typeof(SettingsActivity));
                    break;
                case Resource.Id.mi_messages:
                    StartActivity(typeof(MessagesActivity));
                    break;
                case Resource.Id.nav_drug_information:
                    WebViewActivity.Start(this, UrlHelper.MEDLINE_PLUS_DRUG_HELPER);
                    break;
                case Resource.Id.nav_reminders:
                    RemindersClicked();
                    break;
                case Resource.Id.mycouncilresponses:
                    StartActivity(typeof(PharmacistQuestionActivity));
                    break;
                case Resource.Id.transferPage:
                    StartActivity(typeof(PrescriptionTransferActivity));
                    break;
                case Resource.Id.newPatientPage:
                    StartActivity(typeof(NewPatientActivity));
                    break;
                case Resource.Id.navProfileEditor:
                    StartActivity(typeof(ProfileSelectionActivity));
                    break;
                case Resource.Id.nav_cycle_tracker:
                    // The start date is today's local midnight, converted to UTC and then to Java
                    // epoch milliseconds; for example, at UTC+2 that is 22:00 UTC on the previous
                    // day.
                    StartActivityForResult(TrackerDetailsActivity.CreateIntent(this, DateTime.Today.ToUniversalTime().ToJavaTimeInMillis()), (int)RequestCode.CycleTracker);
                    break;
            }
        }

        public void ConnectWithUsClicked()
        {
            StartActivity(typeof(SocialMediaLinkActivity));
        }

        public void RemindersClicked()
        {
            StartActivity(typeof(ReminderActivity));
        }

        /// <summary>
        /// The pharmacy list in listing mode (no return selection asked for).
        /// </summary>
        public void ShowLocationsClicked()
        {
            StartActivity(typeof(PharmacySelectionActivity));
        }

        void CheckCompanyVersion()
        {
            // SyncService runs the company check; its outcome returns as a SyncResult broadcast,
            // which BaseActivity hands to OnSyncResult while a screen is in front.
            var intent = new Intent(this, typeof(SyncService));
            intent.SetAction(SyncAction.SYNC_COMPANY);
            StartService(intent);
        }

        protected override Dialog OnCreateDialog(int id)
        {
            // Any other id goes to the base method.
            if (id != RefillDialogId)
                return base.OnCreateDialog(id);

            // options and actions are parallel lists that are filled in pairs, so the row index
            // the dialog reports picks the matching action; an option added without its action
            // would shift every later option onto the wrong action.
            var options = new List<string>();
            var actions = new List<Action>();
            if (_navigationViewModel.HasManualEntry)
            {
                options.Add("Quick Refill");
                actions.Add(() => StartQuickRefill(SubmissionMethod.QuickRefill));
            }
            // Scan and Fill needs both the company feature and scanning to be enabled; if either
            // is false, the option is hidden.
            if (_navigationViewModel.IsScanAndFillEnabled && _navigationViewModel.EnableScanning)
            {
                options.Add("Scan and Fill");
                actions.Add(() => StartQuickRefill(SubmissionMethod.ScanAndFill));
            }
            // This option is always offered, so the list is never empty; for example, with no
            // manual entry, no scanning and no multi-step workflow, the dialog shows only this
            // option, at index 0.
            options.Add("Refill from a Profile");
            // Its result comes back under RefillViaProfile and continues in RefillWithProfile.
            actions.Add(() => StartActivityForResult(typeof(ProfileSelectionActivity), (int)RequestCode.RefillViaProfile));
            if (_navigationViewModel.HasTelneviaRefillWorkflow)
            {
                options.Add("Multi-Step Refill");
                actions.Add(() =>
                {
                    var intent = new Intent(this, typeof(MultiStepRefillActivity));
                    intent.BundleSubmissionMethod(SubmissionMethod.QuickRefill);
                    StartActivity(intent);
                });
            }

            // Android's managed dialogs call OnCreateDialog once per id and reuse the built dialog
            // until RemoveDialog drops it.
            return new AlertDialog.Builder(this)
                .SetTitle("Refill")
                .SetItems(options.ToArray(), (s, e) =>
                {
                    // Built again next time, so the options follow the company's current features.
                    RemoveDialog(RefillDialogId);
                    actions[e.Which]();
                })
                .Create();
        }

        void StartQuickRefill(SubmissionMethod method)
        {
            var intent = new Intent(this, typeof(QuickRefillActivity));
            intent.BundleSubmissionMethod(method);
            StartActivity(intent);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled screen, or one that returned no intent, leaves nothing to continue with.
            if (resultCode != Result.Ok || data == null)
                return;

            switch ((RequestCode)requestCode)
            {
                case RequestCode.RefillViaProfile:
                    RefillWithProfile(data);
                    break;
                // Reached after PrescriptionsListActivity returns; the profile's user name and the
                // chosen prescriptions both come from its result intent.
                case RequestCode.PrescriptionsList:
                    var intent = new Intent(this, typeof(IntegratedRefillActivity));
                    intent.BundleProfile(new ProfileBundler(data).UnBundle().userName);
                    intent.BundlePrescriptions(new PrescriptionsBundler(data).UnBundle());
                    StartActivity(intent);
                    break;
            }
        }

        /// <summary>
        /// After a profile was chosen: a pharmacy that keeps the patient's prescriptions lists them first; a multi-step
        /// pharmacy (when the company has that workflow) gets the wizard, any other the quick refill form, filled from the profile.
        /// </summary>
        void RefillWithProfile(Intent data)
        {
            // The profile is stored on the view model before DoesPharmacyProvideAProfile and
            // DoesProfileTakeTheMultiStepRefill are read below.
            var profile = new ProfileBundler(data).UnBundle();
            _navigationViewModel.SelectedProfile = profile;

            Intent intent;
            if (_navigationViewModel.DoesPharmacyProvideAProfile)
            {
                intent = new Intent(this, typeof(PrescriptionsListActivity));
                intent.BundleProfile(profile.userName);
                // The result returns here under PrescriptionsList, which opens
                // IntegratedRefillActivity with the chosen prescriptions.
                StartActivityForResult(intent, (int)RequestCode.PrescriptionsList);
                return;
            }

            intent = new Intent(this, _navigationViewModel.DoesProfileTakeTheMultiStepRefill ? typeof(MultiStepRefillActivity) : typeof(QuickRefillActivity));
            // The prescriptions and the submission method are read from the same result intent as
            // the profile.
            intent.BundleRefillData(profile.userName, new PrescriptionsBundler(data).UnBundle(), new MethodBundler(data).UnBundle());
            StartActivity(intent);
        }
    }

    /// <summary>
    /// A drawer screen with its own view model, resolved once CurrentActivity points at this screen.
    /// </summary>
    public class NavDrawerActivity<T> : NavDrawerActivity where T : BaseViewModel
    {
        protected T _viewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Resolved only after the drawer layout is built and CurrentActivity points here, so
            // view model registrations that read CurrentActivity get this screen.
            _viewModel = TinyIoCContainer.Current.Resolve<T>();
            JoinViewModel(_viewModel);
        }
    }
}
