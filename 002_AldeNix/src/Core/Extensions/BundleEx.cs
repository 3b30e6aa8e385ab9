/*
 * Converts between Android bundles and string-keyed dictionaries.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Android.OS;

namespace AldeNix.Core.Extensions
{
	public static class BundleEx
	{
		public static Dictionary<string, object> ToDictionary(this Bundle bundle)
		{
			// Each value is fetched with Bundle.Get, so it keeps whatever boxed type the bundle
			// holds.
			return bundle.KeySet().ToDictionary(key => key, key => bundle.Get(key));
		}

		public static Bundle ToBundle(this Dictionary<string, object> dict)
		{
			var bundle = new Bundle();
			bundle.FromDictionary(dict);
			return bundle;
		}

		/// <summary>
		/// Writes only Int32, String, Double and Boolean values; any other type, including null,
		/// throws NotImplementedException after the earlier entries are already in the bundle.
		/// Existing keys are overwritten.
		/// </summary>
		public static void FromDictionary(this Bundle bundle, Dictionary<string, object> dict)
		{
			foreach (var item in dict)
			{
				if (item.Value is Int32)
					bundle.PutInt(item.Key, (Int32)item.Value);
				else if (item.Value is String)
					bundle.PutString(item.Key, (String)item.Value);
				else if (item.Value is Double)
					bundle.PutDouble(item.Key, (Double)item.Value);
				else if (item.Value is Boolean)
					bundle.PutBoolean(item.Key, (Boolean)item.Value);
				else
					throw new NotImplementedException();
			}
		}
	}
}
