// The library's rules that need no storage or network: rx number matching, profile validation, scan maps,
// web service addresses, and which communicator serves a pharmacy type.
using System;
using System.Collections.Generic;
using System.Globalization;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.Utils.PrescriptionMatcher;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.DataCreators;
using RalsaNexBusiness.WebService.Services;
using RalsaNexBusiness.WebService.WebServiceConfigurationFactory;
using Xunit;

namespace BusinessTests
{
    // Run alone: one case changes the process's local time zone or culture.
    [CollectionDefinition("Local settings", DisableParallelization = true)]
    public class LocalSettings { }

    [Collection("Local settings")]
    public class DomainTests
    {
        /// <summary>
        /// The default matcher ignores a trailing space but keeps leading zeros, so 1234 does not
        /// match 00001234. When qs1 is true, leading zeros and a leading space are ignored, yet
        /// 12345 still differs from 1234.
        /// </summary>
        [Theory]
        [InlineData(false, "1234", "1234 ", true)]
        [InlineData(false, "1234", "00001234", false)]
        [InlineData(true, "1234", "00001234", true)]
        [InlineData(true, " 1234", "1234", true)]
        [InlineData(true, "12345", "1234", false)]
        public void RxNumbersAreMatchedInTheBackendsForm(bool qs1, string asked, string onFile, bool expected)
        {
            PrescriptionMatcher matcher = qs1 ? (PrescriptionMatcher)new Qs1PrescriptionMatcher() : new DefaultPrescriptionMatcher();
            Assert.Equal(expected, matcher.MatchRxNumbers(new Prescription { rx_number = onFile }, asked));
        }

        /// <summary>
        /// Reads a location's pharmacy from test company data written into a temporary directory.
        /// The directory is removed when the method returns, and only the Pharmacy object comes
        /// out.
        /// </summary>
        private static Pharmacy PharmacyFor(string locationId)
        {
            using (var dir = new TempDir())
            {
                return new PharmacyRepository(TestData.Company(dir), new TestLogger()).GetPharmacyFor(locationId);
            }
        }

        /// <summary>
        /// Jane plus an rx number is the baseline that the next test shows to be valid; each
        /// faulty-field case changes one property of it.
        /// </summary>
        private static Profile ValidProfile()
        {
            var profile = TestData.Jane();
            profile.rxNumber = "1000001";
            return profile;
        }

        [Fact]
        public void ACompleteProfileIsValid()
        {
            var result = new ProfileValidator(PharmacyFor("002")).IsValid(ValidProfile(), true);
            Assert.True(result.Result);
        }

        [Theory]
        [InlineData("002", "phoneNumber", "555", ProfileValidator.Field.PhoneNumber, "Must be 10 digits")]
        [InlineData("002", "phoneNumber", "55511100a1", ProfileValidator.Field.PhoneNumber, "Must only contain digits")]
        [InlineData("002", "dateOfBirth", null, ProfileValidator.Field.DateOfBirth, "Please select your date of birth")]
        [InlineData("002", "rxNumber", " ", ProfileValidator.Field.NeedsProof, "Cannot be empty")]
        [InlineData("002", "location_id", "Select Pharmacy", ProfileValidator.Field.LocationId, "Please select a location")]
        [InlineData("002", "lastName", "", ProfileValidator.Field.LastName, "Cannot be empty")]
        [InlineData("002", "userName", "ja ne", ProfileValidator.Field.Username, "Can only contain numbers and letters")]
        [InlineData("002", "pin", "12a4", ProfileValidator.Field.Pin, "Must be 4 digits")]
        [InlineData("002", "ConfirmPin", "4321", ProfileValidator.Field.ConfirmPin, "Pins do not match")]
        [InlineData("003", "email", "jane@", ProfileValidator.Field.Email, "Must be a valid email")]
        public void AFaultyFieldIsReported(string locationId, string property, string value, ProfileValidator.Field field, string message)
        {
            var profile = ValidProfile();
            // The property is set by name through reflection, so each name must match Profile
            // exactly, including ConfirmPin and location_id; the date of birth case passes null.
            typeof(Profile).GetProperty(property).SetValue(profile, value == null ? null : (object)value);
            var validator = new ProfileValidator(PharmacyFor(locationId));

            // Validation runs twice and only the second result and messages are checked, so a
            // repeated call must still report the same fault.
            validator.IsValid(profile, true);
            var result = validator.IsValid(profile, true);

            Assert.False(result.Result);
            // ErrorMessages is keyed by field: NeedsProof carries the blank rx number's message,
            // and the email case runs against pharmacy 003 rather than 002.
            Assert.Equal(message, validator.ErrorMessages[field]);
        }

