/*
 * Edits the health log for one day and lets the user mark that day as the start or end of a cycle.
 * The day arrives as a millisecond time in an intent extra. The matching log entry, or a new empty
 * one, is shared by both fragments and saved when the activity pauses. The start and stop buttons
 * change the repository's cycle list, and their visibility is recomputed from the cycle times
 * after each press; going back returns the same time to the caller.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Mindscape.Raygun4Net;
using RalsaNexBusiness.CycleTracker;
using AldeNix.Core;
using AldeNix.Mixpanel;
using Result = Android.App.Result;

namespace AldeNix.PocketCycleTracker
{
	[Activity (Label = "TrackerDetailsActivity", Theme = "@style/Soft", WindowSoftInputMode = SoftInput.StateHidden)]
	public class TrackerDetailsActivity : FragmentActivity
	{
		private const string EXTRA_TIME = "time";

		private GeneralTrackerFragment generalFragment;
		private SymptomsTrackerFragment symptomsFragment;

		private HealthLogRepository repo;
		private HealthLogEntry entry;

		private long time;
		private Cycle mostRecentCycle;

		private Button startButton;
		private Button stopButton;
		private TextView selectedDate;

		/// <summary>
		/// CreateIntent and GetTime share the EXTRA_TIME key; a missing extra reads as 0.
		/// </summary>
		public static Intent CreateIntent (Context context, long time)
		{
			var intent = new Intent (context, typeof(TrackerDetailsActivity));
			intent.PutExtra (EXTRA_TIME, time);
			return intent;
		}

		public static long GetTime (Intent data)
		{
			return data.GetLongExtra (EXTRA_TIME, 0);
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.MainActivityTrackerDetails);

			FindFields ();

			repo = HealthLogRepository.i;
			mostRecentCycle = repo.GetLastCycle ();

			time = Intent.GetLongExtra (EXTRA_TIME, 0);
			// Both fragments get the same entry object, so edits from either are covered by the
			// single Save in OnPause.
			entry = repo.FindEntryWithTime (time) ?? new HealthLogEntry { Time = time, Symptoms = new List<Symptom> () };
			generalFragment.LogEntry = entry;
			symptomsFragment.LogEntry = entry;

			selectedDate.Text = DateFormat.GetDateFormat (this).Format (new Java.Util.Date (time));

			SetupStartButton ();
			SetupStopButton ();
		}

		private void FindFields ()
		{
			generalFragment = (GeneralTrackerFragment)SupportFragmentManager.FindFragmentById (Resource.Id.generalFragment);
			symptomsFragment = (SymptomsTrackerFragment)SupportFragmentManager.FindFragmentById (Resource.Id.symptomsFragment);
			startButton = FindViewById<Button> (Resource.Id.start_button);
			stopButton = FindViewById<Button> (Resource.Id.stop_button);
			selectedDate = FindViewById<TextView> (Resource.Id.selectedDate);
		}

		private void SetupStartButton ()
		{
			startButton.Visibility = ShouldShowStartButton () ? ViewStates.Visible : ViewStates.Gone;
			// There are three cases. With no cycle yet, a new one is added. An open cycle
			// (StopTime 0) has its start moved to this day. A closed cycle leads to a new cycle
			// that starts on this day.
			startButton.Click += (s, e) => {
				if (mostRecentCycle == null)
				{
					mostRecentCycle = new Cycle();
					repo.CycleList().Add(mostRecentCycle);
				}
				if (mostRecentCycle.StopTime == 0)
				{
					mostRecentCycle.StartTime = time;
				}
				else
				{
					mostRecentCycle = new Cycle { StartTime = time };
					repo.CycleList().Add(mostRecentCycle);
				}
				ShowCycleButtons ();
			};
		}

		private bool ShouldShowStartButton ()
		{
			// Start is offered when there is no cycle, or when this day is on or after the last
			// stop time: with the last stop at 1000, a time of 1000 shows it.
			return mostRecentCycle == null || time >= repo.GetLastStopTime ();
		}

		private void SetupStopButton ()
		{
			stopButton.Visibility = ShouldShowStopButton () ? ViewStates.Visible : ViewStates.Gone;
			stopButton.Click += (s, e) => {
				mostRecentCycle.StopTime = time;
				ShowCycleButtons ();
			};
		}

		private void ShowCycleButtons ()
		{
			startButton.Visibility = ShouldShowStartButton () ? ViewStates.Visible : ViewStates.Gone;
			stopButton.Visibility = ShouldShowStopButton () ? ViewStates.Visible : ViewStates.Gone;
		}

		private bool ShouldShowStopButton ()
		{
			// Stop is offered once any cycle exists and this day is on or after the last start
			// time.
			return repo.CycleList ().Count != 0 && time >= repo.GetLastStartTime ();
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			repo.Save (entry);
		}

		public override void OnBackPressed ()
		{
			// Finishes with Ok and the time this activity was opened with, so the caller can tell
			// which day was edited.
			var returnIntent = new Intent ();
			returnIntent.PutExtra (EXTRA_TIME, Intent.GetLongExtra (EXTRA_TIME, 0));
			SetResult (Result.Ok, returnIntent);
			Finish ();
		}
	}
}
