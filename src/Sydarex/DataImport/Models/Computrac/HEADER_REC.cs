/*
 * Reads the header record at the start of a Computrac data file as two 16-bit integers taken from
 * its first four bytes.
 */
namespace Sydarex.DataImport.Models.Computrac
{
	using System;

	internal class HEADER_REC
	{
		public const int MIN_SIZE = 4;
		public int MaxRecord { get; private set; }
		public int EndRecord { get; private set; }

		public HEADER_REC(byte[] bytes)
		{
			if (bytes == null || bytes.Length < MIN_SIZE)
				throw new ArgumentOutOfRangeException("bytes");

			MaxRecord = BitConverter.ToInt16(bytes, 0);
			EndRecord = BitConverter.ToInt16(bytes, 2);
		}
	}
}
