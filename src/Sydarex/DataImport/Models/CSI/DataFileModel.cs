/*
 * Wraps one master record together with the path of its data file, and exposes the record's fields
 * with defaults when no record was given. The constructor builds the file name from the index and
 * picks the extended .dt2 file whenever it exists, falling back to the .dta name otherwise.
 */
namespace Sydarex.DataImport.Models.CSI
{
	using System.Globalization;
	using System.IO;

	internal class DataFileModel
	{
		private MASTER_REC rec;
		public int ConvFac
		{
			// With no record this returns int.MaxValue rather than zero.
			get { return rec == null ? int.MaxValue : rec.ConvFac; }
		}
		public int? DeliveryMonth
		{
			get { return rec == null ? (int?)null : rec.DeliveryMonth; }
		}
		public int? DeliveryYear
		{
			get { return rec == null ? (int?)null : rec.DeliveryYear; }
		}
		public string FilePath { get; protected set; }
		public bool IsExtended { get; private set; }
		public string Name
		{
			get { return rec == null ? null : rec.Name; }
		}
		public string Period
		{
			get { return rec == null ? null : rec.Period; }
		}
		public string Symbol
		{
			get { return rec == null ? null : rec.Symbol; }
		}

		public DataFileModel(MASTER_REC rec, string path, int index)
		{
			// Index 5 gives "f005.dt2" or "f005.dta"; index 1234 takes the seven-digit form
			// "f0001234".
			string format = (index < 1000) ? "f{0:000}.{1}" : "f{0:0000000}.{1}";
			string extended = Path.Combine(path, string.Format(CultureInfo.InvariantCulture, format, index, "dt2"));
			string normal = Path.Combine(path, string.Format(CultureInfo.InvariantCulture, format, index, "dta"));

			IsExtended = File.Exists(extended);
			FilePath = IsExtended ? extended : normal;
			this.rec = rec;
		}
	}
}
