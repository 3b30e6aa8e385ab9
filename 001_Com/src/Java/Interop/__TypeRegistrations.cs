/*
 * Registers an empty set of Java package mappings with TypeManager, and resolves Java type names
 * to managed types, returning null when unmapped.
 */
using System;
using Android.Runtime;

namespace Java.Interop {
	class __TypeRegistrations {
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages(new string[0],new Converter<string,Type>[0]);
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			string t = TypeManager.LookupTypeMapping (mappings, javaType);
			if (t == null)
				return null;
			return Type.GetType (t);
		}
	}
}
