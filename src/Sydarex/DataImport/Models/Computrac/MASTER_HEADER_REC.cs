/*
 * Reads the master file's header block, taking the entry count and last entry as 16-bit integers
 * from the first four bytes.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System;

	internal class MASTER_HEADER_REC
	{
		public const int SIZE = 53;
		public int EntryCount { get; private set; }
		public int LastEntry { get; private set; }

		public MASTER_HEADER_REC(byte[] bytes)
		{
			EntryCount = BitConverter.ToInt16(bytes, 0);
			LastEntry = BitConverter.ToInt16(bytes, 2);
		}
	}
}
