/*
 * Checks without a database how ConvertXml turns DataSets into rowset XML and how TypeCheck
 * converts strings. Set builds a one-table DataSet from a "name:Type" column list, and Rows
 * queries the result with the rs/z namespace manager ConvertXml supplies. The tests fix the text
 * forms of dates, booleans, nulls, Guids and decimals, the nesting of lines under a header, the
 * shape of empty results, and the tolerance PrecisionFormat gives stock checks.
 */
using System;
using System.Data;
using System.Xml;
using renrato.Components.common;
using Xunit;

// Rules of the shared classes that need no database: the rowset XML of ConvertXml and TypeCheck's conversions.
public class SharedRules
{
	static readonly Guid Id = new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301");

	static DataSet Set(string columns, params object[][] rows)
	{
		var t = new DataTable();
		// Types are short System names such as String or Decimal, since "System." is put in front
		// before Type.GetType.
		foreach (var c in columns.Split(',')) t.Columns.Add(c.Split(':')[0], Type.GetType("System." + c.Split(':')[1]));
		foreach (var r in rows) t.Rows.Add(r);
		var ds = new DataSet();
		ds.Tables.Add(t);
		return ds;
	}

	static XmlNodeList Rows(XmlDocument doc, string xpath)
	{
		return doc.SelectNodes(xpath, ConvertXml.getNamespaceManager_rsz(doc.NameTable));
	}

	[Fact]
	public void Header_holds_its_lines_and_a_line_its_units()
	{
		// note1 is DBNull so that a null attribute can be checked.
		var head = Set("getmatno:String,dodt:DateTime,dook:Boolean,remark:String,note1:String", new object[] { "GM1", new DateTime(2024, 1, 5), true, "", DBNull.Value });
		var lines = Set("seqno:Guid,partno:String,qty:Decimal", new object[] { Id, "P2", 1.5m }, new object[] { Guid.Empty, "P1", 3m });
		// The lines nest under the header row.
		XmlDocument doc = ConvertXml.AddChildNodes(head, lines);
		var line = (XmlElement)Rows(doc, "//rs:data/z:row/z:row")[0];
		// A unit rowset is imported under the first line as its own rs:data, the way line units
		// are sent.
		line.AppendChild(doc.ImportNode(ConvertXml.NodesToAttributes(Set("partno:String,unit:String", new object[] { "P2", "BOX" })).SelectSingleNode("//*[local-name()='data']"), true));

		var h = (XmlElement)Rows(doc, "//rs:data/z:row")[0];
		Assert.Equal(new[] { "GM1", "2024-01-05 00:00:00", "True" }, new[] { h.GetAttribute("getmatno"), h.GetAttribute("dodt"), h.GetAttribute("dook") });
		Assert.Equal(1, Rows(doc, "//z:row[@remark='' and @note1='']").Count);  // empty and null text kept as ""
		Assert.Equal("3F2504E0-4F89-11D3-9A0C-0305E82C3301", line.GetAttribute("seqno"));
		// Decimals drop trailing zeros: 1.5m gives 1.5 and 3m gives 3.
		Assert.Equal(new[] { "1.5", "3" }, new[] { line.GetAttribute("qty"), ((XmlElement)Rows(doc, "//z:row/z:row")[1]).GetAttribute("qty") });
		Assert.Equal(2, Rows(doc, "//z:row/z:row").Count);  // the unit row sits under rs:data, so it is no line
		Assert.Equal("BOX", ((XmlElement)Rows(doc, "//rs:data/z:row/z:row/rs:data/z:row")[0]).GetAttribute("unit"));
		// The string form carries no XML declaration.
		Assert.DoesNotContain("<?xml", ConvertXml.AddChildNodes2(head, lines));
	}

	[Fact]
	public void Empty_results_still_have_rs_data()
	{
		var none = Set("getmatno:String");
		// An empty table, an empty DataSet and a header table without rows all give an empty
		// rs:data, so lines are not written without a header.
		foreach (string xml in new[] { ConvertXml.NodesToAttributes2(none), ConvertXml.NodesToAttributes2(new DataSet()), ConvertXml.AddChildNodes2(none, Set("partno:String", new object[] { "P1" })) })
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			Assert.False(Rows(doc, "//rs:data")[0].HasChildNodes);
		}
	}

	[Fact]
	public void TypeCheck_conversions()
	{
		// A Guid is uppercased and put in braces, a braced one is kept, and a blank one becomes
		// "".
		Assert.Equal("{3F2504E0-4F89-11D3-9A0C-0305E82C3301}", TypeCheck.ChkSeqno("3f2504e0-4f89-11d3-9a0c-0305e82c3301"));
		Assert.Equal("{3F2504E0-4F89-11D3-9A0C-0305E82C3301}", TypeCheck.ChkSeqno("{3F2504E0-4F89-11D3-9A0C-0305E82C3301}"));
		Assert.Equal("", TypeCheck.ChkSeqno(" "));
		// Clipped to the string's length, with "" for empty or null.
		Assert.Equal(new[] { "ok", "20", "", "", "2024-01-05" }, new[] { TypeCheck.SubString("ok:GM1", 0, 2), TypeCheck.SubString("20", 0, 10),
			TypeCheck.SubString("", 0, 2), TypeCheck.SubString(null, 0, 2), TypeCheck.SubString("2024-01-05 10:00:00", 0, 10) });
		// Empty or unparsable text gives 0.
		Assert.Equal(new[] { 0, 0, 2.5, -1e-5 }, new[] { TypeCheck.ToDouble(""), TypeCheck.ToDouble("x"), TypeCheck.ToDouble("2.5"), TypeCheck.ToDouble("-1E-05") });
		Assert.True(TypeCheck.IsDate("2024-01-05 10:00:00"));
		Assert.False(TypeCheck.IsDate(""));
		Assert.False(TypeCheck.IsDate("2024-13-45"));
	}

	[Fact]
	public void PrecisionFormat_lets_exactly_the_whole_stock_go()
	{
		// For precision "1" and 3 decimals the tolerance is -0.001: stock minus the amount taken
		// below it is too much, so 5 - 5.0004 = -0.0004 passes and 5 - 5.01 = -0.01 does not.
		double tol = TypeCheck.PrecisionFormat("1", 3);
		Assert.Equal(-0.001, tol, 12);
		Assert.False(5 - 5.0 < tol);
		Assert.False(5 - 5.0004 < tol);
		Assert.True(5 - 5.01 < tol);
	}
}
