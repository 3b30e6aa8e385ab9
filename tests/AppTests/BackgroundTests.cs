/*
 * Drives the app end to end through the Phone and AndroidHost helpers, then checks what it left
 * behind: the saved company file, the screen on top, view texts and colours, notifications,
 * toasts, alarms and the requests the backend received. Backend data is changed only inside a
 * using of EditBackend, which writes the file back on dispose, so the next test sees the data
 * unchanged even when an assertion throws. GCMPushSubscriber.Instance is static and outlives a
 * test, so the tests that need a fresh push registration set it to null first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;
using AldeNix.PocketMessaging.GCM;
using AldeNix.PocketMessaging.GCM.GcmSharp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppTests
{
    /// <summary>Background jobs: the company and message sync (at start, by alarm, on request), the messages screens,
    /// push notifications and the device id, against the backend stand-in.</summary>
    public class BackgroundTests
    {
        /// <summary>
        /// The exact toast texts that Settings' refresh can show; TakeToasts output is compared for
        /// equality, so any change of wording in the app fails these tests.
        /// </summary>
        const string UpToDate = "Everything is up to date.", Updated = "Pharmacy details updated.", Failed = "The update failed. Please try again later.";
        /// <summary>
        /// ARGB text that Background reads back from a view; the tests expect RedColor (red 1,
        /// green 0, blue 0) to end up as this value.
        /// </summary>
        const string Red = "#FFFF0000";

        [Fact]
        public void SyncAtStartSavesANewerCompanyRepaintsHomeAndNotifiesNewMessages()
        {
            // The first boot happens before any edit, so its sync sees the original data; only the
            // second boot, with fresh: false, can find version 2 and the two added messages.
            Phone.BootHome();
            // Nested usings dispose in reverse order, so messages.json is restored first and
            // company.json last, both also on a failed assertion.
            using (EditBackend("company.json", c => { c["version"] = 2; c["custom_colors"]["refill_color"] = RedColor(); }))
            using (EditBackend("messages.json", m => AddMessages(m, "Older", "Newer")))
            {
                Phone.Boot(fresh: false);
                Assert.Equal(2, (int)StoredCompany()["version"]);
                Assert.Equal(Red, Background("pocketHomeRefillButton"));
                // Assert.Single fails on zero or several notifications, so both new messages must
                // come out as one summary notification.
                var note = Assert.Single(AndroidHost.Notifications);
                Assert.Equal("You have 2 new messages", note.Text);

                AndroidHost.OpenNotification(0);
                Assert.Equal("MessagesActivity", Phone.Top);
                // AddMessages gives Newer a send_date one minute after Older, so newest-first
                // order puts it on top.
                Assert.Equal(new[] { "Newer", "Older" }, Subjects());
            }
            Phone.NoErrors();
        }

        [Fact]
        public void TheSyncAlarmIsSetForThirtyMinutesAndFiringItSyncsAgain()
        {
            Phone.BootHome();
            var alarm = Assert.Single(SyncAlarms());
            // A window of 29 to 31 minutes allows for the time between the app setting the alarm
            // and this check.
            Assert.InRange(alarm.TriggerTime, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(31));
            using (EditBackend("company.json", c => { c["version"] = 2; c["custom_colors"]["refill_color"] = RedColor(); }))
            {
                // FireAlarm takes a position in AndroidHost.Alarms, so the position of the sync
                // alarm is looked up first.
                AndroidHost.FireAlarm(AndroidHost.Alarms.ToList().IndexOf(alarm));
                Assert.Equal(2, (int)StoredCompany()["version"]);
                // Home stays in front, so only its OnSyncResult can repaint it.
                Assert.Equal("HomeScreenActivity", Phone.Top);
                Assert.Equal(Red, Background("pocketHomeRefillButton"));
                // After firing, exactly one sync alarm must still be set: the sync sets it again
                // without adding a second one.
                Assert.Single(SyncAlarms());
            }
            Phone.NoErrors();
        }

        /// <summary>Settings' refresh toasts the result; a company whose download fails ("01" answers the version
        /// check but is no company id) is neither saved nor reported as a success.</summary>
        [Theory]
        [InlineData(1, null, UpToDate, 1)]
        [InlineData(2, null, Updated, 2)]
        [InlineData(2, "01", Failed, 1)]
        public void SettingsRefreshToastsTheSyncResult(int version, string id, string toast, int stored)
        {
            Phone.BootHome();
            AndroidHost.Tap("navBarSettings");
            // Rows traced: version 1 leaves the stored version at 1 with UpToDate; version 2
            // stores 2 with Updated; version 2 with id "01" gives Failed and keeps 1.
            using (EditBackend("company.json", c => { c["version"] = version; if (id != null) c["id"] = id; }))
            {
                // Drops the toasts shown so far, so only the one caused by the refresh tap is
                // compared.
                AndroidHost.TakeToasts();
                AndroidHost.Tap("txtRefresh");
                Assert.Equal(new[] { toast }, AndroidHost.TakeToasts());
                Assert.Equal(stored, (int)StoredCompany()["version"]);
            }
            Phone.NoErrors();
        }

        [Fact]
        public void PreferredLocationRefreshListsTheDownloadedPharmacies()
        {
            Phone.BootHome();
            AndroidHost.Tap("navBarSettings");
            AndroidHost.Tap("txtPickupLocation");
            Assert.Equal("SelectPreferredLocationActivity", Phone.Top);
            using (EditBackend("company.json", c =>
            {
                c["version"] = 2;
                // Copies the first pharmacy so the new entry has every field the first one has,
                // with only its location id and display name changed.
                var added = (JObject)c["pharmacies"][0].DeepClone();
                added["location_id"] = "005";
                added["display_name"] = "Refreshed Pharmacy";
                ((JArray)c["pharmacies"]).Add(added);
            }))
            {
                AndroidHost.Tap("change_location_refresh");
                // The spinner must be hidden once the tap returns, which shows that the refresh
                // has finished.
                Assert.NotEqual(ViewStates.Visible, AndroidHost.FindView("progress_refreshing").Visibility);
                Assert.Contains(Rows("location_list"), r => Texts(r).Contains("Refreshed Pharmacy"));
            }
            Phone.NoErrors();
        }

        [Fact]
        public void MessagesShowNewestFirstOpenWholeAndStayDeleted()
        {
            Phone.BootHome();
            AndroidHost.Tap("mi_messages");
            Assert.Empty(Subjects());
            using (EditBackend("messages.json", m => AddMessages(m, "First", "Second", "Third")))
            {
                AndroidHost.Tap("message_list_refresher");
                // The refresher's description must no longer contain "(refreshing)", so the pull
                // indicator was turned off.
                Assert.DoesNotContain("(refreshing)", AndroidHost.Describe(AndroidHost.FindView("message_list_refresher")));
                // A refresh started from the messages screen adds no notification, unlike the sync
                // at start.
                Assert.Empty(AndroidHost.Notifications);
                Assert.Equal(new[] { "Third", "Second", "First" }, Subjects());

                // In newest-first order, index 1 is "Second".
                AndroidHost.Tap(Rows("lv_messages")[1]);
                Assert.Equal("MessageDetailsActivity", Phone.Top);
                Assert.Equal("Second", Phone.Text("tv_messageSubject"));
                Assert.Equal("Body of Second", Phone.Text("tv_messageContent"));
                AndroidHost.Back();

                // Taps the row's "selected" child, not the row, so the row is marked instead of
                // opened; delete then removes "Third".
                AndroidHost.Tap(Rows("lv_messages")[0].FindViewById(AndroidHost.IdOf("selected")));
                AndroidHost.Tap("imgbtn_delete");
                Assert.Equal(new[] { "Second", "First" }, Subjects());
                AndroidHost.Tap(Rows("lv_messages")[0]);
                Assert.Equal("Second", Phone.Text("tv_messageSubject"));
                AndroidHost.Back();
                Assert.Equal(new[] { "Second", "First" }, Subjects());
            }
            // Leaving the screen and opening it again still lists two messages, so the deletion
            // lasts beyond one screen.
            AndroidHost.Back();
            AndroidHost.Tap("mi_messages");
            Assert.Equal(new[] { "Second", "First" }, Subjects());
            Phone.NoErrors();
        }

        [Fact]
        public void AppSubscribesForPushAndAPushShowsANotificationThatOpensHome()
        {
            // The subscriber is static; without this reset an instance left by an earlier test
            // would carry over.
            GCMPushSubscriber.Instance = null; // a new process on a phone
            Phone.BootHome();
            var token = AndroidHost.Application.GetSharedPreferences("com.google.android.gcm", FileCreationMode.Private).GetString("regId", "");
            Assert.NotEqual("", token);
            // Last, because the backend's request log is shared and may also hold posts from
            // earlier boots.
            var post = Phone.Backend.Received.Last(r => r.Method == "POST" && r.Body.Contains(token));
            Assert.Equal("/push_subscriber", post.Path);
            var body = JObject.Parse(post.Body);
            Assert.Equal("DemoCo", (string)body["company_name"]);
            Assert.Equal("gcm", (string)body["protocol"]);
            Assert.True(GCMRegistrar.IsRegisteredOnServer(AndroidHost.Application));

            // Leaving home first means that opening the notification has to navigate back to
            // HomeScreenActivity.
            AndroidHost.Tap("navBarSettings");
            GCMRegistrar.DeliverMessage(null, new Dictionary<string, string> { ["some_data"] = "hello" });
            // Waits until the delivered push has been handled before the notification is checked.
            AndroidHost.WaitIdle();
            var note = Assert.Single(AndroidHost.Notifications);
            Assert.Equal("RalsaNex", note.Title);
            AndroidHost.OpenNotification(0);
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void TheDeviceIdIsSentWithTheDevicesUuid()
        {
            Phone.BootHome();
            var uuid = AndroidHost.Application.GetSharedPreferences("preferences", FileCreationMode.Private).GetString("uuid", "");
            Assert.NotEqual("", uuid);
            // Exactly one PUT may go to this device's path.
            var put = Assert.Single(Phone.Backend.Received, r => r.Method == "PUT" && r.Path == "/companies/DemoCo/device_ids/" + uuid);
            var body = JObject.Parse(put.Body);
            Assert.Equal("com.ralsanex.aldenix", (string)body["bundle_id"]);
            Assert.Equal("android", (string)body["platform"]);
            Phone.NoErrors();
        }

        [Fact]
        public void WithTheBackendUnreachableSyncsReportFailure()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped again, so nothing
            // listens on the URL built from that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            // The old value is restored in finally, so this change does not outlast the test.
            var saved = Environment.GetEnvironmentVariable("RALSANEX_BASE_URL");
            try
            {
                GCMPushSubscriber.Instance = null;
                Environment.SetEnvironmentVariable("RALSANEX_BASE_URL", closed);
                // This boot uses its own data directory under the temp path, named with the
                // process id, so it starts without the stored data of the other tests.
                AndroidHost.Boot(typeof(AldeNix.RalsaNexApplication).Assembly, Path.Combine(Path.GetTempPath(), "ralsanex-i9-offline-" + Environment.ProcessId), true);
                AndroidHost.Tap("btnAccept");
                AndroidHost.Pick("location_list", 0);
                AndroidHost.Tap("navBarSettings");
                AndroidHost.TakeToasts();
                AndroidHost.Tap("txtRefresh");
                Assert.Equal(new[] { Failed }, AndroidHost.TakeToasts());

                AndroidHost.Tap("mi_messages");
                AndroidHost.Tap("message_list_refresher");
                Assert.DoesNotContain("(refreshing)", AndroidHost.Describe(AndroidHost.FindView("message_list_refresher")));
                Assert.Empty(Subjects());
                // Even after a failed sync, exactly one sync alarm is set.
                Assert.Single(SyncAlarms());
                // The subscription POST could not reach the backend, so the device must not count
                // as registered on the server.
                Assert.False(GCMRegistrar.IsRegisteredOnServer(AndroidHost.Application));
                Phone.NoErrors();
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALSANEX_BASE_URL", saved);
                // Reset again so the next test registers anew against the reachable backend.
                GCMPushSubscriber.Instance = null;
            }
        }

        // ---- helpers ----

        /// <summary>Changes a data file of the shared backend until disposed.</summary>
        static IDisposable EditBackend(string file, Action<JObject> edit)
        {
            var path = Path.Combine(Phone.Backend.DataDir, file);
            // Keeps the exact original text, so the restore writes back the same bytes instead of
            // re-serialized JSON.
            var original = File.ReadAllText(path);
            var json = JObject.Parse(original);
            edit(json);
            File.WriteAllText(path, json.ToString());
            return new Restore(() => File.WriteAllText(path, original));
        }

        sealed class Restore : IDisposable
        {
            readonly Action undo;
            public Restore(Action undo) { this.undo = undo; }
            /// <summary>
            /// Each call writes the original again; a second Dispose only rewrites the same text.
            /// </summary>
            public void Dispose() => undo();
        }

        static JObject RedColor() => new JObject { ["red"] = 1.0, ["green"] = 0.0, ["blue"] = 0.0 };

        /// <summary>Messages sent after the app's first sync, a minute apart in the given order.</summary>
        static void AddMessages(JObject messages, params string[] subjects)
        {
            // Message i gets send_date now plus i+1 minutes, so First, Second and Third come out
            // at +1, +2 and +3 minutes, all later than any earlier sync.
            for (int i = 0; i < subjects.Length; i++)
                ((JArray)messages["messages"]).Add(new JObject
                {
                    ["sender"] = "Demo Pharmacy", ["subject"] = subjects[i], ["content"] = "Body of " + subjects[i],
                    ["send_date"] = DateTime.UtcNow.AddMinutes(i + 1).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                });
        }

        static JObject StoredCompany() => JObject.Parse(File.ReadAllText(Path.Combine(AndroidHost.DataDir, "company.json")));

        /// <summary>
        /// Sync alarms are recognised by their action text in the record's ToString; other alarms
        /// are left out.
        /// </summary>
        static List<AlarmRecord> SyncAlarms() => AndroidHost.Alarms.Where(a => a.ToString().Contains("com.elvetec.sync.SYNC_ALARM")).ToList();

        static IReadOnlyList<View> Rows(string list) => AndroidHost.Rows((AdapterView)AndroidHost.FindView(list));

        static IEnumerable<string> Texts(View row) => AndroidHost.Walk(row).Select(AndroidHost.TextOf).Where(t => t != null);

        /// <summary>
        /// Reads the subject text of each row of lv_messages, top to bottom.
        /// </summary>
        static string[] Subjects() => Rows("lv_messages").Select(r => AndroidHost.TextOf(r.FindViewById(AndroidHost.IdOf("subject")))).ToArray();

        /// <summary>The colour a view was painted with (the host keeps it with the view's background).</summary>
        static string Background(string id) => (string)typeof(View).GetField("DrawableName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AndroidHost.FindView(id));
    }
}
