// Shared pieces of the business tests: the app-side interfaces the library asks for, a temp folder, the bundled
// database's Profiles table, and the backend stand-in started on a copy of its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Backend;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.Services;

namespace BusinessTests
{
    /// <summary>
    /// Every log call is discarded, so library code that logs runs silently.
    /// </summary>
    public class TestLogger : ILogger
    {
        public void Error(string error) { }
        public void Error(string tag, string error) { }
        public void Error(string tag, string errorFormat, params object[] objects) { }
        public void Debug(string msg) { }
        public void Debug(string tag, string msg) { }
        public void Debug(string tag, string msgFormat, params object[] objects) { }
        public void Info(string msg) { }
        public void Info(string tag, string msg) { }
        public void Info(string tag, string msgFormat, params object[] objects) { }
    }

    // Android's URLEncoder form: a space becomes '+'.
    public class TestHttpUtility : IHttpUtility
    {
        public string UrlEncode(string input) { return WebUtility.UrlEncode(input); }
    }

    // Only the base address is read by the library (UrlHelper).
    public class TestConfig : IAppConfig
    {
        /// <summary>
        /// The constructor sets only the base URL, and pointing it at an unknown path makes the web
        /// calls fail.
        /// </summary>
        public TestConfig(string baseUrl) { BaseWebServiceUrl = baseUrl; }
        public string BaseWebServiceUrl { get; private set; }
        public int FIRST_NAME_MAX_LENGTH { get { return 20; } }
        public int LAST_NAME_MAX_LENGTH { get { return 20; } }
        public int PHONE_MAX_LENGTH { get { return 10; } }
        /// <summary>
        /// Limits are fixed: the test user names "jane" and "john" fit the 8-character maximum, and
        /// the pin "1234" fits 4.
        /// </summary>
        public int USER_NAME_MAX_LENGTH { get { return 8; } }
        public int PIN_MAX_LENGTH { get { return 4; } }
        public int RX_NUMBER_MAX { get { return 13; } }
        public int PATIENT_AUTH_MAX_LENGTH { get { return 20; } }
        /// <summary>
        /// The null and empty values below mean these tests run with no push subscription, feedback
        /// recipients, extra questions, rewards or terms.
        /// </summary>
        public Uri PushSubscriptionUri { get { return null; } }
        public string[] FeedbackEmailRecipients { get { return new string[0]; } }
        public bool AllowsCharactersInRxNumber { get { return false; } }
        public object ActivityArguments { get; set; }
        public string CompanyFileLocation { get; set; }
        public int LockoutAttempts { get { return 5; } }
        public bool UsesTelneviaInterofficeDelivery { get { return false; } }
        public IList<Question> TelneviaDeliveryQuestions { get { return new List<Question>(); } }
        public IList<Question> Questions { get { return new List<Question>(); } }
        public IDictionary<string, string> RepeatRewards { get { return new Dictionary<string, string>(); } }
        public string RefillSummaryNote { get { return string.Empty; } }
        public IRefillResponseHandler RefillResponseHandler { get { return null; } }
        public string TermsUrl { get { return string.Empty; } }
        public bool RequiresTerms { get { return false; } }
    }

