using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.CycleTracker;

namespace AldeNix.PocketCycleTracker
{
	/// <summary>
	/// The general part of a day's entry on the tracker's details screen: the mood and the notes.
	/// Changes go straight into the entry, which the activity saves when it is left.
	/// </summary>
	public class GeneralTrackerFragment : Android.Support.V4.App.Fragment
	{
		private const string NO_MOOD = "Not set";
		private static readonly string[] MOODS = { NO_MOOD, "Happy", "Calm", "Energetic", "Tired", "Sad", "Irritable", "Anxious" };

		private HealthLogEntry entry;
		private List<string> moods;
		private Spinner moodSpinner;
		private EditText notesText;
		private bool binding;

		public GeneralTrackerFragment ()
		{
		}

		public HealthLogEntry LogEntry {
			get { return entry; }
			set {
				entry = value;
				Bind ();
			}
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var root = inflater.Inflate (Resource.Layout.fragment_tracker_general, container, false);
			moodSpinner = root.FindViewById<Spinner> (Resource.Id.mood_spinner);
			notesText = root.FindViewById<EditText> (Resource.Id.notes_text);

			moods = new List<string> (MOODS);
			SetMoodChoices ();
			moodSpinner.ItemSelected += (s, e) => {
				if (entry != null && !binding)
					entry.Mood = e.Position <= 0 ? null : moods [e.Position];
			};
			notesText.TextChanged += (s, e) => {
				if (entry != null && !binding)
					entry.Notes = notesText.Text;
			};

			Bind ();
			return root;
		}

		private void SetMoodChoices ()
		{
			var adapter = new ArrayAdapter<string> (Activity, Android.Resource.Layout.SimpleSpinnerItem, moods);
			adapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);
			moodSpinner.Adapter = adapter;
		}

		private void Bind ()
		{
			if (entry == null || moodSpinner == null)
				return;

			binding = true;
			// A mood saved under a name this list lacks is kept as a choice of its own.
			if (!string.IsNullOrEmpty (entry.Mood) && !moods.Contains (entry.Mood)) {
				moods.Add (entry.Mood);
				SetMoodChoices ();
			}
			moodSpinner.SetSelection (string.IsNullOrEmpty (entry.Mood) ? 0 : moods.IndexOf (entry.Mood));
			notesText.Text = entry.Notes ?? string.Empty;
			binding = false;
		}
	}
}
