/*
 * Opens a model's data file and reads its header at the size chosen by IsExtended. It then returns
 * successive bars of the matching size, decoded with the model's conversion factor. Reads are
 * strictly sequential, so the header read in the constructor leaves the stream at the first bar.
 */
using System;
using System.IO;

namespace Sydarex.DataImport.Models.CSI
{
	internal class RecordReader : DisposableReader
	{
		private HEADER_REC  header;
		private DataFileModel model;
		
		public RecordReader(DataFileModel model)
		{
			this.model = model;
			reader = new BinaryReader(File.OpenRead(this.model.FilePath));
			var size = this.model.IsExtended ? HEADER_REC.SIZEX : HEADER_REC.SIZE;
			var bytes = reader.ReadBytes(size);
			if (bytes != null && bytes.Length == size)
			{
				header = new HEADER_REC(bytes);
			}
		}

		public int RecordCount
		{
			get
			{
				// The count is EndRecord minus one, floored at zero, and is 0 when the header was
				// too short to read.
				return header != null
					? Math.Max(0, header.EndRecord - 1)
					: 0;
			}
		}

		public DataRecordModel ReadRecord(int hi_num)
		{
			if (reader != null)
			{
				var cf = model.ConvFac;
				var size = model.IsExtended ? DataRecordModel.SIZEX : DataRecordModel.SIZE;
				var bytes = reader.ReadBytes(size);
				if (bytes != null && bytes.Length == size)
				{
					return new DataRecordModel(bytes, cf, hi_num);
				}
			}

			return null;
		}
	}
}
