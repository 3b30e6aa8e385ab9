// The library's local jobs, called as the app calls them: company file, pharmacies and store hours, the
// Profiles and refills tables with the start-up migration checks, reminders and the health log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalsaNexBusiness.CycleTracker;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.fastJson;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using Xunit;

namespace BusinessTests
{
    public class RepositoryTests
    {
        /// <summary>
        /// The company file is copied into the temp folder so that Save can overwrite it without
        /// touching the backend's data folder, and every test here starts from the same shipped
        /// values.
        /// </summary>
        [Fact]
        public void CompanyIsLoadedFromItsFileAndSavedBack()
        {
            using (var dir = new TempDir())
            {
                var file = TestData.CopyCompanyJson(dir);
                var repo = new CompanyRepository(file, new TestLogger());
                Assert.Equal("DemoCo", repo.Company.name);
                Assert.True(repo.Company.feature_set.has_messages);
                Assert.Equal(0.6, repo.Company.custom_colors.welcome_color.blue);

                // Version is changed and saved, then a second CompanyRepository is built on the
                // same path; reading it back shows the value reached the disk and did not stay in
                // the first instance's memory. The remaining asserts show that fields the change
                // did not touch survive the round trip.
                repo.Company.version = 7;
                repo.Save();

                var reread = new CompanyRepository(file, new TestLogger()).Company;
                Assert.Equal(7, reread.version);
                Assert.Equal("Main St Pharmacy", reread.pharmacies[0].display_name);
                Assert.Equal("http://democo.example", reread.social_media.website);
                Assert.True(reread.pharmacies[1].is_integrated);
            }
        }

        [Fact]
        public void SavingACompanySkipsTheDerivedPharmacyFlags()
        {
            // the needs_*/is_* getters are read from the configuration list, not stored
            using (var dir = new TempDir())
            {
                // No file exists at this path yet, and the repository is still constructed and
                // given a Company before the first Save creates the file.
                var file = dir.File("company.json");
                var repo = new CompanyRepository(file, new TestLogger());
                repo.Company = new Company { name = "DemoCo", pharmacies = new List<Pharmacy>
                    { new Pharmacy { location_id = "009", display_name = "New", address = "9 Elm St", city = "Springfield", configuration = new List<Configuration>() } } };
                repo.Save();

                // The raw JSON shows is_integrated was not written, while the location_id read
                // back by a fresh repository shows the pharmacy itself was.
                var json = File.ReadAllText(file);
                Assert.DoesNotContain("is_integrated", json);
                Assert.Equal("009", new CompanyRepository(file, new TestLogger()).Company.pharmacies[0].location_id);
            }
        }

        [Fact]
        public void PharmacyAndStoreHoursAreFoundByLocation()
        {
            using (var dir = new TempDir())
            {
                var company = TestData.Company(dir);
                var pharmacies = new PharmacyRepository(company, new TestLogger());
                // The shipped company lists four pharmacies at version 1. A lookup by location id
                // or display name that finds nothing returns the shared Pharmacy.NotSetPharmacy
                // object rather than null, so Assert.Same checks identity.
                Assert.Equal(4, pharmacies.Count());
                Assert.Equal(1, pharmacies.CompanyVersion);
                Assert.Equal("KeycentrixPharmacy", pharmacies.GetPharmacyFor("002").type);
                Assert.Equal("003", pharmacies.GetPharmacyWithName("River Rd Pharmacy").location_id);
                Assert.Same(Pharmacy.NotSetPharmacy, pharmacies.GetPharmacyFor("999"));
                Assert.Same(Pharmacy.NotSetPharmacy, pharmacies.GetPharmacyWithName("Nowhere"));

                // Each of the seven days has an entry, and open_between holds display text such as
                // "Closed" instead of a time pair. day_of_week is compared with the int value of
                // DayOfWeek, so Sunday is 0 and Saturday is 6.
                var hours = new StoreHoursRepository(company, new TestLogger()).GetStoreHoursFor("001");
                Assert.Equal(7, hours.Count);
                Assert.Equal("Closed", hours.First(h => h.day_of_week == (int)DayOfWeek.Sunday).open_between);
                Assert.Equal("9:00 AM - 1:00 PM", hours.First(h => h.day_of_week == (int)DayOfWeek.Saturday).open_between);
            }
        }