        [Fact]
        public void BasicInfoNeedsNoUserNameOrPin()
        {
            var profile = ValidProfile();
            profile.userName = profile.pin = profile.ConfirmPin = null;
            // Basic info ignores the user name, pin and pin confirmation, so all three may be
            // null.
            Assert.True(new ProfileValidator(PharmacyFor("001")).IsBasicInfoValid(profile).Result);
        }

        [Fact]
        public void APharmacyWithoutACityOrAConfigurationEntryReadsAsUnset()
        {
            // With no city and an empty configuration list, needs_dob reads false and the city
            // part shrinks to a leading comma. SearchTags lowercases display name, address, the
            // empty city, state and zip, and joins them with commas.
            var pharmacy = new Pharmacy { display_name = "New", address = "9 Elm St", state = "IL", zip = "62701", configuration = new List<Configuration>() };
            Assert.False(pharmacy.needs_dob);
            Assert.Equal(", IL 62701", pharmacy.CityStateZip);
            Assert.Equal("new,9 elm st,,il,62701", pharmacy.SearchTags);
        }

        [Fact]
        public void LocalTimesAndDatesReadTheSameInAnyZoneOrCulture()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            var culture = CultureInfo.CurrentCulture;
            // ClearCachedData drops the cached local zone, so the new TZ is read again; zone,
            // culture and cache are restored in finally even when an assertion fails.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var noon = new DateTime(2024, 1, 2, 12, 0, 0, DateTimeKind.Local);
                // Noon on 2 January in New York is UTC−5, so it is 17:00 UTC, 1704214800000
                // milliseconds after the Unix epoch; the round trip must give back the same local
                // DateTime.
                Assert.Equal(1704214800000, noon.ToJavaTimeInMillis());
                Assert.Equal(noon, noon.ToJavaTimeInMillis().FromJavaTimeInMillis());

                var data = new RefillRequestData { Company = new Company { name = "DemoCo" }, LocationId = "004", Profile = TestData.Jane() };
                // Under de-DE, which writes dates with dots, the date of birth must still be sent
                // separated by slashes.
                Assert.Contains("&date_of_birth=02/03/1980&", new CernerDataCreator(new TestHttpUtility()).CreateStringForRetrievalOf(data));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The cases read the map as a start and a length. With 2,7, AB1234567XY gives 1234567,
        /// AB123 is clipped to 123, and A comes back whole because the start lies past its end. A
        /// null or unreadable map still takes the first seven characters, while FilterRxNumber then
        /// leaves the text unchanged.
        /// </summary>
        [Theory]
        [InlineData("2,7", "AB1234567XY", "1234567", "1234567")]
        [InlineData("2,7", "AB123", "123", "123")]
        [InlineData("2,7", "A", "A", "A")]
        [InlineData("0,7", "1234567890", "1234567", "1234567")]
        [InlineData(null, "1234567890", "1234567", "1234567890")]
        [InlineData("seven", "1234567890", "1234567", "1234567890")]
        public void ScannedTextGivesTheRxNumber(string scanMap, string scanned, string fromScanMap, string fromPharmacyFilter)
        {
            var pharmacy = new Pharmacy { scan_map = scanMap };
            Assert.Equal(fromScanMap, ScanMap.FromPharmacy(pharmacy).GetRxNumber(scanned));
            Assert.Equal(fromPharmacyFilter, pharmacy.FilterRxNumber(scanned));
        }

