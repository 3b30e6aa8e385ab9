/*
 * Starts the app process: it sets up crash reporting, fills the TinyIoC container, prepares the
 * local files, upgrades the database, then starts a background sync and analytics. OnCreate drives
 * everything in order. initTinyIoc copies the bundled SQLite database and company JSON into the
 * personal folder before any repository that reads them is registered. It then runs the schema
 * migration once the repositories can be resolved. The static CurrentContext and CurrentActivity
 * are shared state that the container's Context, Activity and Intent registrations read each time
 * they are resolved.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Android.App;
using Java.Interop;
using Mindscape.Raygun4Net;
using RalsaNexBusiness;
using RalsaNexBusiness.Database;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.Services;
using AldeNix.Core.Filters;
using AldeNix.Core.Extensions;
using AldeNix.Core.ViewModels;
using AldeNix.PocketDeviceIds;
using AldeNix.PocketHome;
using AldeNix.PocketLocations;
using AldeNix.PocketTelnevia;
using AldeNix.PocketMessaging;
using AldeNix.PocketNewPatient;
using AldeNix.PocketMessaging.BasicMessages;
using AldeNix.PocketMessaging.GCM;
using AldeNix.PocketProfiles;
using AldeNix.PocketRefills;
using AldeNix.PocketSettings;
using AldeNix.Preferences;
using AldeNix.Properties;
using Exception = System.Exception;

using Android.Runtime;
using Mixpanel;
using AldeNix.Mixpanel;
using AldeNix.PocketSync;

namespace AldeNix
{
    [Application(Theme="@style/CompatTheme")]
    public class RalsaNexApplication : Application
    {
        /// <summary>
        /// Holds the application at first, then whatever activity was last assigned through
        /// CurrentActivity; the Context registration resolves to this value.
        /// </summary>
        public static Android.Content.Context CurrentContext;
        static Android.App.Activity _currentActivity;

        /// <summary>
        /// Constructor in the form the Xamarin runtime uses to wrap an existing Java object; it
        /// adds nothing of its own.
        /// </summary>
        public RalsaNexApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {

        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Raygun is attached first so that errors thrown by the rest of startup can be
            // reported.
            RaygunClient.Attach(RaygunConfig.RaygunApiKey());
            RaygunClient.Current.SendingMessage += (sender, e) =>
            {
                // Reports may arrive without a tag list, so one is created before the package name
                // is added.
                if (e.Message.Details.Tags == null) e.Message.Details.Tags = new List<string>();
                e.Message.Details.Tags.Add(PackageName);
            };

            // Errors raised anywhere through ErrorBroadcaster are sent to Raygun in the background
            // rather than on the calling thread.
            ErrorBroadcaster.ErrorOccured += (exception, tags) => { RaygunClient.Current.SendInBackground(exception, tags); };

            initTinyIoc();
            ReminderRepository.Filename = System.IO.Path.Combine(System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal), "reminders.json");

            var preferences = TinyIoCContainer.Current.Resolve<IPreferences>();
            // Reports are tied to the device's preference UUID rather than to any patient details.
            RaygunClient.Current.User = preferences.UUID;

            // Tells the Xamarin runtime which managed interface to bind for these Java type names.
            Android.Runtime.TypeManager.RegisterType("android/text/InputFilter", typeof(Android.Text.IInputFilter));
            Android.Runtime.TypeManager.RegisterType("java/lang/CharSequence", typeof(Java.Lang.ICharSequence));

            // The sync starts before Mixpanel is initialised, so it does not wait for analytics
            // setup.
            InitialSync();
            SubscribeForPushNotifications();
            DeviceIdService.Update(this);

            MixpanelService.Initialize(this, preferences);
        }

        private void SubscribeForPushNotifications()
        {
            var pushSubscriber = TinyIoCContainer.Current.Resolve<IPushSubscriber>();
            var company = TinyIoCContainer.Current.Resolve<ICompanyRepository>();
            pushSubscriber.Subscribe (company.Company.name);
        }

        public static Android.App.Activity CurrentActivity 
        {
            get
            {
                return _currentActivity;
            }
            set
            {
                // Setting an activity also replaces CurrentContext, so later Context resolutions
                // return the activity rather than the application.
                _currentActivity = value;
                CurrentContext = value;
            }
        }

        void initTinyIoc ()
        {
            // Starts from the application itself so a Context can be resolved before any activity
            // exists.
            CurrentContext = this;

            var ioc = TinyIoCContainer.Current;

            // These three are factory registrations, so every resolve reads the static fields at
            // that moment instead of capturing them once. The Intent factory needs CurrentActivity
            // to be set first.
            ioc.Register<Android.Content.Context> ((ioc1, parms) => CurrentContext);
            ioc.Register<Android.App.Activity> ((ioc1, parms) => CurrentActivity);
            ioc.Register<Android.Content.Intent> ((ioc1, parms) => CurrentActivity.Intent);

            ioc.Register<INumbersOnly> (new NumbersOnlyInputFilter());
            ioc.Register<IDecimalsOnly> (new PositiveDecimalsOnlyInputFilter (2));
            ioc.Register<IPersonNameInputFilter> (new PersonNameInputFilter());
            ioc.Register<ICharactersAndNumbersOnlyInputFilter> (new CharactersAndNumbersOnlyInputFilter());
            ioc.Register<ILogger> (Logger.i);
            ioc.Register<IAppConfig> (AppConfig.i);

            var dbPath = Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.Personal), "PocketRx.sqlite");
            CopyDatabaseFromAssetsIfItDoesNotExists (dbPath);

            var companyJson = Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.Personal), "company.json");
            AppConfig.i.CompanyFileLocation = companyJson;
            CopyJsonFromAssetsIfFirstLoadSinceUpdate (companyJson);

            ioc.Register<RalsaNexBusiness.Database.SQLiteConnection>(new RalsaNexBusiness.Database.SQLiteConnection(dbPath));

            ioc.Register <IHttpUtility> (new AndroidHttpUtility ());
            ioc.Register<IUrlHelper> ((ioc1, overloads) => new UrlHelper (ioc1.Resolve<IAppConfig>(overloads)));
            ioc.Register<RalsaNexBusiness.WebService.RefillRequest> ((ioc1, overloads) => new RalsaNexBusiness.WebService.RefillRequest(ioc1.Resolve<ILogger>(overloads)));

            ioc.Register<VersionCheckerService> ();
            ioc.Register<UpdateCompanyDetailsService> ();

            ioc.Register <ISubmissionResponseHandler>(new TransactionalResponseHandler());

            var webserviceConfigCommunicatorCreator = new WebServiceConfigurationFactory.WebServiceConfigurationCommunicatorCreator (ioc.Resolve<ILogger>(), ioc.Resolve<IHttpUtility>(), ioc.Resolve<IUrlHelper>(), ioc.Resolve<RalsaNexBusiness.WebService.RefillRequest>());
            // The communicator creator gets its dependencies resolved right here. The
            // configuration starts on the creator's no-backend communicator.
            var webserviceConfig = new WebServiceConfiguration (webserviceConfigCommunicatorCreator) {
                DefaultCommunicator = webserviceConfigCommunicatorCreator.GetNoBackend()
            };

            ioc.Register (webserviceConfig);

            // Register repositories and services
            ioc.Register<ProfileRepository> ((ioc1, overloads) => new ProfileRepository(ioc1.Resolve<SQLiteConnection>(overloads), ioc1.Resolve<ILogger>(overloads)));

		    // Built directly rather than through a factory so that the container registration and
		    // the static CompanyRepository.i share one instance.
		    var companyRepo = new CompanyRepository (TinyIoCContainer.Current.Resolve<IAppConfig>().CompanyFileLocation, TinyIoCContainer.Current.Resolve<ILogger>());
            ioc.Register<ICompanyRepository>(companyRepo);
            CompanyRepository.i = companyRepo;

            // Preferences are constructed with the company repository, so they must be registered
            // after it.
            ioc.Register<IPreferences> (new SharedPreferences(this, companyRepo));

            ioc.Register<PharmacyRepository> ((ioc1, overloads) => new PharmacyRepository (ioc1.Resolve<ICompanyRepository>(overloads), ioc1.Resolve<ILogger>(overloads)));
            ioc.Register<StoreHoursRepository> ((ioc1, overloads) => new StoreHoursRepository(ioc1.Resolve<ICompanyRepository>(overloads), ioc1.Resolve<ILogger>(overloads)));
            ioc.Register<DbMetaDataRepository> ((ioc1, overloads) => new DbMetaDataRepository(ioc1.Resolve<SQLiteConnection>(overloads), ioc1.Resolve<ILogger>(overloads)));
            ioc.Register<UpdateCompanyDetailsRepository> ((ioc1, overloads) => new UpdateCompanyDetailsRepository (ioc1.Resolve<ICompanyRepository>(overloads), ioc1.Resolve<ILogger>(overloads)));
            TinyIoCContainer.Current.Register<RefillRepository> ((ioc1, overloads) => new RefillRepository(ioc1.Resolve<SQLiteConnection>(overloads), ioc1.Resolve<ILogger>(overloads)));

            // Register viewModels
            ioc.Register<HomeScreenActivityViewModel>();
            ioc.Register<QuickRefillViewModel>();
            ioc.Register<ProfileEditorViewModel>();
            ioc.Register<MultiRefillViewModel>();
            ioc.Register<ProfileSelectionViewModel>();
            ioc.Register<SettingsViewModel> ();
            ioc.Register<AboutActivityViewModel> ();
            ioc.Register<TermsActivityViewModel> ();
            ioc.Register<PrivacyActivityViewModel> ();
            ioc.Register<PharmacyInfoActivityViewModel> ();
            ioc.Register<PharmacySelectionViewModel> ();
            ioc.Register<PrescriptionsListViewModel> ();
            ioc.Register<IntegratedRefillViewModel> ();
            ioc.Register<NewPatientViewModel> ();
            ioc.Register<MessageViewModel>();
            ioc.Register<NavigationViewModel>();
            ioc.Register<ManageProfilesViewModel> ();
            ioc.Register<TelneviaRefillViewModel> ();
            ioc.Register<TelneviaDemographicsViewModel> ();
            ioc.Register<TelneviaPrescriptionsViewModel> ();
            ioc.Register<TelneviaDeliveryViewModel> ();
            ioc.Register<TelneviaPaymentViewModel> ();

            // Each resolve creates a DeviceId from the package name and a fresh VersionCode
            // lookup.
            ioc.Register<DeviceId>((ioc1, overload) => new DeviceId(this.PackageName, this.VersionCode));
            ioc.Register<DeviceIdUpdate>();

            ioc.Register<MessageDownloader>();

            // Runs only after every repository it resolves has been registered above.
            UpgradeDatabaseIfRequired ();

            // A factory, so GCM setup is put off until an IPushSubscriber is first resolved, and
            // it then uses whatever CurrentContext holds at that time.
            ioc.Register<IPushSubscriber>((ioc1, overloads) => GCMPushSubscriber.initialize(CurrentContext, ioc1.Resolve<IAppConfig>(overloads).PushSubscriptionUri) );
        }

        /// <summary>
        /// Copies the bundled database only when no file is present. An existing database is never
        /// overwritten, even after an update, which keeps user data; schema changes go through
        /// MigrateDatabase instead.
        /// </summary>
        private void CopyDatabaseFromAssetsIfItDoesNotExists(string dbPath)
        {
            var file = new FileInfo (dbPath);
            if (!file.Exists) {
                using (var fileStream = file.Create()) {
                    using (Stream inputStream = Assets.Open ("PocketRx.sqlite")) {
                        inputStream.CopyStreamTo (fileStream);
                        inputStream.Close ();
                        fileStream.Close ();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces company.json with the bundled copy whenever the stored version code differs
        /// from the installed one. On a fresh install the stored value defaults to 0, so the copy
        /// always happens. For example, stored 12 and installed 13 means the old file is deleted,
        /// the asset is copied, and 13 is saved.
        /// </summary>
        private void CopyJsonFromAssetsIfFirstLoadSinceUpdate(string destination)
        {
            var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences (this);
            var newVersion = prefs.GetInt("versionCode", 0) != VersionCode;
            if (newVersion) {
                var file = new FileInfo (destination);
                if (file.Exists) {
                    // The old file is deleted first so the new copy does not keep any stale
                    // contents.
                    file.Delete ();
                }
                using (var fileStream = file.Create ()) {
                    using (Stream inputStream = Assets.Open ("company.json")) {
                        inputStream.CopyStreamTo (fileStream);
                        inputStream.Close ();
                        fileStream.Close ();
                    }
                }
                // Saved only after the copy succeeds, so if the copy throws, the next launch tries
                // again.
                prefs.Edit ().PutInt ("versionCode", VersionCode).Commit ();
            }
        }

        public int VersionCode
        {
            get
            {
                // Asks PackageManager every time it is read; nothing is cached.
                return PackageManager.GetPackageInfo (PackageName, 0).VersionCode;
            }
        }

        /// <summary>
        /// Resolves the repositories from the container and hands the database-backed ones to
        /// MigrateDatabase.
        /// </summary>
        private void UpgradeDatabaseIfRequired ()
        {
            var metaRepo = TinyIoCContainer.Current.Resolve<DbMetaDataRepository> ();
            var storeHours = TinyIoCContainer.Current.Resolve<StoreHoursRepository> ();
            var pharmacyRepo = TinyIoCContainer.Current.Resolve<PharmacyRepository> ();
            var refillRepo = TinyIoCContainer.Current.Resolve<RefillRepository> ();
            var profileRepo = TinyIoCContainer.Current.Resolve<ProfileRepository> ();
            var logger = TinyIoCContainer.Current.Resolve<ILogger>();
            MigrateDatabase(metaRepo, refillRepo, profileRepo);
        }

        /// <summary>
        /// Each step first checks what already exists, so running it on every launch is harmless. A
        /// new install built from an older bundled database is brought up to date the same way as
        /// an upgraded one.
        /// </summary>
        private void MigrateDatabase(DbMetaDataRepository metaRepo, RefillRepository refillRepo, ProfileRepository profileRepo)
        {
            if (!metaRepo.TableExists("Refills")) {
                refillRepo.CreateTable();
            }
            // Adds patient_auth_code only to Profiles tables that lack it, so databases that
            // already have the column are left as they are.
            if (!metaRepo.ColumnExistsIn ("Profiles", "patient_auth_code")) {
                profileRepo.AddPatientAuthColumn ();
            }
        }

        private void InitialSync()
        {
            // Asks SyncService to run its SYNC_ALL action; the work happens inside the service,
            // not on this startup path.
            var intent = new Android.Content.Intent(this, typeof(SyncService));
            intent.SetAction(SyncAction.SYNC_ALL);
            this.StartService(intent);
        }

    }
}
