using System;
using System.Globalization;

namespace renrato.Components.common
{
	public static class TypeCheck
	{
		/// <summary>GUID text in braced upper-case form "{XXXXXXXX-...}"; "" for an empty value.</summary>
		public static string ChkSeqno(string s)
		{
			Guid g;
			if (s == null || s.Trim() == "") return "";
			return Guid.TryParse(s.Trim(), out g) ? "{" + g.ToString("D").ToUpperInvariant() + "}" : s;
		}

		/// <summary>Substring that returns what is there instead of throwing ("" for null).</summary>
		public static string SubString(string s, int start, int length)
		{
			if (s == null || start >= s.Length) return "";
			return s.Substring(start, Math.Min(length, s.Length - start));
		}

		/// <summary>Blank or unreadable text gives 0.</summary>
		public static double ToDouble(string s)
		{
			double d;
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		/// <summary>True when the first 10 characters convert with Convert.ToDateTime.</summary>
		public static bool IsDate(string s)
		{
			DateTime d;
			return DateTime.TryParse(SubString(s, 0, 10), out d);
		}

		/// <summary>Tolerance for a quantity with dotlen decimals: -value/10^dotlen (e.g. "1",3 → -0.001).</summary>
		public static double PrecisionFormat(string value, byte dotlen)
		{
			return -ToDouble(value) / Math.Pow(10, dotlen);
		}
	}
}
