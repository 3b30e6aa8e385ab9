/*
 * Intent helpers that store refill data through the bundlers, skipping each piece whose input is
 * absent, and that read an optional integer extra.
 */
using System.Collections.Generic;
using Android.Content;
using RalsaNexBusiness.Domain;
using AldeNix.Core.Bundlers;
using AldeNix.PocketProfiles;

namespace AldeNix.Core.Extensions
{
	public static class IntentEx
	{
		public static int? GetIntExtraNullable(this Intent intent, string key)
		{
			// Returns null only when the key is absent, so the -1 default never stands for a
			// missing key.
			return intent.HasExtra(key) ? intent.GetIntExtra(key, -1) : default(int?);
		}

		public static void BundleProfile(this Intent intent, string userName)
		{
			// Blank user names are skipped, leaving any earlier userName extra in place.
			if (!string.IsNullOrWhiteSpace(userName))
				new ProfileBundler(intent).Bundle(new Profile { userName = userName });
		}

		public static void BundlePrescriptions(this Intent intent, List<Prescription> prescriptions)
		{
			if (prescriptions != null)
				new PrescriptionsBundler(intent).Bundle(prescriptions);
		}

		public static void BundleSubmissionMethod(this Intent intent, SubmissionMethod method)
		{
			if (method != null)
				new MethodBundler(intent).Bundle(method);
		}

		/// <summary>
		/// Each piece is bundled on its own; a null or blank argument just leaves its extra unset.
		/// </summary>
		public static void BundleRefillData(this Intent intent, string userName, List<Prescription> prescriptions, SubmissionMethod method)
		{
			intent.BundleProfile(userName);
			intent.BundlePrescriptions(prescriptions);
			intent.BundleSubmissionMethod(method);
		}
	}
}
