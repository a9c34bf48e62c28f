/*
 * Decodes one fixed-length Computrac data record into a date and a set of named integer values.
 * The field list supplies one name and input factor for each 4-byte MBF float slot, in order.
 * Prices are scaled to integers according to that factor. The properties then look values up by
 * field name, ignoring case.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System;
	using Convert = Sydarex.DataImport.Models.Convert;
	using System.Collections.Generic;
	using System.Linq;
	using Sydarex.Common;

	internal class DataRecordModel : DataRecordModelBase
	{
		/// <summary>
		/// MaxValue marks that no DATE field was decoded, so a TIME value is added only to a real
		/// date.
		/// </summary>
		private DateTime date = DateTime.MaxValue;
		private Dictionary<string, int> values = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

		public override int? Close
		{
			get { return values.ValueOrNull("CLOSE"); }
		}
		public override int? ContractOpenInterest
		{
			get { return values.ValueOrNull("ITEM OI"); }
		}
		public override int? ContractVolume
		{
			get { return values.ValueOrNull("ITEM VOL"); }
		}
		public override DateTime Date
		{
			get { return date; }
		}
		public override int? High
		{
			get { return values.ValueOrNull("HIGH"); }
		}
		public override int? Low
		{
			get { return values.ValueOrNull("LOW"); }
		}
		public override int? Open
		{
			get { return values.ValueOrNull("OPEN"); }
		}
		public override int? TotalOpenInterest
		{
			// Prefers an "OI" field and falls back to "ALL OI" when the layout has none.
			get { return values.ValueOrNull("OI") ?? values.ValueOrNull("ALL OI"); }
		}
		public override int? TotalVolume
		{
			get { return values.ValueOrNull("VOL") ?? values.ValueOrNull("ALL VOL"); }
		}

		public DataRecordModel(byte[] bytes, IEnumerable<FieldTuple> fields)
		{
			// Every field takes exactly four bytes, so 7 fields need a 28-byte record.
			if (bytes.Length != fields.Count() * 4)
				throw new ArgumentOutOfRangeException("bytes");

			TimeSpan time = TimeSpan.MinValue;
			int i = 0;

			foreach (FieldTuple field in fields)
			{
				string name = field.Name;
				int fac = field.InputFac;
				float value = Convert.MbfToFloat(bytes, i * 4);

				// When the second slot holds 32767 (short.MaxValue), decoding stops and all later
				// fields stay absent, so their properties return null.
				if (i == 1 && (int)value == short.MaxValue)
					break;

				if (name.IgnoreCaseEquals("DATE"))
					date = Convert.CYYMMDDToDate((int)value); // MBF to CYYMMDD to Date
				else if (name.IgnoreCaseOneOf("CLOSE", "HIGH", "LOW", "OPEN"))
				{
					// A factor below 6 keeps four decimals, so 12.3456 becomes 123456; factor 100
					// multiplies by 100 and factor 1000 by 10; any other factor leaves the price
					// unset.
					if (fac < 6)
						values.Add(name, (int)(value * 10000));
					else if (fac == 100)
						values.Add(name, (int)(value * 100));
					else if (fac == 1000)
						values.Add(name, (int)(value * 10));
				}
				else if (name.IgnoreCaseEquals("TIME"))
				{
					// The time is packed as HHMMSS: 143025 gives h = 14, m = 1430 - 1400 = 30, s =
					// 143025 - 140000 - 3000 = 25.
					int h = (int)value / 10000;
					int m = (int)value / 100 - (h * 100);
					int s = (int)value - h * 10000 - m * 100;
					time = new TimeSpan(h, m, s);
				}
				else
				{
					// Dictionary.Add throws if two fields share a name, ignoring case.
					values.Add(name, (int)value);
				}

				i++;
			}

			if (date != DateTime.MaxValue && time != TimeSpan.MinValue)
				date = date.Add(time);
		}
	}
}
