/*
 * Parses one 53-byte master entry at fixed offsets. It reads single-byte file number, record
 * length and field count, plus ASCII name and symbol with padding trimmed. It also reads start and
 * end dates from MBF floats and a one-character period code.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System;
	using Convert = Sydarex.DataImport.Models.Convert;
	using System.Globalization;
	using System.Text;

	internal class MASTER_DATA_REC
	{
		public const int SIZE = 53;
		public DateTime EndDate { get; private set; }
		public int FieldCount { get; private set; }
		public int FileNumber { get; private set; }
		public bool IsDirectory
		{
			// Matches a name ending in "<DIR>" in any letter case.
			get { return Name.EndsWith("<DIR>", true, CultureInfo.InvariantCulture); }
		}
		public string Name { get; private set; }
		public string Period { get; private set; }
		public int RecordLength { get; private set; }
		public DateTime StartDate { get; private set; }
		public string Symbol { get; private set; }

		public MASTER_DATA_REC(byte[] bytes)
		{
			FileNumber = bytes[0];
			RecordLength = bytes[3];
			FieldCount = bytes[4];
			Name = Encoding.ASCII.GetString(bytes, 7, 16).Trim();
			StartDate = Convert.MbfToDate(bytes, 25);
			EndDate = Convert.MbfToDate(bytes, 29);
			Period = Encoding.ASCII.GetString(bytes, 33, 1);
			Symbol = Encoding.ASCII.GetString(bytes, 36, 14).Trim();

			// Integer division allows slack: with FieldCount 7, any RecordLength from 28 to 31
			// passes.
			if (FieldCount != RecordLength / 4)
				throw new FormatException(); // "RecordLength must be equal to 4 times FieldCount"
		}
	}
}
