/*
 * Decodes the header at the start of a CSI data file from its 32-byte or 68-byte form, selected by
 * array length. The short form stores the counts and the hihi and lolo fields as MBF floats
 * truncated to int, with dates in MBF. The extended form stores plain ints and YYYYMMDD dates and
 * leaves hi_num false.
 */
using System;
using System.Text;

namespace Sydarex.DataImport.Models.CSI
{
	internal class HEADER_REC
	{
		public const int SIZE  = 32;
		public const int SIZEX = 68;

		private void Init(byte[] bytes)
		{
			max_rec = (int) Convert.MbfToFloat(bytes, 0);
			EndRecord = (int) Convert.MbfToFloat(bytes, 4);
			hihi = (int) Convert.MbfToFloat(bytes, 8);
			lolo = (int) Convert.MbfToFloat(bytes, 12);
			start_date = Convert.MbfToDate(bytes, 16);
			end_date = Convert.MbfToDate(bytes, 20);
			// Any character other than '0', a space included, sets hi_num.
			hi_num = (Encoding.ASCII.GetString(bytes, 24, 1) != "0");
		}

		private void Initx(byte[] bytes)
		{
			max_rec = BitConverter.ToInt32(bytes, 0);
			EndRecord = BitConverter.ToInt32(bytes, 4);
			hihi = BitConverter.ToInt32(bytes, 8);
			lolo = BitConverter.ToInt32(bytes, 12);
			start_date = Convert.YYYYMMDDToDate(BitConverter.ToInt32(bytes, 16));
			end_date = Convert.YYYYMMDDToDate(BitConverter.ToInt32(bytes, 20));
		}

		public int EndRecord     { get; private set; }
		public int max_rec;
		public int hihi;
		public int lolo;
		public DateTime start_date;
		public DateTime end_date;
		public bool hi_num;

		public HEADER_REC(byte[] bytes)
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
	}
}
