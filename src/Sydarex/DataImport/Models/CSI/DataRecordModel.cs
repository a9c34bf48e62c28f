/*
 * Decodes one price bar of a CSI data file and picks the layout by array length. The 32-byte
 * layout holds 16-bit prices, widened by optional high bits from bytes 29 and 31, and an MBF date.
 * The 68-byte layout holds 32-bit values and a YYYYMMDD date. Every price passes through
 * ConvertValue with the file's conversion factor, and each property reports a zero or negative
 * value as null.
 */
using System;

namespace Sydarex.DataImport.Models.CSI
{
	internal class DataRecordModel : DataRecordModelBase
	{
		public const int SIZE  = 32;
		public const int SIZEX = 68;

		private int close;
		private int coi;
		private int cvol;
		private DateTime date;
		private WeekDay dow;
		private int high;
		private int low;
		private int open;
		private int toi;
		private int tvol;

		/// <summary>
		/// Scales a raw price to four implied decimals. Factors 0 to 3 multiply by 10 to the power
		/// of 4 minus cf, while 4 and 5 leave the value as is. A negative factor splits off the
		/// last digit (cf -1) or the last two digits as a numerator over 2 to the power of 2 minus
		/// cf; for cf -1, 1235 gives 123*10000 + 5*10000/8 = 1236250. Any factor above 5 yields 0,
		/// which the properties report as null.
		/// </summary>
		private static int ConvertValue(int value, int cf)
		{
			switch (cf)
			{
				case 0: return value * 10000; // F4.0
				case 1: return value * 1000;  // F3.1
				case 2: return value * 100;   // F2.2
				case 3: return value * 10;    // F1.3
				case 4:
				case 5: return value;
				default:
					if (cf < 0)
					{
						var d = (cf == -1) ? 10 : 100;
						return ((value / d) * 10000) + (((value % d) * 10000) / (1 << (2 - cf)));
					}

					return 0;
			}
		}

		private void Init(byte[] bytes, int cf, int hi_num)
		{
			// Each price gains two extra bits per enabled high byte: close takes bits 0-1, low
			// bits 2-3, high bits 4-5 and open bits 6-7. Byte 29 fills result bits 16-17 and byte
			// 31 fills bits 18-19, so hi_num 1 with byte 29 equal to 1 adds 65536 to close.
			close = ConvertValue(
				(hi_num > 1 ? (bytes[31] & 3) << 18 : 0) | // 2 високий десяткових знака
				(hi_num > 0 ? (bytes[29] & 3) << 16 : 0) | // 1 високий десяткових знака
				          BitConverter.ToUInt16(bytes, 11), cf);
			// Open interest and volume are 24-bit values, with a third byte supplying bits 16-23.
			coi = (bytes[28] << 16) | BitConverter.ToUInt16(bytes, 26);
			cvol = (bytes[25] << 16) | BitConverter.ToUInt16(bytes, 23);
			date = Convert.MbfToDate(bytes, 0);
			// Only 1..5 are kept as a weekday; any other byte becomes None.
			dow = (bytes[4] > 0 && bytes[4] < 6) ? (WeekDay) bytes[4] : WeekDay.None;
			high = ConvertValue(
				(hi_num > 1 ? (bytes[31] & 48) << 14 : 0) |
				(hi_num > 0 ? (bytes[29] & 48) << 12 : 0) | BitConverter.ToUInt16(bytes, 7), cf);
			low = ConvertValue(
				(hi_num > 1 ? (bytes[31] & 12) << 16 : 0) |
				(hi_num > 0 ? (bytes[29] & 12) << 14 : 0) | BitConverter.ToUInt16(bytes, 9), cf);
			open = ConvertValue(
				(hi_num > 1 ? (bytes[31] & 192) << 12 : 0) |
				(hi_num > 0 ? (bytes[29] & 192) << 10 : 0) | BitConverter.ToUInt16(bytes, 5), cf);
			// The totals too: toi 20-21 with byte 22, tvol 17-18 with byte 19.
			toi = (bytes[22] << 16) | BitConverter.ToUInt16(bytes, 20);
			tvol = (bytes[19] << 16) | BitConverter.ToUInt16(bytes, 17);
		}

		private void Initx(byte[] bytes, int cf)
		{
			close = ConvertValue(BitConverter.ToInt32(bytes, 20), cf);
			coi = BitConverter.ToInt32(bytes, 40);
			cvol = BitConverter.ToInt32(bytes, 36);
			date = Convert.YYYYMMDDToDate(BitConverter.ToInt32(bytes, 0));
			dow = (bytes[52] > 0 && bytes[52] < 6) ? (WeekDay) bytes[52] : WeekDay.None;
			high = ConvertValue(BitConverter.ToInt32(bytes, 12), cf);
			low = ConvertValue(BitConverter.ToInt32(bytes, 16), cf);
			open = ConvertValue(BitConverter.ToInt32(bytes, 8), cf);
			toi = BitConverter.ToInt32(bytes, 48);
			tvol = BitConverter.ToInt32(bytes, 44);
		}

		#region Properties
		public override int? Close
		{
			get { return close > 0 ? close : (int?) null; }
		}

		public override int? ContractOpenInterest
		{
			get { return coi > 0 ? coi : (int?) null; }
		}

		public override int? ContractVolume
		{
			get { return cvol > 0 ? cvol : (int?) null; }
		}

		public override DateTime Date
		{
			get { return date; }
		}

		public override int? High
		{
			get { return high > 0 ? high : (int?) null; }
		}

		public override int? Low
		{
			get { return low > 0 ? low : (int?) null; }
		}

		public override int? Open
		{
			get { return open > 0 ? open : (int?) null; }
		}

		public override int? TotalOpenInterest
		{
			get { return toi > 0 ? toi : (int?) null; }
		}

		public override int? TotalVolume
		{
			get { return tvol > 0 ? tvol : (int?) null; }
		}
		#endregion

		/// <summary>
		/// hi_num is used only by the 32-byte layout, and any other length throws.
		/// </summary>
		public DataRecordModel(byte[] bytes, int cf, int hi_num)
		{
			if (bytes != null && bytes.Length == SIZE)
			{
				Init(bytes, cf, hi_num);
			}
			else if (bytes != null && bytes.Length == SIZEX)
			{
				Initx(bytes, cf);
			}
			else
			{
				throw new ArgumentOutOfRangeException("bytes");
			}
		}
	}
}
