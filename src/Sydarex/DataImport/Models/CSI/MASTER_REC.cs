/*
 * Decodes one index entry describing a data file, choosing the layout by array length. A 64-byte
 * QMASTER record holds fixed-width ASCII fields, and a 128-byte QMASTER2 record holds a binary id
 * and conversion factor. EOF marks the terminating entry. The extended form leaves the delivery
 * month, delivery year and Symbol unset.
 */
using System;
using System.Globalization;
using System.Text;
using Sydarex.Common;

namespace Sydarex.DataImport.Models.CSI
{
	internal class MASTER_REC
	{
		private string  id;
		private string  csflag;

		public int      ConvFac         { get; private set; }
		public bool     Deleted         { get; private set; }
		public int      DeliveryMonth   { get; private set; }
		public int      DeliveryYear    { get; private set; }
		public bool     EOF             { get; private set; }
		public string   Name            { get; private set; }
		public string   Period          { get; private set; }
		public string   Symbol          { get; private set; }

		private void Init(byte[] bytes)
		{
			var sb = new StringBuilder();

			// A digit 1 to 3 at byte 63 is put in front of the four-character id, so such an id
			// can never equal "9999" and is never EOF.
			var p = Encoding.ASCII.GetString(bytes, 63, 1);
			if (p == "1" || p == "2" || p == "3")
				sb.Append(p);
			sb.Append(Encoding.ASCII.GetString(bytes, 0, 4));

			id = sb.ToString().Trim();
			Name = Encoding.ASCII.GetString(bytes, 4, 20).Trim();
			Period = Encoding.ASCII.GetString(bytes, 24, 1);
			DeliveryMonth = Encoding.ASCII.GetString(bytes, 25, 2).ParseIntOrDefault();
			var nn = Encoding.ASCII.GetString(bytes, 27, 2).ParseIntOrDefault();
			var ncen = Encoding.ASCII.GetString(bytes, 52, 2).ParseIntOrDefault();
			// The century is accepted only as 19 to 21; otherwise two-digit years below 20 become
			// 20xx, so 05 gives 2005 and 98 gives 1998.
			if (ncen < 19 || 21 < ncen)
				ncen = nn < 20 ? 20 : 19;
			DeliveryYear = (ncen * 100) + nn;
			ConvFac = Encoding.ASCII.GetString(bytes, 29, 2).ParseIntOrDefault();
			var s1 = Encoding.ASCII.GetString(bytes, 36, 2).Trim();
			var s2 = Encoding.ASCII.GetString(bytes, 45, 6).Trim();
			csflag = Encoding.ASCII.GetString(bytes, 38, 1);
			// Symbol comes from bytes 45-50, unless the flag is C and that field is empty or at
			// least four characters long, in which case bytes 36-37 are used.
			Symbol = (csflag != "C" || (0 < s2.Length && s2.Length < 4)) ? s2 : s1;
			Deleted = (Encoding.ASCII.GetString(bytes, 51, 1) != "0");
			EOF = id == "9999";
		}

		private void Initx(byte[] bytes)
		{
			id = BitConverter.ToInt32(bytes, 0).ToString(CultureInfo.InvariantCulture);
			Name = Encoding.ASCII.GetString(bytes, 20, 40).Trim();
			Period = Encoding.ASCII.GetString(bytes, 16, 1);
			ConvFac = BitConverter.ToInt16(bytes, 12);
			// Byte 18 is both the delete marker and the end marker: '9' sets EOF and, since it is
			// not '0', sets Deleted too.
			var s = Encoding.ASCII.GetString(bytes, 18, 1);
			Deleted = (s != "0");
			EOF = (s == "9");
		}

		public MASTER_REC(byte[] bytes)
		{
			if (bytes != null && bytes.Length == SIZE)
			{
				Init(bytes);
			}
			else if (bytes != null && bytes.Length == SIZEX)
			{
				Initx(bytes);
			}
			else
			{
				throw new ArgumentOutOfRangeException("bytes");
			}
		}

		public const int SIZE = 64;
		public const int SIZEX = 128;
	}
}
