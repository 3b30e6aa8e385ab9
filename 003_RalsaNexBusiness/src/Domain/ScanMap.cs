/*
 * Describes how to cut a prescription number out of scanned text: skip some leading characters,
 * then take up to a maximum count. A pharmacy's scan_map text in the form "skip,accept" sets both
 * numbers; otherwise the default skips 0 and takes 7.
 */
using System.Text.RegularExpressions;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Domain
{
	public class ScanMap
	{
		private const int DEFAULT_CHARACTERS_TO_SKIP=0;
		private const int DEFAULT_MAX_SCAN_LENGTH = 7;
		public static readonly ScanMap DEFAULT = new ScanMap(DEFAULT_CHARACTERS_TO_SKIP, DEFAULT_MAX_SCAN_LENGTH);
		private static readonly Regex SCAN_MAP_FORMAT= new Regex("^\\d{1,3},\\d{1,3}$");

		public ScanMap(int numCharsToSkip, int numCharsToAccept)
		{
			NumCharsToSkip = numCharsToSkip;
			NumCharsToAccept = numCharsToAccept;
		}

		public int NumCharsToSkip { get; set; }

		public int NumCharsToAccept { get; set; }

		public static ScanMap FromPharmacy(Pharmacy pharmacy)
		{
			return ParseScanMap(pharmacy.scan_map);
		}

		private static ScanMap ParseScanMap(string scanMap)
		{
			// Each part is limited to 1–3 digits, so int.Parse cannot overflow. Anything else,
			// such as "2;7" or an empty value, yields DEFAULT.
			if (!string.IsNullOrWhiteSpace(scanMap) && SCAN_MAP_FORMAT.IsMatch(scanMap))
			{
				var split = scanMap.Split(',');
				var numToSkip = int.Parse(split[0]);
				var numToAccept = int.Parse(split[1]);
				return new ScanMap(numToSkip, numToAccept);
			}

			return DEFAULT;

		}

		public string GetRxNumber(string number)
		{
			if(number.Length<NumCharsToSkip)
				return number;
			var numLength = GetLengthToRead(number.Length);
			// With skip 2 and accept 7, "AB123456789" gives "1234567" and "AB12345" gives "12345".
			// An input exactly 2 characters long gives an empty string.
			return number.Substring(NumCharsToSkip, numLength);
		}

		private int GetLengthToRead(int rxLength)
		{
			// if the number of characters to skip and accept goes past the end of the string then
			// chop off the tail of the string
			return (NumCharsToSkip + NumCharsToAccept) > rxLength ? rxLength - NumCharsToSkip : NumCharsToAccept;
		}
	}
}
