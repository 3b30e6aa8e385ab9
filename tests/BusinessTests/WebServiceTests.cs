// The library's web jobs against the backend stand-in (stubs/Backend), wired as RalsaNexApplication wires them:
// version check and company update, and refill submission through a transactional and a per-prescription
// communicator and through the profile-based service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.fastJson;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.Services;
using Xunit;

namespace BusinessTests
{
    /// <summary>
    /// xUnit builds one BackendFixture for all tests in this class. The server, its Received log
    /// and its data folder are therefore shared, and a test that edits served data restores it
    /// afterwards.
    /// </summary>
    public class WebServiceTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture _backend;

        public WebServiceTests(BackendFixture backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Request builds a profile-method request against the fixture's company. With no rx
        /// numbers, Prescriptions is null, and otherwise each Prescription's store_no repeats the
        /// location id.
        /// </summary>
        private RefillRequestData Request(string locationId, Profile profile, params string[] rxNumbers)
        {
            return new RefillRequestData
            {
                Company = _backend.Company.Company,
                Profile = profile,
                LocationId = locationId,
                PickupTypeSelected = DeliveryOptions.Pickup.Name,
                Comment = "after 5 pm",
                Method = SubmissionMethod.ViaProfile,
                // a lookup on its own (the profile editor, the prescriptions list) carries no prescriptions
                Prescriptions = rxNumbers.Length == 0 ? null : rxNumbers.Select(rx => new Prescription { rx_number = rx, store_no = locationId }).ToList()
            };
        }

        private static Profile Patient(string first, string last, DateTime dob, string locationId)
        {
            // userName is the lowercased first name, so "Ana Maria" gives "ana maria". Every
            // patient gets the same phone number.
            return new Profile { userName = first.ToLower(), firstName = first, lastName = last, dateOfBirth = dob, phoneNumber = "5551110002", location_id = locationId };
        }

        private List<string> BodiesSentTo(string path)
        {
            // Matching bodies are copied under a lock on Received, giving a snapshot taken at call
            // time. Comparing counts before and after a call shows whether a request was sent.
            lock (_backend.Server.Received)
            {
                return _backend.Server.Received.Where(r => r.Path == path).Select(r => r.Body).ToList();
            }
        }

        [Fact]
        public void ANewerCompanyVersionIsDownloadedAndSaved()
        {
            using (var dir = new TempDir())
            {
                var company = TestData.Company(dir);
                var checker = new VersionCheckerService(new TestLogger(), _backend.Requestor, _backend.UrlHelper);
                // The served company starts at version 1, matching the local copy.
                Assert.Equal(1, checker.GetVersionFor(company.Company.name).version);

                // the company raises its version; the app's sync compares and downloads
                var served = Path.Combine(_backend.DataDir, "company.json");
                var original = File.ReadAllText(served);
                try
                {
                    // The served file is rewritten with version 2 and a new first display name.
                    // The finally block restores the original text, because other tests in the
                    // class read the same file.
                    var raised = (Dictionary<string, object>)JSON.Instance.Parse(original);
                    raised["version"] = 2;
                    ((Dictionary<string, object>)((List<object>)raised["pharmacies"])[0])["display_name"] = "Main Street Pharmacy";
                    File.WriteAllText(served, JSON.Instance.ToJSON(raised));
                    var version = checker.GetVersionFor(company.Company.name);
                    Assert.Equal(1, version.id);
                    // The download happens only because the server's version, now 2, is higher
                    // than the local CompanyVersion of 1.
                    Assert.True(version.version > new PharmacyRepository(company, new TestLogger()).CompanyVersion);

                    var details = new UpdateCompanyDetailsService(new TestLogger(), _backend.Requestor, _backend.UrlHelper).DownloadDetailsFor(version.id);
                    // PerformUpdate writes to this test's own company.json, since company was
                    // loaded from it. Rereading that file after the served one was restored shows
                    // the change came from the download, including a needs_dob flag taken from the
                    // downloaded configuration.
                    Assert.True(new UpdateCompanyDetailsRepository(company, new TestLogger()).PerformUpdate(details));
                }
                finally
                {
                    File.WriteAllText(served, original);
                }

                var reread = new CompanyRepository(dir.File("company.json"), new TestLogger()).Company;
                Assert.Equal(2, reread.version);
                Assert.Equal("Main Street Pharmacy", reread.pharmacies[0].display_name);
                Assert.True(reread.pharmacies[1].needs_dob);
            }
        }

        [Fact]
        public void AFailedVersionCheckOrDownloadChangesNothing()
        {
            var checker = new VersionCheckerService(new TestLogger(), _backend.Requestor, _backend.UrlHelper);
            // An unknown company name gives a version with id -1 rather than an exception, and
            // downloading an unknown id gives null.
            var version = checker.GetVersionFor("OtherCo");
            Assert.Equal(-1, version.id);
            Assert.Null(new UpdateCompanyDetailsService(new TestLogger(), _backend.Requestor, _backend.UrlHelper).DownloadDetailsFor(5));
        }

        [Fact]
        public void ARefillIsSubmittedToATransactionalPharmacy()
        {
            var data = Request("001", Patient("Ana Maria", "De Leon", new DateTime(1990, 12, 31), "001"), "1234567", "7654321");
            data.Method = SubmissionMethod.QuickRefill;
            data.Profile.email = " ana+rx@example.com ";

            // NO_BACKEND selects the transactional communicator, which posts the whole request to
            // /fill_request/ and reports one result for it.
            var result = _backend.Configuration.GetCommunicatorFor(PharmacyType.NO_BACKEND).Service.ValidateAndSubmitRefillRequest(data);

            Assert.True(result.AllSucceeded);
            Assert.True(result.SingleResult);
            Assert.Equal("Refill submitted", result.SingleResultMessage);
            Assert.Contains("refills[]=1234567&refills[]=7654321&company_name=DemoCo&location_id=001&first_name=Ana+Maria&last_name=De+Leon"
                + "&phone_number=5551110002&pickup_type=Pickup&comment=after+5+pm&device=Android&method=QuickRefill&dob=1990-12-31T00:00:00&email=ana%2Brx%40example.com",
                BodiesSentTo("/fill_request/?"));
        }

        [Fact]
        public void APerPrescriptionPharmacyAnswersForEachRx()
        {
            // This pharmacy type's communicator submits each rx and reports a result for each one.
            var service = _backend.Configuration.GetCommunicatorFor(PharmacyType.BEST_RX).Service;
            var john = Patient("John", "Smith", new DateTime(1975, 7, 15), "003");

            var allFilled = service.ValidateAndSubmitRefillRequest(Request("003", john, "2000001"));
            Assert.True(allFilled.AllSucceeded);
            Assert.Equal("Refill Submitted", allFilled.SingleResultMessage);

            // The server answers each of the three rx numbers differently, and results are grouped
            // by SubmissionResult key: submitted, no refill left and could not refill. With any
            // failure, both AllSucceeded and SingleResult are false.
            var mixed = service.ValidateAndSubmitRefillRequest(Request("003", john, "2000001", "2000002", "9999999"));
            Assert.False(mixed.AllSucceeded);
            Assert.False(mixed.SingleResult);
            Assert.Equal("2000001", mixed.RefillResults[SubmissionResult.RX_SUBMITTED].Single().RxNo);
            Assert.Equal("2000002", mixed.RefillResults[SubmissionResult.NO_REFILL_LEFT].Single().RxNo);
            Assert.Equal("9999999", mixed.RefillResults[SubmissionResult.COULD_NOT_REFILL].Single().RxNo);
        }

        [Fact]
        public void AProfileIsLookedUpBeforeItsRefillIsSubmitted()
        {
            var service = _backend.Configuration.GetCommunicatorFor(PharmacyType.KEYCENTRIX).Service;
            var jane = TestData.Jane();

            // A request without prescriptions is a lookup. The server's list comes back in
            // RefillRequestData.Prescriptions with IsFillable set for each rx, and
            // patient_record_number is stored into optional_json on this same jane object.
            var retrieved = service.GetProfileWithPrescriptions(Request("002", jane));
            Assert.True(retrieved.Result, retrieved.Message);
            Assert.False(retrieved.AuthenticationRequired);
            Assert.Equal(new[] { "1000001", "1000002", "1000003" }, retrieved.RefillRequestData.Prescriptions.Select(p => p.rx_number));
            Assert.Equal(new[] { true, false, false }, retrieved.RefillRequestData.Prescriptions.Select(p => p.IsFillable));
            Assert.Equal("42", ((Dictionary<string, object>)JSON.Instance.Parse(jane.optional_json))["patient_record_number"]);

            jane.email = "jane+rx@example.com";
            // The submission reuses that jane, so it carries the record number from the lookup.
            // The newest fill_request body is checked for the encoded email.
            var submitted = service.ValidateAndSubmitRefillRequest(Request("002", jane, "1000001"));
            Assert.True(submitted.AllSucceeded, submitted.SingleResultMessage);
            Assert.Equal("Refill Submitted", submitted.SingleResultMessage);
            Assert.Contains("&email=jane%2Brx%40example.com", BodiesSentTo("/fill_request/?").Last());
        }

        [Theory]
        [InlineData("Jane", "Doe", 1981, true, "The pharmacy could not confirm these details")]
        [InlineData("Jane", "Roe", 1980, false, "No patient with these details was found at the pharmacy")]
        public void AProfileThePharmacyDoesNotConfirmIsNotSubmitted(string first, string last, int birthYear, bool authenticationRequired, string message)
        {
            var service = _backend.Configuration.GetCommunicatorFor(PharmacyType.KEYCENTRIX).Service;
            // A wrong birth year and a wrong last name fail differently: the first asks for
            // authentication, while the second reports that no patient was found.
            var profile = Patient(first, last, new DateTime(birthYear, 2, 3), "002");

            var retrieved = service.GetProfileWithPrescriptions(Request("002", profile));
            Assert.False(retrieved.Result);
            Assert.Equal(authenticationRequired, retrieved.AuthenticationRequired);
            Assert.Equal(message, retrieved.Message);

            // Counting bodies with this last name before and after the call shows that the refused
            // submission sent nothing to /fill_request/ and returned the lookup's message instead.
            var before = BodiesSentTo("/fill_request/?").Count(b => b.Contains("last_name=" + last));
            var submitted = service.ValidateAndSubmitRefillRequest(Request("002", profile, "1000001"));
            Assert.False(submitted.AllSucceeded);
            Assert.Equal(message, submitted.SingleResultMessage);
            Assert.Equal(before, BodiesSentTo("/fill_request/?").Count(b => b.Contains("last_name=" + last)));
        }

        [Fact]
        public void AnUnreachableServiceGivesAFailedSubmission()
        {
            // The base URL gets "missing/" appended, so every request goes to a path under it, and
            // both calls are expected to fail.
            var creator = new WebServiceConfigurationFactory.WebServiceConfigurationCommunicatorCreator(new TestLogger(), new TestHttpUtility(),
                new UrlHelper(new TestConfig(_backend.Server.BaseUrl + "missing/")), new RefillRequest(new TestLogger()));

            var transactional = creator.Create(PharmacyType.NO_BACKEND).Service.SubmitRefillRequest(Request("001", TestData.Jane(), "1000001"));
            var profileBased = creator.Create(PharmacyType.KEYCENTRIX).Service.GetProfileWithPrescriptions(Request("002", TestData.Jane()));

            // Both failures come back as results, not exceptions. The failed profile lookup also
            // sets AuthenticationRequired.
            Assert.False(transactional.AllSucceeded);
            Assert.Equal("Could not submit", transactional.SingleResultMessage);
            Assert.False(profileBased.Result);
            Assert.True(profileBased.AuthenticationRequired);
        }
    }
}
