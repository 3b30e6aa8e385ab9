/*
 * Holds one logged mood, notes and list of symptoms, keyed by an epoch-millisecond Time. It
 * reports whether anything was recorded and renders a multi-line text summary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalsaNexBusiness.Extensions;

namespace RalsaNexBusiness.CycleTracker
{
	public class HealthLogEntry
	{
		public HealthLogEntry ()
		{
		}

		public long Time { get; set; }

		public string Mood { get; set; }

		public string Notes { get; set; }

		public List<Symptom> Symptoms { get; set; }


		public bool ContainsData()
		{
			// False only when mood and notes are both null or empty and no symptoms are listed;
			// the repository drops entries that return false.
			return !(Mood.IsNullOrEmpty() && Notes.IsNullOrEmpty() && Symptoms.Count == 0);
		}

        public string ToPrettyString()
        {
            DateTime time = Time.FromJavaTimeInMillis();
            var sb = new StringBuilder().Append(time.ToShortDateString())
                .Append(": ").Append(Mood).AppendLine().Append("Notes: ").Append(Notes).AppendLine().Append("Symptoms:");
            foreach (var symptom in Symptoms)
            {
                // Each symptom goes on its own tab-indented line in the form "Name: Severity".
                sb.AppendLine().Append("\t").Append(symptom.Name).Append(": ").Append(symptom.Severity);
            }
            return sb.ToString();
        }
	}
}
