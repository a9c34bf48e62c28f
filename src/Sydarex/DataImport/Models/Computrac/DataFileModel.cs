/*
 * Pairs a Computrac master data record with the path of its data file, and exposes the record's
 * fields for reading that file. The data file's name comes from the record's file number, and the
 * .dop layout file sits beside it with the same base name.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System;
	using System.Globalization;
	using System.IO;

	internal class DataFileModel
	{
		private MASTER_DATA_REC rec;
		public DataFileModel(MASTER_DATA_REC rec, string path)
		{
			// The record is required here because the file name is derived from its FileNumber.
			if (rec == null)
				throw new ArgumentNullException("rec");

			// File number 7 gives "f7.dat", with no zero padding.
			FilePath = Path.Combine(path, string.Format(CultureInfo.InvariantCulture, "f{0}.dat", rec.FileNumber));
			this.rec = rec;
		}

		public string DopPath
		{
			// For example ".../f7.dat" becomes ".../f7.dop".
			get { return Path.ChangeExtension(FilePath, "dop"); }
		}
		public DateTime? EndDate
		{
			get { return rec == null ? (DateTime?)null : rec.EndDate; }
		}
		public int FieldCount
		{
			get { return rec == null ? 0 : rec.FieldCount; }
		}
		public string FilePath { get; protected set; }
		public string Name
		{
			get { return rec == null ? null : rec.Name; }
		}
		public string Period
		{
			get { return rec == null ? null : rec.Period; }
		}
		public int RecordLength
		{
			get { return rec == null ? 0 : rec.RecordLength; }
		}
		public DateTime? StartDate
		{
			get { return rec == null ? (DateTime?)null : rec.StartDate; }
		}
		public string Symbol
		{
			get { return rec == null ? null : rec.Symbol; }
		}
	}
}
