/*
 * UI tests for medication reminders that check three things together: the list views,
 * reminders.json in the app's data directory, and the alarms the host holds. Every test first
 * clears the repository's static singleton, either directly or through BootToList, so the next use
 * reads the file again and no reminders carry over in memory from an earlier test. Expected alarm
 * times are worked out from the current clock with NextAt and NextDose. Alarms are matched by
 * their action and by the reminder id carried in the intent type.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Android.Host;
using Android.Widget;
using RalsaNexBusiness.Repositories;
using Xunit;

namespace AppTests
{
    public class RemindersTests
    {
        /// <summary>
        /// These are the two broadcast actions. ReminderAlarms labels an alarm Dose if its text
        /// contains this action, and Refill otherwise.
        /// </summary>
        const string Dose = "com.elvetec.reminders.dose_reminder", Refill = "com.elvetec.reminders.refill_reminder";

        /// <summary>
        /// This property hides System.IO.File inside the class, which is why the file reads and
        /// writes below spell out System.IO.File.
        /// </summary>
        static string File => Path.Combine(AndroidHost.DataDir, "reminders.json");

        /// <summary>A new process: the repository singleton reads reminders.json again, as after a phone restart.</summary>
        static void NewProcess() =>
            typeof(ReminderRepository).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>
        /// Clears the repository singleton, boots home, opens the reminder list and checks that it
        /// is on top.
        /// </summary>
        static void BootToList()
        {
            NewProcess();
            Phone.BootHome();
            AndroidHost.Tap("pocketHomeRemindersButton");
            Assert.Equal("ReminderActivity", Phone.Top);
        }

        /// <summary>
        /// Text is read on the UI thread. Every TextView in the row counts, which includes
        /// subclasses such as buttons, in tree order. Unlike RefillTests.RowsOf, hidden and empty
        /// texts are kept, so an empty title still takes column 0.
        /// </summary>
        static string[][] Rows(string id) => AndroidHost.Rows((AdapterView)AndroidHost.FindView(id))
            .Select(r => AndroidHost.RunOnUi(() => AndroidHost.Walk(r).OfType<TextView>().Select(t => t.Text).ToArray())).ToArray();

        /// <summary>The reminder alarms as "ACTION ID at TIME".</summary>
        static string[] ReminderAlarms() => AndroidHost.Alarms.Where(a => a.ToString().Contains("com.elvetec.reminders."))
            .Select(a => (a.ToString().Contains(Dose) ? Dose : Refill) + " " + a.ToString().Split("type=")[1].Split(' ')[0] + " at " + a.TriggerTime.ToString("yyyy-MM-dd HH:mm")).ToArray();

        /// <summary>
        /// Parses the file from disk on each call and throws if the file or its reminders property
        /// is missing. Entries keep the order in which they were stored.
        /// </summary>
        static JsonElement[] Stored() => JsonDocument.Parse(System.IO.File.ReadAllText(File)).RootElement.GetProperty("reminders").EnumerateArray().ToArray();

        /// <summary>
        /// Gives today at hour:minute if that time is still ahead, and tomorrow otherwise. At
        /// 10:00, NextAt(8, 0) is tomorrow at 08:00 and NextAt(20, 15) is today at 20:15. A time
        /// equal to now counts as passed.
        /// </summary>
        static DateTime NextAt(int hour, int minute)
        {
            var t = DateTime.Today.AddHours(hour).AddMinutes(minute);
            return t > DateTime.Now ? t : t.AddDays(1);
        }

        /// <summary>The next of the dose times, as the alarms show it.</summary>
        static string NextDose(params (int h, int m)[] doses) => doses.Select(d => NextAt(d.h, d.m)).Min().ToString("yyyy-MM-dd HH:mm");

        /// <summary>On the list: Add, a title, dose times through the time picker, Save.</summary>
        static void AddReminder(string title, params (int h, int m)[] doses)
        {
            // The refill fields are left as they are, so the defaults decide the refill alarm.
            AndroidHost.Tap("add_button");
            AndroidHost.Type("reminder_title", title);
            foreach (var d in doses)
            {
                AndroidHost.Tap("add_dose_button");
                AndroidHost.DialogTime(d.h, d.m);
            }
            AndroidHost.Tap("save_button");
            // Save must bring the list back to the top.
            Assert.Equal("ReminderActivity", Phone.Top);
        }

        [Fact]
        public void TheListShowsEachReminderWithItsScheduleNextDoseAndNextRefill()
        {
            // The file is written after boot but before the list is opened, so the list shows
            // these two entries.
            NewProcess();
            Phone.BootHome();
            // A dose two hours from now may fall on the next day. Comparing against
            // NextAt(dose.Hour, dose.Minute) covers both cases.
            var dose = DateTime.Now.AddHours(2);
            // StartedOn is Unix milliseconds of local midnight today. The second entry starts
            // three days earlier, at 86400000 ms per day.
            var today = new DateTimeOffset(DateTime.Today).ToUnixTimeMilliseconds();
            System.IO.File.WriteAllText(File, "{\"reminders\":[" +
                "{\"Title\":\"Aspirin\",\"Id\":\"a\",\"Schedule\":[{\"Hour\":" + dose.Hour + ",\"Minute\":" + dose.Minute + ",\"IsEnabled\":true}],\"Refill\":{\"DosesPerRefill\":30,\"DosesPerDay\":2,\"StartedOn\":" + today + ",\"Hour\":9,\"Minute\":30}}," +
                "{\"Title\":\"\",\"Id\":\"b\",\"Schedule\":[],\"Refill\":{\"DosesPerRefill\":0,\"DosesPerDay\":1,\"StartedOn\":" + (today - 86400000L * 3) + ",\"Hour\":9,\"Minute\":0}}]}");

            AndroidHost.Tap("nav_reminders");

            Assert.Equal("ReminderActivity", Phone.Top);
            var rows = Rows("android:list");
            // 30 doses per refill at 2 per day last 15 days, so the next refill is today plus 15
            // days at 9:30, and one dose time reads as "1 time, Daily".
            Assert.Equal(new[] { "Aspirin", "1 time, Daily", NextAt(dose.Hour, dose.Minute).ToString("h:mm tt"), DateTime.Today.AddDays(15).AddHours(9.5).ToString("MMM d, h:mm tt") }, rows[0]);
            // An empty schedule and zero doses per refill show Not Set for both the next dose and
            // the next refill.
            Assert.Equal(new[] { "", "No schedule set", "Not Set", "Not Set" }, rows[1]);
            Phone.NoErrors();
        }

        [Fact]
        public void AddingAndEditingAReminderStoresItAndSetsItsAlarms()
        {
            BootToList();
            AndroidHost.Tap("add_button");
            AndroidHost.Type("reminder_title", "Aspirin");
            AndroidHost.Tap("add_dose_button");
            // The first dose is entered as 20:15 and the second as 7:05.
            Assert.Equal("Select Time", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Title);
            AndroidHost.DialogTime(20, 15);
            AndroidHost.Tap("add_dose_button");
            AndroidHost.DialogTime(7, 5);
            AndroidHost.Type("refill_doses_per_refill", "60");
            AndroidHost.Type("refill_doses_per_day", "2");
            AndroidHost.Tap("refill_time");
            AndroidHost.DialogTime(9, 30);
            AndroidHost.Check("vibrate_checkbox");
            AndroidHost.Check("sound_checkbox");
            AndroidHost.Tap("save_button");

            var r = Assert.Single(Stored());
            var id = r.GetProperty("Id").GetString();
            Assert.Equal("Aspirin", r.GetProperty("Title").GetString());
            // The stored schedule comes out sorted by time, 7:05 before 20:15, even though 20:15
            // was entered first. Hours are unpadded and minutes have two digits.
            Assert.Equal("7:05 20:15", string.Join(" ", r.GetProperty("Schedule").EnumerateArray().Select(d => d.GetProperty("Hour") + ":" + d.GetProperty("Minute").GetInt32().ToString("00"))));
            Assert.Equal("60 2 9 30", string.Join(" ", new[] { "DosesPerRefill", "DosesPerDay", "Hour", "Minute" }.Select(p => r.GetProperty("Refill").GetProperty(p).GetInt32())));
            Assert.True(r.GetProperty("ShouldVibrate").GetBoolean());
            Assert.False(string.IsNullOrEmpty(r.GetProperty("NotificationSound").GetString()));
            // 60 doses at 2 per day is 30 days, so the refill alarm falls on today plus 30 days at
            // 09:30.
            var refill = DateTime.Today.AddDays(30).AddHours(9.5).ToString("yyyy-MM-dd HH:mm");
            // There is one dose alarm, for the earliest upcoming dose time, and one refill alarm.
            // Both lists are sorted, so their order does not matter.
            Assert.Equal(new[] { Dose + " " + id + " at " + NextDose((7, 5), (20, 15)), Refill + " " + id + " at " + refill }.OrderBy(x => x), ReminderAlarms().OrderBy(x => x));

            AndroidHost.Pick("android:list", 0);
            // Item 0 of the first dose row's dialog leads to a time picker, which replaces 7:05
            // with 6:00.
            AndroidHost.Pick("dose_list", 0);
            AndroidHost.DialogItem(0);
            AndroidHost.DialogTime(6, 0);
            AndroidHost.Type("reminder_title", "Aspirin 100");
            AndroidHost.Tap("save_button");

            Assert.Equal("Aspirin 100", Assert.Single(Rows("android:list"))[0]);
            Assert.Equal("Aspirin 100", Assert.Single(Stored()).GetProperty("Title").GetString());
            // The dose alarm moves to the new earliest time, while the refill alarm stays where it
            // was.
            Assert.Equal(new[] { Dose + " " + id + " at " + NextDose((6, 0), (20, 15)), Refill + " " + id + " at " + refill }.OrderBy(x => x), ReminderAlarms().OrderBy(x => x));
            Phone.NoErrors();
        }

        [Fact]
        public void AReminderSavedWithoutTitleOrDoseTimeGetsOnlyItsRefillAlarm()
        {
            BootToList();
            // No title and no dose times are given.
            AddReminder("");

            var r = Assert.Single(Stored());
            Assert.Equal("", r.GetProperty("Title").GetString());
            // Only the first three columns are checked, because the fourth depends on the refill
            // defaults.
            Assert.Equal(new[] { "", "No schedule set", "Not Set" }, Assert.Single(Rows("android:list")).Take(3));
            Assert.StartsWith(Refill + " " + r.GetProperty("Id").GetString(), Assert.Single(ReminderAlarms()));
            Phone.NoErrors();
        }

        /// <summary>
        /// Back without Save must leave the file unchanged down to the byte.
        /// </summary>
        [Fact]
        public void BackingOutOfTheDetailsLeavesTheStoredReminderAsItWas()
        {
            BootToList();
            AddReminder("Aspirin", (8, 0));
            var before = System.IO.File.ReadAllText(File);

            AndroidHost.Pick("android:list", 0);
            AndroidHost.Type("reminder_title", "Changed");
            AndroidHost.Back();

            Assert.Equal("ReminderActivity", Phone.Top);
            Assert.Single(Rows("android:list"));
            Assert.Equal(before, System.IO.File.ReadAllText(File));
            Phone.NoErrors();
        }

        [Fact]
        public void DeletingAReminderRemovesItFromTheListTheFileAndTheAlarms()
        {
            BootToList();
            AddReminder("Aspirin", (8, 0));
            AddReminder("Ibuprofen", (9, 0));
            // Stored keeps insertion order, so index 0 is Aspirin, which the first list row opens
            // and deletes.
            var keep = Stored()[1].GetProperty("Id").GetString();
            var gone = Stored()[0].GetProperty("Id").GetString();

            AndroidHost.Pick("android:list", 0);
            AndroidHost.Tap("delete_button");
            Assert.Equal("Delete this reminder?", AndroidHost.DescribeDialog(AndroidHost.OpenDialog).Message);
            AndroidHost.DialogButton("positive");

            Assert.Equal("Ibuprofen", Assert.Single(Rows("android:list"))[0]);
            Assert.Equal(keep, Assert.Single(Stored()).GetProperty("Id").GetString());
            // Two alarms remain, and both belong to the kept reminder: its dose alarm and its
            // refill alarm.
            Assert.All(ReminderAlarms(), a => Assert.Contains(keep, a));
            Assert.Equal(2, ReminderAlarms().Length);

            // An alarm of the deleted reminder already on its way brings nothing and sets nothing.
            var late = new Android.Content.Intent(AndroidHost.Application, typeof(AldeNix.PocketReminders.ReminderReceiver));
            // The id goes in the intent type, as in the alarms the app sets, which ReminderAlarms
            // reads from "type=".
            late.SetAction(Dose);
            late.SetType(gone);
            AndroidHost.SendBroadcast(late);
            AndroidHost.WaitIdle();
            Assert.Empty(AndroidHost.Notifications);
            // The late broadcast adds no new alarm.
            Assert.Equal(2, ReminderAlarms().Length);
            Phone.NoErrors();
        }

        [Theory]
        [InlineData(Dose, "Dose reminder for Aspirin", true)]
        [InlineData(Refill, "Refill reminder for Aspirin", false)]
        public void WhenAnAlarmGoesOffANotificationOpensTheListAndTheNextAlarmIsSet(string kind, string text, bool openTheNotification)
        {
            BootToList();
            AddReminder("Aspirin", (23, 59));
            AndroidHost.Back();
            var alarms = ReminderAlarms();

            // Fires the first host alarm whose text contains the chosen action.
            AndroidHost.FireAlarm(AndroidHost.Alarms.ToList().FindIndex(a => a.ToString().Contains(kind)));

            var n = Assert.Single(AndroidHost.Notifications);
            Assert.Equal("ElveTec", n.Title);
            Assert.Equal(text, n.Text);
            // The alarm list after firing equals the list taken before it, so the fired alarm was
            // replaced by one at the same listed time.
            Assert.Equal(alarms, ReminderAlarms());
            // Opening the notification and going in from home both end on the list, with the
            // notification cleared.
            if (openTheNotification)
                AndroidHost.OpenNotification(0);
            else
                AndroidHost.Tap("pocketHomeRemindersButton");
            Assert.Equal("ReminderActivity", Phone.Top);
            Assert.Empty(AndroidHost.Notifications);
            Phone.NoErrors();
        }

        [Fact]
        public void AtBootEveryStoredReminderHasItsAlarmsSetAgain()
        {
            BootToList();
            AddReminder("Aspirin", (8, 0));
            AddReminder("Ibuprofen", (21, 30), (10, 0));
            var alarms = ReminderAlarms();
            // Four alarms: each of the two reminders gets one alarm for its next dose and one
            // refill alarm.
            Assert.Equal(4, alarms.Length);

            // The new process and the non-fresh boot keep reminders.json but leave no alarms until
            // the boot-completed broadcast sets them again.
            NewProcess();
            Phone.Boot(fresh: false);
            Assert.Empty(ReminderAlarms());
            AndroidHost.SendBroadcast(Android.Content.Intent.ActionBootCompleted);

            Assert.Equal(alarms.OrderBy(x => x), ReminderAlarms().OrderBy(x => x));
            Phone.NoErrors();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ADoseTurnedOffGetsNoAlarm(bool keepSecondOn)
        {
            BootToList();
            AndroidHost.Tap("add_button");
            foreach (var m in new[] { 0, 1 })
            {
                AndroidHost.Tap("add_dose_button");
                // Two doses are made, at 00:00 and 00:01.
                AndroidHost.DialogTime(0, m);
            }
            // Item 1 of a dose's dialog turns that dose off. With keepSecondOn only row 0 is
            // turned off; otherwise both are.
            foreach (var i in keepSecondOn ? new[] { 0 } : new[] { 0, 1 })
            {
                AndroidHost.Pick("dose_list", i);
                AndroidHost.DialogItem(1);
            }
            Assert.EndsWith("(off)", Rows("dose_list")[0][0]);
            AndroidHost.Tap("save_button");

            var id = Assert.Single(Stored()).GetProperty("Id").GetString();
            // The next-dose column shows the remaining dose, or Not Set when both doses are off.
            Assert.Equal(keepSecondOn ? "12:01 AM" : "Not Set", Assert.Single(Rows("android:list"))[2]);
            // With the refill fields left empty, the expected refill alarm is today plus 30 days
            // at midnight.
            var expected = new[] { Refill + " " + id + " at " + DateTime.Today.AddDays(30).ToString("yyyy-MM-dd HH:mm") }.ToList();
            if (keepSecondOn)
                expected.Add(Dose + " " + id + " at " + NextDose((0, 1)));
            Assert.Equal(expected.OrderBy(x => x), ReminderAlarms().OrderBy(x => x));
            Phone.NoErrors();
        }
    }
}
