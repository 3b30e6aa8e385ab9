/*
 * Two spinners, built from the fixed name and severity arrays, choose what AddSymptom writes into
 * the entry's Symptoms list. Every change, and each new entry or view, rebuilds the list's rows
 * from that list. The rows keep the same order as the list, which is how a tapped row finds the
 * symptom to remove.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.CycleTracker;

namespace AldeNix.PocketCycleTracker
{
	/// <summary>
	/// The symptoms of a day's entry on the tracker's details screen: a symptom is picked with its
	/// severity and added (a symptom already listed gets the new severity); tapping one offers to
	/// remove it. Changes go straight into the entry, which the activity saves when it is left.
	/// </summary>
	public class SymptomsTrackerFragment : Android.Support.V4.App.Fragment
	{
		/// <summary>
		/// AddSymptom uses spinner positions as direct indexes into these arrays, so the order of
		/// each array is the order of its choices.
		/// </summary>
		private static readonly string[] SYMPTOMS = { "Cramps", "Headache", "Bloating", "Back pain", "Tender breasts", "Acne", "Fatigue", "Nausea" };
		private static readonly string[] SEVERITIES = { "Mild", "Moderate", "Severe" };

		private HealthLogEntry entry;
		private Spinner nameSpinner;
		private Spinner severitySpinner;
		private ListView symptomList;

		public SymptomsTrackerFragment ()
		{
		}

		public HealthLogEntry LogEntry {
			get { return entry; }
			set {
				entry = value;
				// An entry without symptoms gets an empty list, so AddSymptom and ShowSymptoms
				// need no null check.
				if (entry != null && entry.Symptoms == null)
					entry.Symptoms = new List<Symptom> ();
				// Does nothing until the view exists; if OnCreateView comes later, it fills the
				// rows itself.
				ShowSymptoms ();
			}
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var root = inflater.Inflate (Resource.Layout.fragment_tracker_symptoms, container, false);
			nameSpinner = root.FindViewById<Spinner> (Resource.Id.symptom_name);
			severitySpinner = root.FindViewById<Spinner> (Resource.Id.symptom_severity);
			symptomList = root.FindViewById<ListView> (Resource.Id.symptom_list);

			nameSpinner.Adapter = CreateChoices (SYMPTOMS);
			severitySpinner.Adapter = CreateChoices (SEVERITIES);
			root.FindViewById (Resource.Id.add_symptom_button).Click += (s, e) => AddSymptom ();
			symptomList.ItemClick += (s, e) => AskToRemove (e.Position);

			ShowSymptoms ();
			return root;
		}

		private ArrayAdapter<string> CreateChoices (IList<string> choices)
		{
			var adapter = new ArrayAdapter<string> (Activity, Android.Resource.Layout.SimpleSpinnerItem, choices);
			adapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);
			return adapter;
		}

		private void AddSymptom ()
		{
			if (entry == null)
				return;

			// SelectedItemPosition is -1 when nothing is selected; Max turns that into 0, which
			// gives "Cramps" or "Mild".
			var name = SYMPTOMS [System.Math.Max (0, nameSpinner.SelectedItemPosition)];
			var severity = SEVERITIES [System.Math.Max (0, severitySpinner.SelectedItemPosition)];
			var existing = entry.Symptoms.FirstOrDefault (x => x.Name == name);
			if (existing != null)
				existing.Severity = severity;
			else
				entry.Symptoms.Add (new Symptom (name, severity));
			ShowSymptoms ();
		}

		private void AskToRemove (int position)
		{
			// The row position is the list index, because ShowSymptoms builds the rows in Symptoms
			// order.
			var symptom = entry.Symptoms [position];
			new AlertDialog.Builder (Activity)
				.SetMessage (string.Format ("Remove {0}?", symptom.Name))
				.SetPositiveButton ("Remove", (s, e) => {
					// Removes the captured symptom object rather than the item at an index, so it
					// still removes that symptom even if the list changed while the dialog was
					// open.
					entry.Symptoms.Remove (symptom);
					ShowSymptoms ();
				})
				.SetNegativeButton ("Cancel", (s, e) => { })
				.Show ();
		}

		private void ShowSymptoms ()
		{
			if (entry == null || symptomList == null)
				return;

			var rows = entry.Symptoms.Select (x => string.Format ("{0}: {1}", x.Name, x.Severity)).ToList ();
			// The rows are rebuilt from scratch, and each reads "name: severity", for example
			// "Cramps: Mild".
			symptomList.Adapter = new ArrayAdapter<string> (Activity, Resource.Layout.tracker_symptom_item, Resource.Id.symptom_text, rows);
		}
	}
}
