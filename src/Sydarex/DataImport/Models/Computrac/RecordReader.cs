/*
 * Opens a Computrac data file, treats its first record as a header, and decodes each later record
 * into a DataRecordModel. Two field layouts are prepared: a default one chosen by field count and
 * period, and one read from the .dop file beside the data file. ReadRecord(dop) uses the .dop
 * layout when it was asked for and is available, and otherwise uses the default. Records come back
 * strictly in file order, since each call advances the shared stream.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using Sydarex.Common;

	internal class RecordReader : DisposableReader
	{
		private IEnumerable<FieldTuple> fields_default;
		private IEnumerable<FieldTuple> fields_dop;
		private HEADER_REC header;
		private int rec_size;

		/// <summary>
		/// Field counts 4 to 8 map to fixed layouts, and counts 6 and 7 differ for period "I". Any
		/// other count gives null, so only a .dop layout can decode such files.
		/// </summary>
		private static IEnumerable<FieldTuple> GetDefaultFields(DataFileModel model)
		{
			int count = model.FieldCount;

			switch (count)
			{
				case 4:
					return new[]
					{
						new FieldTuple("DATE", 0, 0),
						new FieldTuple("TIME", 0, 0),
						new FieldTuple("CLOSE", 1, 0),
						new FieldTuple("VOL", 0, 0)
					};
				case 5:
					return new[]
					{
						new FieldTuple("DATE", 0, 0),
						new FieldTuple("HIGH", 1, 0),
						new FieldTuple("LOW", 1, 0),
						new FieldTuple("CLOSE", 1, 0),
						new FieldTuple("VOL", 0, 0)
					};
				case 6:
					if (model.Period.IgnoreCaseEquals("I"))
						return new[]
						{
							new FieldTuple("DATE", 0, 0),
							new FieldTuple("TIME", 0, 0),
							new FieldTuple("HIGH", 1, 0),
							new FieldTuple("LOW", 1, 0),
							new FieldTuple("CLOSE", 1, 0),
							new FieldTuple("VOL", 0, 0)
						};
					else
						return new[]
						{
							new FieldTuple("DATE", 0, 0),
							new FieldTuple("OPEN", -5, -5),
							new FieldTuple("HIGH", -5, -5),
							new FieldTuple("LOW", -5, -5),
							new FieldTuple("CLOSE", -5, -5),
							new FieldTuple("VOL", 0, 0)
						};
				case 7:
					if (model.Period.IgnoreCaseEquals("I"))
						return new[]
						{
							new FieldTuple("DATE", 0, 0),
							new FieldTuple("TIME", 0, 0),
							new FieldTuple("OPEN", 0, 2),
							new FieldTuple("HIGH", 0, 2),
							new FieldTuple("LOW", 0, 2),
							new FieldTuple("CLOSE", 0, 2),
							new FieldTuple("VOL", 0, 0)
						};
					else
						return new[]
						{
							new FieldTuple("DATE", 0, 0),
							new FieldTuple("OPEN", -5, -5),
							new FieldTuple("HIGH", -5, -5),
							new FieldTuple("LOW", -5, -5),
							new FieldTuple("CLOSE", -5, -5),
							new FieldTuple("VOL", 0, 0),
							new FieldTuple("OI", 0, 0)
						};
				case 8:
					return new[]
					{
						new FieldTuple("DATE", 0, 0),
						new FieldTuple("TIME", 0, 0),
						new FieldTuple("OPEN", -5, -5),
						new FieldTuple("HIGH", 1, 0),
						new FieldTuple("LOW", 1, 0),
						new FieldTuple("CLOSE", 1, 0),
						new FieldTuple("VOL", 0, 0),
						new FieldTuple("OI", 0, 0)
					};
				default:
					return null;
			}
		}

		private static IEnumerable<FieldTuple> GetDopFields(DataFileModel model)
		{
			// Matches lines such as "CLOSE", 1, 0: a quoted word followed by two signed integers,
			// with optional spaces.
			Regex pattern = new Regex("^\\s*\"(\\w*)\"\\s*,\\s*([+-]?\\d+)\\s*,\\s*([+-]?\\d+)\\s*$");
			List<FieldTuple> list = new List<FieldTuple>();

			try
			{
				using (StreamReader reader = new StreamReader(model.DopPath))
				{
					string line;

					while ((line = reader.ReadLine()) != null)
					{
						Match match = pattern.Match(line);

						if (match.Groups != null && match.Groups.Count > 3)
							list.Add(new FieldTuple(match.Groups[1].Value, match.Groups[2].Value.ParseInt(), match.Groups[3].Value.ParseInt()));
					}
				}

				// A layout whose line count differs from the master's FieldCount is discarded. For
				// example, 6 parsed lines for a 7-field file give null.
				return (list.Count == model.FieldCount) ? list : null;
			}
			catch (DirectoryNotFoundException) /* ignore */ { }
			catch (FileNotFoundException) /* ignore */ { }

			return null;
		}

		public int RecordCount
		{
			// EndRecord 101 gives 100 records; values of 1 or less give 0.
			get { return header == null ? 0 : Math.Max(0, header.EndRecord - 1); }
		}

		public RecordReader(DataFileModel model)
		{
			reader = new BinaryReader(File.OpenRead(model.FilePath));
			rec_size = model.RecordLength;
			// Reading the first record here both fills the header and moves the stream, so the
			// first ReadRecord returns the first data record.
			byte[] bytes = reader.ReadBytes(rec_size);

			fields_default = GetDefaultFields(model);
			try
			{
				fields_dop = GetDopFields(model);
			}
			catch
			{
				// The caller never receives this instance when the constructor throws, so the file
				// is closed here.
				reader.Close();
				throw;
			}
			header = (bytes == null || bytes.Length != rec_size) ? null : new HEADER_REC(bytes);
			// When no default tuple is missing from the .dop layout, the .dop layout is dropped
			// and ReadRecord always uses the default.
			if (fields_default != null && fields_dop != null && fields_default.Except(fields_dop).Count() == 0)
				fields_dop = null;
		}

		public DataRecordModel ReadRecord(bool dop)
		{
			if (reader != null)
			{
				byte[] bytes = reader.ReadBytes(rec_size);

				if (bytes != null && bytes.Length == rec_size)
				{
					// Falls back to the default layout when no usable .dop layout exists, even if
					// dop was requested.
					IEnumerable<FieldTuple> fields = (dop && fields_dop != null) ? fields_dop : fields_default;

					if (fields == null)
						return null;

					return new DataRecordModel(bytes, fields);
				}
			}

			return null;
		}
	}
}