        [Fact]
        public void AddressesAreBuiltOnTheConfiguredBase()
        {
            // The base ends with a slash, and every address is built onto it.
            var urls = new UrlHelper(new TestConfig("http://127.0.0.1:5080/api/"));
            Assert.Equal("http://127.0.0.1:5080/api/fill_request/?", urls.GetRefillSubmissionUrl().AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/api/request_profile/?", urls.GetProfileRetrievalUrl().AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/api/companies/42/detail.json", urls.GetCompanyInfoRetrievalUrl(42).AbsoluteUri);
            // AbsoluteUri escapes the space in the company name as %20, while the first two
            // addresses keep their trailing question mark.
            Assert.Equal("http://127.0.0.1:5080/api/companies/version.json?company=Main%20St", urls.GetVersionCheckUrl("Main St").AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/api/new_patients", urls.GetNewPatientsUrl().AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/api/prescription_transfers", urls.GetPrescriptionTransfersUrl().AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/api/pharmacist_questions", urls.GetPharmacistQuestionsUrl().AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/api/companies/DemoCo/messages.json?sent_since=2024-01-01T00:00:00.0000000Z",
                urls.GetMessagesUrl("DemoCo", "2024-01-01T00:00:00.0000000Z").AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/api/companies/DemoCo/device_ids/ab-12", urls.GetDeviceIdUrl("DemoCo", "ab-12").AbsoluteUri);
        }

        /// <summary>
        /// The last two cases, a type with no communicator of its own and a null type, get the
        /// no-backend communicator. Only the second group reports itself as integrated.
        /// </summary>
        [Theory]
        [InlineData(PharmacyType.NO_BACKEND, typeof(NoBackendCommunicator), false)]
        [InlineData(PharmacyType.BEST_RX, typeof(BestRxCommunicator), false)]
        [InlineData(PharmacyType.SPEEDSCRIPT, typeof(SpeedScriptCommunicator), false)]
        [InlineData(PharmacyType.VOICE_TECH, typeof(VoicetechCommunicator), false)]
        [InlineData(PharmacyType.VIP, typeof(VipCommunicator), false)]
        [InlineData(PharmacyType.TELNEVIA, typeof(TelneviaCommunicator), false)]
        [InlineData(PharmacyType.TELEMANAGER, typeof(TelemanagerCommunicator), false)]
        [InlineData(PharmacyType.CERNER, typeof(CernerCommunicator), true)]
        [InlineData(PharmacyType.NEW_TECH, typeof(NewtechCommunicator), true)]
        [InlineData(PharmacyType.MEVESI, typeof(MevesiCommunicator), true)]
        [InlineData(PharmacyType.QS1, typeof(Qs1Communicator), true)]
        [InlineData(PharmacyType.KEYCENTRIX, typeof(KeycentrixCommunicator), true)]
        [InlineData(PharmacyType.VOICETECHV2, typeof(VoiceTechV2Communicator), true)]
        [InlineData(PharmacyType.CAREPOINT, typeof(NoBackendCommunicator), false)]
        [InlineData(null, typeof(NoBackendCommunicator), false)]
        public void EachPharmacyTypeHasItsCommunicator(string pharmacyType, Type communicatorType, bool integrated)
        {
            var creator = new WebServiceConfigurationFactory.WebServiceConfigurationCommunicatorCreator(new TestLogger(),
                new TestHttpUtility(), new UrlHelper(new TestConfig("http://127.0.0.1:5080/")), new RefillRequest(new TestLogger()));
            // DefaultCommunicator is set from the same creator before any lookup.
            var configuration = new WebServiceConfiguration(creator) { DefaultCommunicator = creator.GetNoBackend() };

            var communicator = configuration.GetCommunicatorFor(pharmacyType);

            Assert.IsType(communicatorType, communicator);
            Assert.Equal(integrated, communicator.IsIntegrated);
            // A second lookup for the same type must return the very same instance.
            Assert.Same(communicator, configuration.GetCommunicatorFor(pharmacyType));
        }

        [Fact]
        public void TheNewestPrescriptionIsTheLastFilled()
        {
            // No creator is needed just to pick the newest prescription.
            var configuration = new WebServiceConfiguration(null);
            var older = new Prescription { rx_number = "1000002", last_filled = "2024-02-15T00:00:00" };
            var newer = new Prescription { rx_number = "1000001", last_filled = "2024-03-01T00:00:00" };
            var undated = new Prescription { rx_number = "1000003", last_filled = null };

            // List order does not matter: the latest last_filled wins over an earlier date and
            // over a missing one, and a lone undated prescription is still returned.
            Assert.Same(newer, configuration.GetNewestPrescription(new List<Prescription> { undated, older, newer }, PharmacyType.KEYCENTRIX));
            Assert.Same(undated, configuration.GetNewestPrescription(new List<Prescription> { undated }, PharmacyType.KEYCENTRIX));
        }
    }
}
