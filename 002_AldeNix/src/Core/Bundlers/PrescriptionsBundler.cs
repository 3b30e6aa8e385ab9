/*
 * Carries a list of prescriptions in an intent as one JSON string, wrapped in an object with a
 * Prescriptions property so the list is stored under a named field.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.fastJson;

namespace AldeNix.Core.Bundlers
{
	public class PrescriptionsBundler : IBundler<List<Prescription>>
	{
		private readonly Intent intent;
		const String KEY = "Prescriptions";

		public PrescriptionsBundler(Intent intent)
		{
			this.intent = intent;
		}

		public void Bundle(List<Prescription> prescriptions)
		{
			String prescriptionsJSON = JSON.Instance.ToJSON(new PrescriptionListWrapper { Prescriptions = prescriptions }, false);
			intent.PutExtra(KEY, prescriptionsJSON);
		}

		public List<Prescription> UnBundle()
		{
			// A missing extra falls back to JSON holding an empty Prescriptions array instead of
			// passing null to the parser.
			var json = intent.GetStringExtra(KEY) ?? "{\"Prescriptions\":[]}";
			return JSON.Instance.ToObject<PrescriptionListWrapper>(json).Prescriptions;
		}

		private class PrescriptionListWrapper
		{
			public List<Prescription> Prescriptions { get; set; }
		}
	}
}