        [Fact]
        public void ProfileIsSavedReadAndDeleted()
        {
            using (var dir = new TempDir())
            using (var db = TestData.Database(dir))
            {
                var repo = new ProfileRepository(db, new TestLogger());
                // The test schema has no patient_auth_code column, so each profile test adds it
                // before saving, as the app's migration does.
                repo.AddPatientAuthColumn();
                var jane = TestData.Jane();

                // SaveProfile reports success in Result with its reason in Message. It also writes
                // the new row id back onto the same Profile object, which is why jane.profileId
                // can be checked straight after.
                var saved = repo.SaveProfile(jane);
                Assert.True(saved.Result, saved.Message);
                Assert.NotEqual(-1, jane.profileId);

                // Reading back shows the pin returned as ConfirmPin too, and dateOfBirth surviving
                // its VARCHAR column. A lookup by userName finds the same row as the lookup by id.
                var read = repo.GetProfileFor(jane.profileId);
                Assert.Equal("jane", read.userName);
                Assert.Equal("1234", read.ConfirmPin);
                Assert.Equal(new DateTime(1980, 2, 3), read.dateOfBirth);
                Assert.Equal(jane.profileId, repo.GetProfileFor("jane").profileId);

                // Saving the profile that was read back updates its row rather than adding one,
                // because GetAllProfiles still holds a single profile. The rx number goes through
                // its own SaveRxNumberForProfile call.
                read.phoneNumber = "5559990000";
                read.userName = "janed";
                Assert.True(repo.SaveProfile(read).Result);
                read.rxNumber = "1000001";
                repo.SaveRxNumberForProfile(read);
                var updated = repo.GetAllProfiles().Single();
                Assert.Equal("5559990000", updated.phoneNumber);
                Assert.Equal("janed", updated.userName);
                Assert.Equal("1000001", updated.rxNumber);

                // After deletion, a lookup by the new userName gives null rather than an empty
                // profile.
                Assert.True(repo.DeleteProfile(updated).Result);
                Assert.Null(repo.GetProfileFor("janed"));
                Assert.Empty(repo.GetAllProfiles());
            }
        }

        [Fact]
        public void ANewProfileCannotTakeAUserNameInUse()
        {
            using (var dir = new TempDir())
            using (var db = TestData.Database(dir))
            {
                var repo = new ProfileRepository(db, new TestLogger());
                repo.AddPatientAuthColumn();
                repo.SaveProfile(TestData.Jane());

                // A second Jane() is a new object with no stored id and the same userName. It
                // differs only in firstName, and it is refused with the userName message, while
                // the stored row keeps the first profile's data.
                var other = TestData.Jane();
                other.firstName = "Janet";
                var result = repo.SaveProfile(other);

                Assert.False(result.Result);
                Assert.Equal("userName has been taken. Choose another.", result.Message);
                Assert.Equal("Jane", repo.GetAllProfiles().Single().firstName);
            }
        }

