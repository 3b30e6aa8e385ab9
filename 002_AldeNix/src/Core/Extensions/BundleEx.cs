using System.Collections.Generic;
using System.Linq;
using System;
using Android.OS;

namespace AldeNix.Core.Extensions
{
	public static class BundleEx
	{
		public static Dictionary<string, object> ToDictionary(this Bundle b)
		{
			return b.KeySet().ToDictionary(key => key, key => b.Get(key));
		}

		public static Bundle ToBundle(this Dictionary<string, object> dict)
		{
			var b = new Bundle();
			b.FromDictionary(dict);
			return b;
		}

		public static void FromDictionary(this Bundle b, Dictionary<string, object> dict)
		{
			foreach (var item in dict)
			{
				if (item.Value is Int32)
					b.PutInt(item.Key, (Int32)item.Value);
				else if (item.Value is String)
					b.PutString(item.Key, (String)item.Value);
				else if (item.Value is Double)
					b.PutDouble(item.Key, (Double)item.Value);
				else if (item.Value is Boolean)
					b.PutBoolean(item.Key, (Boolean)item.Value);
				else
					throw new NotImplementedException();
			}
		}
	}
}
