/*
 * Builds small CSI and Computrac data directories byte by byte and reads them back through the
 * Sydarex readers, checking names, descriptions, dates, scaled prices and volumes; it also checks
 * the five-day-week date helpers. Each test writes its files with Write, assembling parts from
 * Mbf, Put, Put16, Spaces and DtaRecord, then opens the index and record readers on the folder.
 * The constructor creates one temporary folder per instance and Dispose deletes it with everything
 * in it. xUnit builds a new instance for each test, so no test sees files written by another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Sydarex.Common;
using Sydarex.DataImport.Models;
using Xunit;
using CSI = Sydarex.DataImport.Models.CSI;
using CT = Sydarex.DataImport.Models.Computrac;

namespace Sydarex.Tests
{
	/// <summary>
	/// Reads data directories that each test writes into its own temp folder.
	/// </summary>
	public class ReaderTests : IDisposable
	{
		/// <summary>
		/// A hyphen-free GUID gives each instance its own folder under the system temp path, so
		/// tests running in parallel do not share a directory.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "sydarex-" + Guid.NewGuid().ToString("N"));

		public ReaderTests() { Directory.CreateDirectory(dir); }

		/// <summary>
		/// The recursive delete removes every file the test wrote, and it runs after each test
		/// whether the test passed or failed.
		/// </summary>
		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>IEEE single to 4-byte Microsoft Binary Format.</summary>
		static byte[] Mbf(float v)
		{
			var b = BitConverter.GetBytes(v);
			// MBF keeps the exponent in byte 3 with a bias two higher than IEEE and moves the sign
			// into bit 7 of byte 2, where IEEE keeps the lowest exponent bit. For 1.0f (IEEE bytes
			// 00 00 80 3F), byte 2 becomes 0x00 and byte 3 becomes 0x7F + 2 = 0x81, giving 00 00
			// 00 81. Zero is special-cased to four zero bytes because MBF marks zero with exponent
			// 0.
			return v == 0 ? new byte[4] : new[] { b[0], b[1], (byte)((b[3] & 0x80) | (b[2] & 0x7F)), (byte)((((b[3] & 0x7F) << 1) | (b[2] >> 7)) + 2) };
		}

		static void Put(byte[] b, int at, byte[] x) { Buffer.BlockCopy(x, 0, b, at, x.Length); }
		static void Put(byte[] b, int at, string s) { Put(b, at, Encoding.ASCII.GetBytes(s)); }
		/// <summary>
		/// The int overload writes the four bytes BitConverter yields in machine byte order. Put16
		/// keeps only the low 16 bits, so 70000 would be stored as 4464.
		/// </summary>
		static void Put(byte[] b, int at, int v) { Put(b, at, BitConverter.GetBytes(v)); }
		static void Put16(byte[] b, int at, int v) { Put(b, at, BitConverter.GetBytes((ushort)v)); }

		/// <summary>
		/// CSI master records are filled with spaces, so text fields a test does not set read as
		/// blanks rather than zero bytes.
		/// </summary>
		static byte[] Spaces(int n) { return Enumerable.Repeat((byte)' ', n).ToArray(); }

		/// <summary>
		/// The parts are concatenated in the order given, so the header must come first, then the
		/// records.
		/// </summary>
		void Write(string name, params byte[][] parts) { File.WriteAllBytes(Path.Combine(dir, name), parts.SelectMany(x => x).ToArray()); }

		/// <summary>32-byte .dta record: O/H/L/C 1200/1300/1100/1250, TVol 5000, TOI 6000, CVol 700, COI 800, with one high byte for all four.</summary>
		static byte[] DtaRecord(float date, byte hi)
		{
			var r = new byte[32];
			Put(r, 0, Mbf(date));
			r[4] = 2;
			Put16(r, 5, 1200); Put16(r, 7, 1300); Put16(r, 9, 1100); Put16(r, 11, 1250);
			Put16(r, 17, 5000); Put16(r, 20, 6000); Put16(r, 23, 700); Put16(r, 26, 800);
			// Each volume and open-interest field is three bytes: a 16-bit low part at 17, 20, 23
			// or 26 and a high byte two places later. The high byte adds hi × 65536 to the field,
			// so with hi 1, 5000 reads back as 70536.
			r[19] = r[22] = r[25] = r[28] = hi;
			return r;
		}

		/// <summary>
		/// Walks the master index, numbering entries from 1, until ReadRecord returns null or a
		/// record whose EOF flag is set. It then reads every data record of each listed file with
		/// the given hi_num. The tests expect entry 1 to open f001.dta.
		/// </summary>
		static List<Tuple<CSI.DataFileModel, List<CSI.DataRecordModel>>> ReadCsi(string path, int hi_num)
		{
			var files = new List<Tuple<CSI.DataFileModel, List<CSI.DataRecordModel>>>();
			using (var x = new CSI.IndexReader(path))
			{
				CSI.MASTER_REC r;
				for (int i = 1; (r = x.ReadRecord()) != null && !r.EOF; i++)
				{
					var f = new CSI.DataFileModel(r, path, i);
					// ToList runs the lazy Select while the RecordReader is still open; without it
					// the records would only be read after Dispose.
					using (var rr = new CSI.RecordReader(f))
						files.Add(Tuple.Create(f, Enumerable.Range(0, rr.RecordCount).Select(k => rr.ReadRecord(hi_num)).ToList()));
				}
			}
			return files;
		}

		[Fact]
		public void CsiClassicDirectoryReadsBackWithTotalsHighBytes()
		{
			var m = Spaces(64);
			// Classic master entry: the name at 4, the text at 24 from which the test expects the
			// description "D 202403", and the symbol at 45. Every other byte stays a space.
			Put(m, 0, "0123"); Put(m, 4, "TEST WHEAT"); Put(m, 24, "D0324 2"); Put(m, 38, "S"); Put(m, 45, "ABC"); Put(m, 51, "020");
			var eof = Spaces(64);
			// The terminating entry; ReadCsi stops at it, and Single below requires exactly one
			// file before it.
			Put(eof, 0, "9999"); Put(eof, 51, "0");
			Write("QMASTER", m, eof);
			var h = new byte[32];
			// In the header, both leading MBF values are 3 for the two data records that follow,
			// and the first and last dates are at 16 and 20. The assertions expect the date values
			// 1240102 and 1240103 to read as 2 and 3 January 2024.
			Put(h, 0, Mbf(3)); Put(h, 4, Mbf(3)); Put(h, 16, Mbf(1240102)); Put(h, 20, Mbf(1240103)); Put(h, 24, "0");
			Write("f001.dta", h, DtaRecord(1240102, 0), DtaRecord(1240103, 1));

			// hi_num 2 is used here with bytes 29 and 31 left at zero, so no extra price bits are
			// added. Raw 1200 is expected back as 120000.
			var file = ReadCsi(dir, 2).Single();
			var item = new DataListItemModel(file.Item1);
			Assert.Equal(new[] { "TEST WHEAT", "ABC", "D 202403", Path.Combine(dir, "f001.dta") }, new[] { item.Name, item.Symbol, item.Description, item.FilePath });
			var rs = file.Item2;
			Assert.Equal(new[] { new DateTime(2024, 1, 2), new DateTime(2024, 1, 3) }, rs.Select(x => x.Date));
			Assert.All(rs, x => Assert.Equal(new int?[] { 120000, 130000, 110000, 125000 }, new[] { x.Open, x.High, x.Low, x.Close }));
			Assert.Equal(new int?[] { 5000, 6000, 700, 800 }, new[] { rs[0].TotalVolume, rs[0].TotalOpenInterest, rs[0].ContractVolume, rs[0].ContractOpenInterest });
			// Each 3-byte field takes its own high byte: 19, 22, 25 and 28.
			Assert.Equal(new int?[] { 70536, 71536, 66236, 66336 }, new[] { rs[1].TotalVolume, rs[1].TotalOpenInterest, rs[1].ContractVolume, rs[1].ContractOpenInterest });
		}

		[Fact]
		public void CsiExtendedDirectoryReadsDt2()
		{
			// An extended QMASTER2 entry is 128 bytes of binary fields, with the name padded to 40
			// characters at 20.
			var m = new byte[128];
			Put(m, 0, 7); Put16(m, 12, 2); Put(m, 16, "D"); Put(m, 18, "0"); Put(m, 20, "TEST CORN".PadRight(40));
			var eof = new byte[128];
			// The end record is told apart from the entry only by '9' at offset 18, where the
			// entry carries '0'.
			Put(eof, 18, "9");
			Write("QMASTER2", m, eof);
			var h = new byte[68];
			// .dt2 headers and records are 68 bytes of plain 32-bit integers rather than MBF, and
			// the date is read directly as yyyymmdd. Contract volume and OI sit at 36 and 40,
			// total volume and OI at 44 and 48, as the assertion order shows.
			Put(h, 0, 2); Put(h, 4, 2); Put(h, 16, 20240102); Put(h, 20, 20240102);
			var r = new byte[68];
			Put(r, 0, 20240102); Put(r, 8, 1200); Put(r, 12, 1300); Put(r, 16, 1100); Put(r, 20, 1250);
			Put(r, 36, 700); Put(r, 40, 800); Put(r, 44, 5000); Put(r, 48, 6000);
			Write("f001.dt2", h, r);

			var file = ReadCsi(dir, 2).Single();
			Assert.True(file.Item1.IsExtended);
			Assert.Equal("TEST CORN", file.Item1.Name);
			var x = file.Item2.Single();
			Assert.Equal(new DateTime(2024, 1, 2), x.Date);
			Assert.Equal(new int?[] { 120000, 130000, 110000, 125000, 5000, 6000, 700, 800 },
				new[] { x.Open, x.High, x.Low, x.Close, x.TotalVolume, x.TotalOpenInterest, x.ContractVolume, x.ContractOpenInterest });
		}

		/// <summary>Four implied decimals per conversion factor; bytes 29 and 31 add price bits by hi_num.</summary>
		[Theory]
		[InlineData(0, 1250, 0, 0, 12500000)]
		[InlineData(2, 1234, 0, 0, 123400)]
		[InlineData(5, 1234, 0, 0, 1234)]
		[InlineData(-1, 1203, 0, 0, 1203750)]
		[InlineData(-3, 1216, 0, 0, 125000)]
		[InlineData(7, 1234, 0, 0, null)]
		[InlineData(2, 1250, 3, 2, 98429000)]
		[InlineData(2, 1250, 3, 1, 19785800)]
		public void CsiPriceScaling(int cf, int raw, int ext, int hi_num, int? close)
		{
			// The test starts from a record whose high bytes are all zero, puts the raw close into
			// its 16-bit slot at 11, and puts the same ext value into bytes 29 and 31.
			var r = DtaRecord(1240102, 0);
			Put16(r, 11, raw);
			r[29] = r[31] = (byte)ext;
			// At four implied decimals, cf 2 turns 1234 into 123400 (12.34) and cf 0 multiplies by
			// 10000; cf 5 leaves 1234 as it is. cf -1 turns 1203 into 1203750, which is 120 3/8;
			// cf -3 turns 1216 into 125000, which is 12 16/32; cf 7 gives null. With ext 3, hi_num
			// 1 adds 3 × 65536 to 1250 (197858 × 100), and hi_num 2 adds 15 × 65536 (984290 ×
			// 100).
			Assert.Equal(close, new CSI.DataRecordModel(r, cf, hi_num).Close);
		}

		void WriteComputrac(int recordLength, int fieldCount)
		{
			// MASTER is a 53-byte header followed by one 53-byte entry. Bytes 0 and 2 of the
			// header are set to 1, and the tests expect EntryCount 1.
			var head = new byte[53];
			head[0] = head[2] = 1;
			var e = new byte[53];
			// The entry is for file 1 (f1.dat). Byte 3 holds the record length and byte 4 the
			// field count; the length must be 4 × count, one MBF float per field, or ReadRecord
			// rejects the entry.
			e[0] = 1; e[3] = (byte)recordLength; e[4] = (byte)fieldCount;
			// The start and end dates are MBF values at 25 and 29, and the text at 33 is where the
			// test expects the symbol TST and the leading "D" of the description to come from.
			Put(e, 7, "TEST STOCK".PadRight(16)); Put(e, 25, Mbf(1240102)); Put(e, 29, Mbf(1240103)); Put(e, 33, "D  TST".PadRight(17));
			Write("MASTER", head, e);
		}

		/// <summary>The .dop layout (x100 prices, VOL and OI swapped) applies only when it exists and the reader is asked to use it.</summary>
		[Theory]
		[InlineData(false, true, 125000, 122500, 5000, 6000)]
		[InlineData(true, false, 125000, 122500, 5000, 6000)]
		[InlineData(true, true, 1250, 1225, 6000, 5000)]
		public void ComputracDirectoryReadsWithAndWithoutDescriptor(bool dopFile, bool useDop, int open, int close, int vol, int oi)
		{
			// 28 bytes are 7 MBF fields: date, open, high, low, close and two volume-type fields.
			WriteComputrac(28, 7);
			var h = new byte[28];
			// The data file's first record is a header; bytes 0 and 2 hold 3 for the two data
			// records that follow.
			h[0] = h[2] = 3;
			// Each record is seven MBF floats in field order. In the default layout 12.5 and 12.25
			// come back as 125000 and 122500; under the .dop factor of 100 they come back as 1250
			// and 1225.
			var recs = new[] { 1240102f, 1240103f }.Select(d => new[] { d, 12.5f, 13f, 11f, 12.25f, 5000f, 6000f }.SelectMany(Mbf).ToArray()).ToArray();
			Write("f1.dat", new[] { h }.Concat(recs).ToArray());
			// Each .dop line gives a field name and two numbers, and OI is listed before VOL.
			// Under the descriptor, the sixth float (5000) is therefore read as open interest and
			// the seventh (6000) as volume, with the blank line not taking a field position.
			if (dopFile)
				File.WriteAllText(Path.Combine(dir, "f1.dop"), "\"DATE\",0,0\n\"OPEN\",100,0\n\"HIGH\",100,0\n\"LOW\",100,0\n\"CLOSE\",100,0\n\n\"OI\",0,0\n\"VOL\",0,0\n");

			CT.DataFileModel f;
			// The index is closed before the data file is opened, so RecordReader has only the
			// DataFileModel to go on.
			using (var x = new CT.IndexReader(dir))
			{
				Assert.Equal(1, x.EntryCount);
				f = new CT.DataFileModel(x.ReadRecord(), dir);
			}
			var item = new DataListItemModel(f);
			Assert.Equal(new[] { "TEST STOCK", "TST", "D 20240102-20240103" }, new[] { item.Name, item.Symbol, item.Description });
			using (var rr = new CT.RecordReader(f))
			{
				var rs = Enumerable.Range(0, rr.RecordCount).Select(k => rr.ReadRecord(useDop)).ToList();
				Assert.Equal(new[] { new DateTime(2024, 1, 2), new DateTime(2024, 1, 3) }, rs.Select(x => x.Date));
				// Only total volume and total OI are filled; the contract fields are expected to
				// be null in every case.
				Assert.All(rs, x => Assert.Equal(new int?[] { open, close, vol, oi, null, null }, new[] { x.Open, x.Close, x.TotalVolume, x.TotalOpenInterest, x.ContractVolume, x.ContractOpenInterest }));
			}
		}

		[Fact]
		public void ComputracEntryWhoseRecordLengthIsNotFourTimesFieldCountIsRejected()
		{
			// 24 is not 4 × 7 = 28, so ReadRecord throws FormatException instead of returning the
			// entry.
			WriteComputrac(24, 7);
			using (var x = new CT.IndexReader(dir))
				Assert.Throws<FormatException>(() => x.ReadRecord());
		}

		[Fact]
		public void ComputracEntryWithBlankDatesIsListedWithoutDates()
		{
			WriteComputrac(28, 7);
			string path = Path.Combine(dir, "MASTER");
			var b = File.ReadAllBytes(path);
			// Offset 53 skips the header, and the 8 cleared bytes cover both MBF dates at 25 and
			// 29. Since zero bytes encode 0, the reader reports both dates as DateTime.MinValue
			// rather than null.
			Array.Clear(b, 53 + 25, 8);
			File.WriteAllBytes(path, b);
			using (var x = new CT.IndexReader(dir))
			{
				var f = new CT.DataFileModel(x.ReadRecord(), dir);
				Assert.Equal(new DateTime?[] { DateTime.MinValue, DateTime.MinValue }, new[] { f.StartDate, f.EndDate });
			}
		}

		/// <summary>Thursday 11 Jan 2024 plus one workday is Friday; the weekend is stepped over forward and back.</summary>
		[Theory]
		[InlineData("2024-01-11", 1, "2024-01-12")]
		[InlineData("2024-01-12", 1, "2024-01-15")]
		[InlineData("2024-01-09", -1, "2024-01-08")]
		[InlineData("2024-01-08", -1, "2024-01-05")]
		public void AddFiveDaysWeekWorkdaysSkipsWeekends(string start, double days, string end)
		{
			// InvariantCulture makes the ISO date strings parse the same under any machine
			// culture.
			Assert.Equal(DateTime.Parse(end, CultureInfo.InvariantCulture), DateTimeUtils.AddFiveDaysWeekWorkdays(DateTime.Parse(start, CultureInfo.InvariantCulture), days));
		}

		[Theory]
		[InlineData("2024-01-08", "2024-01-15", null, 5)]
		[InlineData("2024-01-15", "2024-01-08", null, -5)]
		[InlineData("2024-01-08", "2024-01-08", null, 0)]
		[InlineData("2024-01-05", "2024-01-08", null, 1)]
		[InlineData("2024-01-06", "2024-01-09", null, 1)]
		[InlineData("2024-01-08T12:00", "2024-01-09", null, 0.5)]
		[InlineData("2024-01-08", "2024-01-15", "2024-01-10", 4)]
		[InlineData("2024-01-09T12:00", "2024-01-11", "2024-01-09", 1)]
		public void GetFiveDaysWeekWorkdaysCountsWorkdays(string start, string end, string holiday, double days)
		{
			// A missing holiday is passed as a null list, not as an empty array.
			var hs = holiday == null ? null : new[] { DateTime.Parse(holiday, CultureInfo.InvariantCulture) };
			// Saturday 6 to Tuesday 9 counts only Monday 8, giving 1, and Monday noon to Tuesday
			// counts half a day. A holiday on Wednesday 10 cuts Monday 8 to 15 from 5 to 4. From
			// Tuesday noon to Thursday with Tuesday a holiday, only Wednesday counts. The last
			// argument compares to six decimal places.
			Assert.Equal(days, DateTimeUtils.GetFiveDaysWeekWorkdays(DateTime.Parse(start, CultureInfo.InvariantCulture), DateTime.Parse(end, CultureInfo.InvariantCulture), hs), 6);
		}
	}
}