    public sealed class TempDir : IDisposable
    {
        public TempDir()
        {
            // A Guid in "N" form, 32 hex digits with no hyphens, gives each TempDir its own
            // folder, so tests running in parallel never share files.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "business-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string File(string name) { return System.IO.Path.Combine(Path, name); }

        public void Dispose()
        {
            // Only IOException is ignored, so a folder that cannot be removed is left behind
            // rather than failing the test; other exceptions still propagate.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    public static class TestData
    {
        // The backend stand-in's data folder, copied next to the test assembly by its project.
        public static string BackendDataDir { get { return BackendServer.DefaultDataDir(); } }

        // The company.json the app ships and the backend serves (same shape).
        public static string CopyCompanyJson(TempDir dir)
        {
            var file = dir.File("company.json");
            System.IO.File.Copy(System.IO.Path.Combine(BackendDataDir, "company.json"), file);
            return file;
        }

        public static ICompanyRepository Company(TempDir dir)
        {
            return new CompanyRepository(CopyCompanyJson(dir), new TestLogger());
        }

        // The bundled PocketRx.sqlite holds a Profiles table (without the column the app's migration adds).
        public static RalsaNexBusiness.Database.SQLiteConnection Database(TempDir dir)
        {
            // Tests open this connection in a using nested inside the TempDir's, so the connection
            // is disposed first and the folder can then be deleted.
            var connection = new RalsaNexBusiness.Database.SQLiteConnection(dir.File("PocketRx.sqlite"));
            // The table has no patient_auth_code column. The migration test checks that it is
            // missing, and the profile tests add it with AddPatientAuthColumn. dateOfBirth is
            // stored as text.
            connection.Execute(@"CREATE TABLE Profiles (profileId INTEGER PRIMARY KEY AUTOINCREMENT, lastName VARCHAR(50),
                firstName VARCHAR(50), dateOfBirth VARCHAR(30), userName VARCHAR(20), pin VARCHAR(10), rxNumber VARCHAR(20),
                phoneNumber VARCHAR(20), optional_json TEXT, email VARCHAR(100), location_id VARCHAR(50))");
            return connection;
        }

        public static Profile Jane()
        {
            // Each call builds a new Profile, so a test can change or save one copy without
            // affecting another.
            return new Profile
            {
                userName = "jane", pin = "1234", ConfirmPin = "1234", firstName = "Jane", lastName = "Doe",
                dateOfBirth = new DateTime(1980, 2, 3), phoneNumber = "5551110001", email = "jane.doe@example.com",
                location_id = "002"
            };
        }
    }

    // The backend stand-in on a copy of its data, and the library's web pieces wired as RalsaNexApplication does.
    public sealed class BackendFixture : IDisposable
    {
        private readonly TempDir _dir = new TempDir();

        public BackendFixture()
        {
            // Every file in the backend data folder is copied here, so tests can rewrite the
            // served company.json and leave the originals untouched.
            DataDir = System.IO.Path.Combine(_dir.Path, "data");
            Directory.CreateDirectory(DataDir);
            foreach (var file in Directory.GetFiles(TestData.BackendDataDir))
            {
                File.Copy(file, System.IO.Path.Combine(DataDir, System.IO.Path.GetFileName(file)));
            }
            Server = new BackendServer(DataDir) { Log = null };
            Server.Start();

            var logger = new TestLogger();
            Requestor = new RefillRequest(logger);
            // The URL helper is given Server.BaseUrl only after Start, so every communicator built
            // below calls this running server.
            UrlHelper = new UrlHelper(new TestConfig(Server.BaseUrl));
            var creator = new WebServiceConfigurationFactory.WebServiceConfigurationCommunicatorCreator(logger, new TestHttpUtility(), UrlHelper, Requestor);
            // The creator shares one RefillRequest and UrlHelper across all communicators it
            // makes, and the no-backend communicator serves as the default.
            Configuration = new WebServiceConfiguration(creator) { DefaultCommunicator = creator.GetNoBackend() };
            // Company is loaded from a separate copy of company.json in the temp folder's root,
            // not from DataDir, so edits to the served file do not change it.
            Company = TestData.Company(_dir);
        }

        public string DataDir { get; private set; }
        public BackendServer Server { get; private set; }
        public RefillRequest Requestor { get; private set; }
        public IUrlHelper UrlHelper { get; private set; }
        public WebServiceConfiguration Configuration { get; private set; }
        public ICompanyRepository Company { get; private set; }

        public void Dispose()
        {
            // The server is disposed before the folder holding its data is deleted.
            Server.Dispose();
            _dir.Dispose();
        }
    }
}
