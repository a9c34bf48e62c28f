/*
 * Reads fixed-size MASTER_REC entries from the folder's QMASTER2 file, or from QMASTER when
 * QMASTER2 is absent. If neither file exists, no reader is assigned here and ReadRecord returns
 * null, as it also does once less than a full entry remains.
 */
using System.IO;

namespace Sydarex.DataImport.Models.CSI
{
	internal class IndexReader : DisposableReader
	{
		private int rec_size;

		public IndexReader(string root)
		{
			var qm1 = Path.Combine(root, "QMASTER");
			var qm2 = Path.Combine(root, "QMASTER2");

			if (File.Exists(qm2))
			{
				reader = new BinaryReader(File.OpenRead(qm2));
				rec_size = MASTER_REC.SIZEX;
			}
			else if (File.Exists(qm1))
			{
				reader = new BinaryReader(File.OpenRead(qm1));
				rec_size = MASTER_REC.SIZE;
			}
		}

		public MASTER_REC ReadRecord()
		{
			if (reader != null)
			{
				var bytes = reader.ReadBytes(rec_size);
				if (bytes != null && bytes.Length == rec_size)
				{
					return new MASTER_REC(bytes);
				}
			}

			return null;
		}
	}
}