        [Fact]
        public void RefillHistoryIsKeptPerProfile()
        {
            using (var dir = new TempDir())
            using (var db = TestData.Database(dir))
            {
                var profiles = new ProfileRepository(db, new TestLogger());
                profiles.AddPatientAuthColumn();
                var refills = new RefillRepository(db, new TestLogger());
                // The test database holds only Profiles, so the Refills table has to be created
                // first.
                refills.CreateTable();
                var jane = TestData.Jane();
                // john copies Jane's data with only userName changed, so the two profiles differ
                // in userName and row id alone, and refills must be told apart by profile_id.
                var john = TestData.Jane();
                john.userName = "john";
                profiles.SaveProfile(jane);
                profiles.SaveProfile(john);

                // A time with seconds shows the stored date keeps full precision on the way back.
                var submitted = new DateTime(2024, 5, 6, 7, 8, 9);
                var refill = new Refill { profile_id = jane.profileId, rx_number = "1000001", description = "Lisinopril", last_submit_date = submitted };
                Assert.True(refills.Save(refill).Result);

                // Refills are filtered by profile. john sees none, and Jane's rx number looked up
                // under john gives null.
                Assert.Empty(refills.GetRefillsFor(john));
                var stored = refills.GetRefillWith("1000001", jane);
                Assert.Equal(submitted, stored.last_submit_date);
                Assert.Null(refills.GetRefillWith("1000001", john));

                // Saving a refill that was read back updates it in place, and the single result
                // shows no second row was added.
                stored.last_submit_date = submitted.AddDays(30);
                Assert.True(refills.Save(stored).Result);
                Assert.Equal(submitted.AddDays(30), refills.GetRefillsFor(jane).Single().last_submit_date);

                Assert.True(refills.Delete(stored).Result);
                Assert.Empty(refills.GetRefillsFor(jane));
            }
        }

        [Fact]
        public void MigrationChecksFindTheMissingTableAndColumn()
        {
            using (var dir = new TempDir())
            using (var db = TestData.Database(dir))
            {
                // A fresh database has Profiles without patient_auth_code and no Refills table,
                // which are exactly the two conditions these checks report.
                var meta = new DbMetaDataRepository(db, new TestLogger());
                Assert.True(meta.TableExists("Profiles"));
                Assert.False(meta.TableExists("Refills"));
                Assert.True(meta.ColumnExistsIn("Profiles", "userName"));
                Assert.False(meta.ColumnExistsIn("Profiles", "patient_auth_code"));

                // the app's MigrateDatabase steps
                new RefillRepository(db, new TestLogger()).CreateTable();
                new ProfileRepository(db, new TestLogger()).AddPatientAuthColumn();

                // After the two migration calls both checks flip to true. The same meta instance
                // is reused, so the answers are read live from the database.
                Assert.True(meta.TableExists("Refills"));
                Assert.True(meta.ColumnExistsIn("Profiles", "patient_auth_code"));
            }
        }

        [Fact]
        public void RemindersAreKeptInTheirFile()
        {
            using (var dir = new TempDir())
            {
                // Filename is set before ReminderRepository.i is first read here, so the shared
                // instance works on this empty temp file.
                ReminderRepository.Filename = dir.File("reminders.json");
                var repo = ReminderRepository.i;
                Assert.Empty(repo.List());

                // Retrieve with an unknown id gives a new Reminder instead of null. Put stores it
                // and writes it out, and GetReminderWithId then returns that very object.
                var reminder = repo.Retrieve("r1");
                reminder.Title = "Lisinopril";
                reminder.Schedule.Add(new DoseReminder { Hour = 8, Minute = 30 });
                reminder.Refill.DosesPerRefill = 60;
                reminder.Refill.DosesPerDay = 2;
                repo.Put(reminder);

                Assert.Same(reminder, repo.GetReminderWithId("r1"));
                // With 60 doses per refill at 2 per day, NextRefill is expected 30 days from
                // today. NextDose takes its hour from the single 8:30 schedule entry.
                Assert.Equal(DateTime.Today.AddDays(30), reminder.NextRefill);
                Assert.Equal(8, reminder.NextDose.Hour);

                // what the repository reads back at the next start
                var stored = JSON.Instance.ToObject<ReminderListDTO>(File.ReadAllText(ReminderRepository.Filename)).reminders.Single();
                Assert.Equal("Lisinopril", stored.Title);
                Assert.Equal(30, stored.Schedule.Single().Minute);
                Assert.True(stored.Schedule.Single().IsEnabled);
                Assert.Equal(reminder.NextRefill, stored.NextRefill);
                Assert.Equal("1 time, Daily", stored.Frequency);
            }
        }

