/*
 * Opens the MASTER index file in a directory and reads its fixed-size header. Each ReadRecord call
 * then returns the next 53-byte entry, or null once a full entry can no longer be read.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System.IO;

	internal class IndexReader : DisposableReader
	{
		private MASTER_HEADER_REC header;

		public int EntryCount
		{
			get { return header == null ? 0 : header.EntryCount; }
		}

		public IndexReader(string root)
		{
			string path = Path.Combine(root, "MASTER");
			// A missing MASTER file leaves the reader null, so EntryCount is 0 and ReadRecord
			// returns null.
			if (File.Exists(path))
			{
				reader = new BinaryReader(File.OpenRead(path));
				byte[] bytes = reader.ReadBytes(MASTER_HEADER_REC.SIZE);
				header = (bytes == null || bytes.Length != MASTER_HEADER_REC.SIZE) ? null : new MASTER_HEADER_REC(bytes);
			}
		}

		public MASTER_DATA_REC ReadRecord()
		{
			if (reader != null)
			{
				byte[] bytes = reader.ReadBytes(MASTER_DATA_REC.SIZE);
				if (bytes != null && bytes.Length == MASTER_DATA_REC.SIZE)
					return new MASTER_DATA_REC(bytes);
			}

			return null;
		}
	}
}
