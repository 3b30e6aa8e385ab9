/*
 * Describes one symptom by name and severity. Equality and hashing depend only on a Guid string
 * Id, which the two-argument constructor assigns.
 */
using System;

namespace RalsaNexBusiness.CycleTracker
{
	public class Symptom
	{
		public Symptom (string name, string severity)
		{
			Id = Guid.NewGuid().ToString();
			Name = name;
			Severity = severity;
		}

		public Symptom()
		{}

		public string Id { get; set; }

		public string Name { get; set; }

		public string Severity { get; set; }

		public override bool Equals (object obj)
		{
			var inst = obj as Symptom;
			return inst != null && Id.Equals(inst.Id);
		}

		public override int GetHashCode ()
		{
		    return Id.GetHashCode();
		}
	}
}
