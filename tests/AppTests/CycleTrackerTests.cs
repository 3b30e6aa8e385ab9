/*
 * Drives the cycle tracker screen through the host's UI calls and checks what it leaves in
 * health_logs.json in the app's data folder. Each test writes the log file or leaves none, clears
 * the repository singleton through reflection so the file is read again, opens the tracker from
 * the drawer, acts, then leaves with Back, after which the file is expected to hold the result.
 * Stored and Cycles read the file back, and Cycles turns each cycle into whole days before today,
 * so expectations do not depend on the date.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Android.Host;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.CycleTracker;
using Xunit;

namespace AppTests
{
    public class CycleTrackerTests
    {
        /// <summary>
        /// Milliseconds in one day; Cycles divides stored times by it to get whole days before
        /// today.
        /// </summary>
        const long Day = 86400000L;

        /// <summary>Today's midnight in Java milliseconds, the time of today's entry.</summary>
        static long Today => new DateTimeOffset(DateTime.Today).ToUnixTimeMilliseconds();

        static string File => Path.Combine(AndroidHost.DataDir, "health_logs.json");

        /// <summary>A new process: the repository singleton reads health_logs.json again.</summary>
        static void NewProcess() =>
            typeof(HealthLogRepository).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>Home, with health_logs.json holding the given log (none: no file), then the drawer's tracker item.</summary>
        static void OpenTracker(string log = null)
        {
            // BootHome boots with fresh set, so the log is written into a data folder with no
            // earlier log; with log null no file is written at all.
            Phone.BootHome();
            if (log != null)
                System.IO.File.WriteAllText(File, log);
            // Must come after the write: clearing the singleton makes the next use read the file
            // just written instead of state loaded during boot.
            NewProcess();
            AndroidHost.Tap("nav_cycle_tracker");
            Assert.Equal("TrackerDetailsActivity", Phone.Top);
        }

        static JsonElement Stored() => JsonDocument.Parse(System.IO.File.ReadAllText(File)).RootElement;

        /// <summary>
        /// A cycle started 3 days ago and still open gives "3-open"; one started 10 and stopped 5
        /// days ago gives "10-5"; StopTime 0 marks an open cycle. Cycles are joined with spaces, so
        /// an empty list gives "".
        /// </summary>
        static string Cycles() => string.Join(" ", Stored().GetProperty("Cycles").EnumerateArray()
            .Select(c => (Today - c.GetProperty("StartTime").GetInt64()) / Day + "-" + (c.GetProperty("StopTime").GetInt64() == 0 ? "open" : ((Today - c.GetProperty("StopTime").GetInt64()) / Day).ToString())));

        static bool Shown(string id) => AndroidHost.RunOnUi(() => AndroidHost.FindView(id).Visibility == ViewStates.Visible);

        /// <summary>
        /// Each symptom row must hold exactly one TextView, or Single throws.
        /// </summary>
        static string[] Symptoms() => AndroidHost.Rows((AdapterView)AndroidHost.FindView("symptom_list"))
            .Select(r => AndroidHost.RunOnUi(() => AndroidHost.Walk(r).OfType<TextView>().Single().Text)).ToArray();

        [Fact]
        public void TheDrawerOpensTodaysEntryWhichIsSavedOnLeavingAndShownAgain()
        {
            // Today's entry is edited, Back should save it, and after a new process the same entry
            // is shown again and Stop closes the cycle on the same day.
            OpenTracker();
            Assert.Equal(DateTime.Today.ToString("M/d/yyyy"), Phone.Text("selectedDate"));
            AndroidHost.Pick("mood_spinner", 2);
            AndroidHost.Type("notes_text", "slept badly");
            AndroidHost.Pick("symptom_name", 1);
            AndroidHost.Pick("symptom_severity", 2);
            AndroidHost.Tap("add_symptom_button");
            // Before a cycle starts only Start shows; tapping it brings up Stop.
            Assert.True(Shown("start_button"));
            Assert.False(Shown("stop_button"));
            AndroidHost.Tap("start_button");
            Assert.True(Shown("stop_button"));
            AndroidHost.Back();

            Assert.Equal("HomeScreenActivity", Phone.Top);
            // Mood index 2 is expected to be stored as Calm, symptom index 1 as Headache and
            // severity index 2 as Severe.
            var entry = Assert.Single(Stored().GetProperty("Entries").EnumerateArray());
            Assert.Equal(Today, entry.GetProperty("Time").GetInt64());
            Assert.Equal("Calm", entry.GetProperty("Mood").GetString());
            Assert.Equal("slept badly", entry.GetProperty("Notes").GetString());
            var symptom = Assert.Single(entry.GetProperty("Symptoms").EnumerateArray());
            Assert.Equal("Headache Severe", symptom.GetProperty("Name").GetString() + " " + symptom.GetProperty("Severity").GetString());
            Assert.Equal("0-open", Cycles());

            // Clears the singleton and reboots without wiping, so the screen must be rebuilt from
            // the file alone.
            NewProcess();
            Phone.Boot(fresh: false);
            AndroidHost.Tap("nav_cycle_tracker");
            Assert.Equal("Calm", Phone.Text("mood_spinner"));
            Assert.Equal("slept badly", Phone.Text("notes_text"));
            // The list shows each symptom as "Name: Severity", not as the stored fields.
            Assert.Equal(new[] { "Headache: Severe" }, Symptoms());
            AndroidHost.Tap("stop_button");
            AndroidHost.Back();
            // Stop on the day the cycle started sets StopTime to today, giving "0-0".
            Assert.Equal("0-0", Cycles());
            Phone.NoErrors();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnEntryWithNothingInItIsNotKept(bool emptiedOut)
        {
            // false: no file and nothing entered. true: a stored entry for today whose mood, notes
            // and only symptom are all cleared before leaving.
            OpenTracker(emptiedOut
                ? "{\"Entries\":[{\"Time\":" + Today + ",\"Mood\":\"Sad\",\"Notes\":\"tired\",\"Symptoms\":[{\"Id\":\"s1\",\"Name\":\"Acne\",\"Severity\":\"Mild\"}]}],\"Cycles\":[]}"
                : null);
            if (emptiedOut)
            {
                Assert.Equal("Sad", Phone.Text("mood_spinner"));
                Assert.Equal(new[] { "Acne: Mild" }, Symptoms());
                AndroidHost.Pick("mood_spinner", 0);
                AndroidHost.Type("notes_text", "");
                // Picking the symptom row opens a dialog whose positive button removes that
                // symptom.
                AndroidHost.Pick("symptom_list", 0);
                AndroidHost.DialogButton("positive");
                Assert.Empty(Symptoms());
            }
            AndroidHost.Back();

            // Either way Back must keep no entry, and with no cycles Cycles gives "".
            Assert.Empty(Stored().GetProperty("Entries").EnumerateArray());
            Assert.Equal("", Cycles());
            Phone.NoErrors();
        }

        [Theory]
        // an open cycle started 3 days ago: Stop ends it today
        [InlineData(3, -1, true, true, "stop_button", "3-0")]
        // a cycle ended 5 days ago: Start begins a new one today
        [InlineData(10, 5, true, true, "start_button", "10-5 0-open")]
        // a cycle started tomorrow (a later day was recorded): Stop is not offered today
        [InlineData(-1, -1, true, false, "start_button", "0-open")]
        public void StartAndStopBeginAndEndACycle(int startedDaysAgo, int stoppedDaysAgo, bool start, bool stop, string tap, string cycles)
        {
            // A negative stoppedDaysAgo means an open cycle, stored as StopTime 0; startedDaysAgo
            // -1 puts the start tomorrow.
            var stopTime = stoppedDaysAgo < 0 ? 0 : Today - stoppedDaysAgo * Day;
            OpenTracker("{\"Entries\":[],\"Cycles\":[{\"StartTime\":" + (Today - startedDaysAgo * Day) + ",\"StopTime\":" + stopTime + "}]}");
            // The first two rows expect both buttons shown; with a start tomorrow Stop is hidden.
            Assert.Equal(start, Shown("start_button"));
            Assert.Equal(stop, Shown("stop_button"));

            AndroidHost.Tap(tap);
            AndroidHost.Back();

            // In the third row the expected string holds only one cycle, so the one starting
            // tomorrow is not kept beside the new one.
            Assert.Equal(cycles, Cycles());
            Phone.NoErrors();
        }
    }
}
