/*
 * Describes one field of a Computrac record as a name, an input factor and a display factor.
 * Equality compares by value and matches the name regardless of case. This lets RecordReader
 * compare whole layouts with LINQ set operations.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System;
	using Sydarex.Common;

	internal class FieldTuple : IEquatable<FieldTuple>
	{
		public int DisplayFac
		{
			get;
			private set;
		}
		public int InputFac
		{
			get;
			private set;
		}
		public string Name
		{
			get;
			private set;
		}

		public static bool operator ==(FieldTuple x, FieldTuple y)
		{
			// Two nulls are equal; null and a non-null tuple are not.
			return ReferenceEquals(x, null) ? ReferenceEquals(y, null) : x.Equals(y);
		}

		public static bool operator !=(FieldTuple x, FieldTuple y)
		{
			return !(x == y);
		}

		public FieldTuple(string name, int cf_inp, int cf_disp)
		{
			DisplayFac = cf_disp;
			InputFac = cf_inp;
			Name = name;
		}

		public bool Equals(FieldTuple x)
		{
			return (!ReferenceEquals(x, null)
				&& DisplayFac.Equals(x.DisplayFac)
				&& InputFac.Equals(x.InputFac)
				&& Name.IgnoreCaseEquals(x.Name));
		}

		public override bool Equals(object x)
		{
			return Equals(x as FieldTuple);
		}

		public override int GetHashCode()
		{
			// The name is lowercased so that names differing only in case hash alike.
			return DisplayFac.GetHashCode() ^
				InputFac.GetHashCode() ^
				Name.ToLowerInvariant().GetHashCode();
		}
	}
}