        [Fact]
        public void ANewReminderHasANextRefill()
        {
            // every reminder's NextRefill is read when alarms are set
            Assert.Equal(DateTime.Today.AddDays(30), new Reminder().NextRefill);
        }

        [Fact]
        public void HealthLogEntriesAndCyclesAreFoundAndSaved()
        {
            using (var dir = new TempDir())
            {
                // HealthLogRepository keeps its file in the Personal folder, which is $HOME/Documents here
                var home = Environment.GetEnvironmentVariable("HOME");
                // Documents is created under the temp folder, and HOME is pointed there before
                // HealthLogRepository.Filename or i is touched, so the log file lands in the temp
                // folder. The finally block restores HOME for the rest of the run.
                Directory.CreateDirectory(dir.File("Documents"));
                Environment.SetEnvironmentVariable("HOME", dir.Path);
                try
                {
                    // Times are milliseconds in Java style. The second cycle's StopTime of 0 marks
                    // a cycle still running, which is why GetLastStopTime is expected to give 900
                    // from the first cycle while GetLastStartTime gives 2000.
                    File.WriteAllText(HealthLogRepository.Filename, "{\"Entries\":[{\"Time\":1000,\"Mood\":\"Good\",\"Notes\":\"\",\"Symptoms\":[]}]," +
                        "\"Cycles\":[{\"StartTime\":500,\"StopTime\":900},{\"StartTime\":2000,\"StopTime\":0}]}");
                    var repo = HealthLogRepository.i;
                    Assert.Equal("Good", repo.FindEntryWithTime(1000).Mood);
                    Assert.Null(repo.FindEntryWithTime(1001));
                    Assert.Equal(2000, repo.GetLastCycle().StartTime);
                    Assert.Equal(2000, repo.GetLastStartTime());
                    Assert.Equal(900, repo.GetLastStopTime());
                    // CyclesBetween is expected to keep the cycles reaching into the window. For
                    // 1000 to 1500, the first cycle ended at 900 and the second starts at 2000, so
                    // none match. For 800 to 2500, the first overlaps from 800 to 900 and the open
                    // one starts at 2000.
                    Assert.Empty(repo.CyclesBetween(1000L.FromJavaTimeInMillis(), 1500L.FromJavaTimeInMillis()));
                    Assert.Equal(new long[] { 500, 2000 }, repo.CyclesBetween(800L.FromJavaTimeInMillis(), 2500L.FromJavaTimeInMillis()).Select(c => c.StartTime));

                    // HasLogForTime is true at once, but the file may not hold the new entry yet,
                    // so the file is polled until both entries are in it.
                    repo.Save(new HealthLogEntry { Time = 3000, Mood = "Tired", Symptoms = new List<Symptom> { new Symptom("Headache", "Mild") } });
                    Assert.True(repo.HasLogForTime(3000));
                    var saved = WaitFor(() => JSON.Instance.ToObject<HealthLog>(File.ReadAllText(HealthLogRepository.Filename)),
                        log => log.Entries.Count == 2);
                    Assert.Equal("Headache", saved.Entries.Single(e => e.Time == 3000).Symptoms.Single().Name);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("HOME", home);
                }
            }
        }

        /// <summary>
        /// WaitFor calls read every 50 ms until done accepts the value. On retry 100, about five
        /// seconds in, it returns whatever it read, and an exception there is no longer caught, so
        /// it fails the test.
        /// </summary>
        private static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    var value = read();
                    if (done(value) || i == 100) return value;
                }
                catch (Exception) when (i < 100)
                {
                    // the file is being written
                }
                Thread.Sleep(50);
            }
        }
    }
}
