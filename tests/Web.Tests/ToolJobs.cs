/*
 * Exercises the tool receipt, tool issue and transfer-set pages end to end. Each test posts rowset
 * XML built by Doc, Head and Line to a page's save endpoint, checks the reply text, then reads
 * stock and records straight from the database through Web. Receipts and issues answer "ok:" plus
 * the document number, which later posts reuse with editmode 2 to change the document or 3 to
 * delete it. xUnit builds a new instance for each test, so the constructor's wipe-and-reseed gives
 * every test the same starting numbers.
 */
using System;
using System.Linq;
using System.Xml;
using Xunit;

// Tool receipt (agttoolin), tool issue (agttoolout), transfer sets and the GT parameter page, over HTTP.
// Master data keys start with T8; header vendor T8V1 is an own store (storetype 2), line vendor T8V2 is not.
public class ToolJobs
{
	/// <summary>
	/// Page paths relative to Web.Root; In and Out share the same save and read protocol and differ
	/// only in the key attribute name.
	/// </summary>
	const string In = "alroto/GT/agttoolinEditItem.aspx", Out = "alroto/GT/agttooloutEditItem.aspx", Set = "alroto/GT/agtgettransetEditItem.aspx";
	/// <summary>
	/// Fills the header's dodt; the bad-date test swaps exactly this text for a date the database
	/// refuses.
	/// </summary>
	static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

	/// <summary>
	/// Wipes every T8-keyed row and reseeds, so stock always starts at 5 at T8V1, 10 at T8V2 and
	/// 100 good per part.
	/// </summary>
	public ToolJobs()
	{
		// Alerts, lines and history go before headers because every subquery finds the documents
		// through the header's vendno; the Replace turns the in-key column into tooloutno for the
		// out tables and changes nothing for "in".
		foreach (var d in new[] { "in", "out" })
			Web.Sql($"delete asyalert where refno in (select toolinno from agttool{d}h where vendno like 'T8%');delete agttool{d}i where toolinno in (select toolinno from agttool{d}h where vendno like 'T8%');delete agttool{d}hist where toolinno in (select toolinno from agttool{d}h where vendno like 'T8%');delete agttool{d}h where vendno like 'T8%'".Replace("toolinno", "tool" + d + "no"));
		// The pattern %T8V% comes in as @p0 to clear deletion-log rows whose remark mentions these
		// vendors; child tables are emptied before the tables they refer to.
		Web.Sql("delete asydellog where remark like @p0;delete agtgettranseti where setid like 'T8%';delete agtgettranseth where setid like 'T8%';delete abaprodtool where partno like 'T8%';delete abaprodunit where partno like 'T8%';delete astxlstore where partno like 'T8%';delete astinstore where partno like 'T8%';delete abaproddocu where partno like 'T8%';delete aacvend where vendno like 'T8%';delete asyuser where userno like 'T8%';delete aacvoluser where volno like 'T8%';delete agmipxinfo where compid like 'T8%'", "%T8V%");
		Web.Sql("insert asyuser(userno,lname) values('T8U','Tool Tester')");
		// T8V3 is never given stock; it only appears as a ship-to on a tool link.
		Web.Sql("insert aacvend(vendno,vendname,storetype) values('T8V1','Own store','2'),('T8V2','Line vendor',''),('T8V3','Third vendor','')");
		// "P'3" carries a single quote so a part number must survive SQL quoting on the server.
		foreach (var p in new[] { "P1", "P2", "P'3", "C1", "C2", "C3", "T1", "T2", "T3" })
			Web.Sql("insert abaproddocu(partno,partdesc) values(@p0,@p1)", "T8" + p, "desc " + p);
		// Every worked stock number below starts here: 100 good, 100 net, 0 on order, 5 in store
		// at T8V1 and 10 at T8V2.
		foreach (var p in new[] { "T8P1", "T8P2", "T8P'3" })
			Web.Sql("insert astinstore(partno,ppartno,goodqty,onpdqty,netqty) values(@p0,'',100,0,100);insert astxlstore(vendno,partno,ppartno,qty) values('T8V1',@p0,'',5),('T8V2',@p0,'',10)", p);
		// Only T8P1 gets units (two), which is why the first receipt line reads back 2 nested unit
		// rows and the second 0.
		Web.Sql("insert abaprodtool(partno,cpartno,toolno,shiptono) values('T8P1','T8C1','T8T1','T8V2'),('T8P1','T8C1','T8T2','T8V1'),('T8P2','T8C2','T8T3','T8V3'),('T8P2','T8C3','T8T1','T8V2');insert abaprodunit(partno,unit,unitrate) values('T8P1','T8A',1),('T8P1','T8B',12)");
	}

	// rowset document: header row with its lines nested, as the client script posts it
	static string Doc(string head, params string[] lines)
	{
		// With no lines the header row is emitted with an empty body, which is what the delete
		// posts send.
		return "<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data><z:row " + head + ">"
			+ string.Concat(lines.Select(l => "<z:row " + l + "/>")) + "</z:row></rs:data></xml>";
	}

	static string Head(string key, string no, string editmode)
	{
		// The key attribute name is a parameter because receipt uses toolinno and issue tooloutno;
		// an empty number with editmode 1 creates a document.
		return $"{key}=\"{no}\" refno=\"T8R\" dodt=\"{Today}\" doby=\"T8U\" vendno=\"T8V1\" partno=\"T8P1\" pdqty=\"1\" createby=\"T8U\" lasteditby=\"T8U\" deldoby=\"T8U\" editmode=\"{editmode}\"";
	}

	static string Line(string part, int sortno, double qty, string editmode, string seqno = "")
	{
		// seqno stays empty for new lines; changed or dropped lines must carry the seqno read back
		// from the page.
		return $"seqno=\"{seqno}\" partno=\"{part}\" sortno=\"{sortno}\" osortno=\"0\" qty=\"{qty}\" unit=\"PCS\" unitrate=\"1\" vendno=\"T8V2\" dealno=\"0\" createby=\"T8U\" lasteditby=\"T8U\" routetype=\"\" ppartno=\"\" editmode=\"{editmode}\"";
	}

	static double Stock(string vend, string part)
	{
		return Convert.ToDouble(Web.Scalar("select qty from astxlstore where vendno=@p0 and partno=@p1 and ppartno=''", vend, part));
	}

	/// <summary>
	/// Invariant culture keeps the parse of page attributes independent of the machine's locale.
	/// </summary>
	static double Num(string s) { return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

	static XmlNodeList Lines(string xml, out XmlElement head)
	{
		var doc = Web.Xml(xml);
		// The path also matches unit rows nested inside lines, but SelectSingleNode returns the
		// first match in document order, the header.
		head = (XmlElement)doc.SelectSingleNode("//rs:data/z:row", Web.Ns(doc));
		// Unit rows sit under an rs:data inside a line, not directly under a line row, so this
		// returns only the lines.
		return doc.SelectNodes("//rs:data/z:row/z:row", Web.Ns(doc));
	}

	static string Save(string page, string doc)
	{
		// Replies are "ok:" plus the number, or an error text such as "er:212".
		return Web.Post(page + "?save=1", doc);
	}

	[Fact]
	public void Receipt_create_change_delete_moves_stock()
	{
		string r = Save(In, Doc(Head("toolinno", "", "1"), Line("T8P1", 1, 2, "1"), Line("T8P2", 2, 3, "1")));
		Assert.StartsWith("ok:", r);
		// Skips the three characters of "ok:" to leave the document number.
		string no = r.Substring(3);
		Assert.True(Convert.ToBoolean(Web.Scalar("select dook from agttoolinh where toolinno=@p0", no)));
		// signing moves each line's qty from the header vendor to the line vendor; the own store's goods go on order
		Assert.Equal(new[] { 3.0, 12, 2, 13 }, new[] { Stock("T8V1", "T8P1"), Stock("T8V2", "T8P1"), Stock("T8V1", "T8P2"), Stock("T8V2", "T8P2") });
		// goodqty 100 minus the 2 received of T8P1 gives 98, and onpdqty goes from 0 to 2.
		Assert.Equal(98.0, Convert.ToDouble(Web.Scalar("select goodqty from astinstore where partno='T8P1'")));
		Assert.Equal(2.0, Convert.ToDouble(Web.Scalar("select onpdqty from astinstore where partno='T8P1'")));

		var lines = Lines(Web.Get(In + "?toolinno=" + no), out var head);
		Assert.Equal("Own store", head.GetAttribute("vendname"));
		Assert.Equal("Tool Tester", head.GetAttribute("lname"));
		Assert.Equal(new[] { "T8P1", "T8P2" }, lines.Cast<XmlElement>().Select(e => e.GetAttribute("partno")));
		Assert.Equal(98, Num(((XmlElement)lines[0]).GetAttribute("goodqty")));
		// each line carries its part's units in a nested rs:data
		Assert.Equal(new[] { 2, 0 }, lines.Cast<XmlElement>().Select(e => e.SelectNodes("rs:data/z:row", Web.Ns(e.OwnerDocument)).Count));
		// Web.Get throws on an error status, so fetching the edit and list pages checks that they
		// render.
		Assert.Contains(no, Web.Get("alroto/GT/agttoolinEdit.aspx?editmode=2&flowtype=&toolinno=" + no));
		Web.Get("alroto/GT/agttoolinlist.aspx");

		// change: line 1 to 4, line 2 dropped; the old effect is undone and the new one applied
		var l1 = (XmlElement)lines[0]; var l2 = (XmlElement)lines[1];
		// Undoing the old effect returns both parts to 5/10; applying 4 of T8P1 gives 5-4=1 and
		// 10+4=14, while dropped T8P2 stays at 5/10.
		r = Save(In, Doc(Head("toolinno", no, "2"), Line("T8P1", 1, 4, "2", l1.GetAttribute("seqno")), Line("T8P2", 2, 3, "3", l2.GetAttribute("seqno"))));
		Assert.Equal("ok:" + no, r);
		Assert.Equal(new[] { 1.0, 14, 5, 10 }, new[] { Stock("T8V1", "T8P1"), Stock("T8V2", "T8P1"), Stock("T8V1", "T8P2"), Stock("T8V2", "T8P2") });
		Assert.Equal(1, Lines(Web.Get(In + "?toolinno=" + no), out head).Count);

		// A header-only post with editmode 3 deletes the whole receipt.
		r = Save(In, Doc(Head("toolinno", no, "3")));
		Assert.Equal("ok:" + no, r);
		Assert.Equal(new[] { 5.0, 10 }, new[] { Stock("T8V1", "T8P1"), Stock("T8V2", "T8P1") });
		Assert.Equal(100.0, Convert.ToDouble(Web.Scalar("select goodqty from astinstore where partno='T8P1'")));
		// netqty ends at 100 for both parts after create, change and delete.
		Assert.Equal(new[] { 100.0, 100 }, Web.Sql("select netqty from astinstore where partno in ('T8P1','T8P2') order by partno").Rows.Cast<System.Data.DataRow>().Select(x => Convert.ToDouble(x[0])));
		Assert.Null(Web.Scalar("select toolinno from agttoolinh where toolinno=@p0", no));
		// The deletion log records user T8U against the document number under the receipt
		// function.
		Assert.Equal("T8U", Web.Scalar("select userno from asydellog where refno=@p0 and funcno='GT_MANAGE_TOOLIN'", no));
	}

	[Fact]
	public void Receipt_of_a_part_number_with_a_quote_moves_its_stock()
	{
		// Same numbers as for T8P1: 5-2=3 at T8V1 and 10+2=12 at T8V2.
		Assert.StartsWith("ok:", Save(In, Doc(Head("toolinno", "", "1"), Line("T8P'3", 1, 2, "1"))));
		Assert.Equal(new[] { 3.0, 12 }, new[] { Stock("T8V1", "T8P'3"), Stock("T8V2", "T8P'3") });
	}

	[Fact]
	public void Receipt_undo_needs_the_line_vendor_stock()
	{
		string no = Save(In, Doc(Head("toolinno", "", "1"), Line("T8P1", 1, 2, "1"), Line("T8P2", 2, 3, "1"))).Substring(3);
		// Leaves T8V2 holding 1 of T8P2, less than the 3 the undo must take back.
		Web.Sql("update astxlstore set qty=1 where vendno='T8V2' and partno='T8P2'");
		Assert.Equal("er:212", Save(In, Doc(Head("toolinno", no, "3"))));
		Assert.Equal(no, Web.Scalar("select toolinno from agttoolinh where toolinno=@p0", no));
		// T8P1's line is not undone either: the refused delete leaves every line as it was.
		Assert.Equal(new[] { 3.0, 12 }, new[] { Stock("T8V1", "T8P1"), Stock("T8V2", "T8P1") });
	}

	[Fact]
	public void Issue_moves_stock_the_other_way_and_checks_it()
	{
		string r = Save(Out, Doc(Head("tooloutno", "", "1"), Line("T8P1", 1, 2, "1"), Line("T8P2", 2, 3, "1")));
		Assert.StartsWith("ok:", r);
		string no = r.Substring(3);
		// Stock moves the other way: T8P1 5+2=7 and 10-2=8; T8P2 5+3=8 and 10-3=7.
		Assert.Equal(new[] { 7.0, 8, 8, 7 }, new[] { Stock("T8V1", "T8P1"), Stock("T8V2", "T8P1"), Stock("T8V1", "T8P2"), Stock("T8V2", "T8P2") });
		var lines = Lines(Web.Get(Out + "?tooloutno=" + no), out var head);
		Assert.Equal("Own store", head.GetAttribute("vendname"));
		Assert.Equal(new[] { 2.0, 3 }, lines.Cast<XmlElement>().Select(e => Num(e.GetAttribute("qty"))));
		Assert.Contains(no, Web.Get("alroto/GT/agttooloutEdit.aspx?editmode=2&flowtype=&tooloutno=" + no));
		Web.Get("alroto/GT/agttooloutlist.aspx");

		// the line vendor has 7 of T8P2 left: issuing 9 more is refused, as are a date the database refuses and a
		// quantity that is no number; nothing is kept
		Assert.Equal("er:212", Save(Out, Doc(Head("tooloutno", "", "1"), Line("T8P1", 1, 1, "1"), Line("T8P2", 2, 9, "1"))));
		// The reply to a date the database refuses is the bare text "20".
		Assert.Equal("20", Save(Out, Doc(Head("tooloutno", "", "1").Replace(Today, "2026-02-30"), Line("T8P1", 1, 1, "1"))));
		// The Replace hits only the line's qty, not the header's pdqty; the reply is .NET's
		// format-error message.
		Assert.Equal("Input string was not in a correct format.", Save(Out, Doc(Head("tooloutno", "", "1"), Line("T8P1", 1, 1, "1").Replace("qty=\"1\"", "qty=\"2x\""))));
		// Every header uses T8V1, so a count of 1 means none of the three refused issues left a
		// header.
		Assert.Equal(1, Convert.ToInt32(Web.Scalar("select count(*) from agttoolouth where vendno='T8V1'")));
		Assert.Equal(new[] { 8.0, 7 }, new[] { Stock("T8V2", "T8P1"), Stock("T8V2", "T8P2") });

		// Deleting the issue puts T8P2 back to 5 and 10.
		Assert.Equal("ok:" + no, Save(Out, Doc(Head("tooloutno", no, "3"))));
		Assert.Equal(new[] { 5.0, 10 }, new[] { Stock("T8V1", "T8P2"), Stock("T8V2", "T8P2") });
	}

	[Fact]
	public void Issue_tool_lookup_of_selected_parts_from_a_vendor()
	{
		// The vendor sits on rs:data as fvendno; each row marks whether the part and component
		// pair is selected.
		string sel = "<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data fvendno=\"T8V2\">"
			+ "<z:row selected=\"1\" partno=\"T8P1\" cpartno=\"T8C1\"/><z:row selected=\"1\" partno=\"T8P2\" cpartno=\"T8C2\"/><z:row selected=\"0\" partno=\"T8P2\" cpartno=\"T8C3\"/></rs:data></xml>";
		var doc = Web.Xml(Web.Post(Out + "?save=tool", sel));
		var rows = doc.SelectNodes("//rs:data/z:row", Web.Ns(doc)).Cast<XmlElement>();
		// For the two selected pairs the reply lists T8T1 and T8T3, each with its description from
		// abaproddocu; T8T2 is absent.
		Assert.Equal(new[] { "T8T1:desc T1", "T8T3:desc T3" }, rows.Select(e => e.GetAttribute("toolno") + ":" + e.GetAttribute("tooldesc")));
		// The page's reply must equal GetToolXML run directly on the same input and database,
		// compared by outer XML.
		Assert.Equal(doc.DocumentElement.OuterXml, Web.Xml(renrato.Components.GT.Vagttoolin.GetToolXML(Web.Xml(sel), Web.DBStr)).DocumentElement.OuterXml);

		doc = Web.Xml(Web.Post(Out + "?save=tool", sel.Replace("selected=\"1\"", "selected=\"0\"")));
		// With nothing selected the reply is an empty rs:data.
		Assert.Empty(doc.SelectSingleNode("//rs:data", Web.Ns(doc)).ChildNodes.Cast<XmlNode>());
	}

	[Fact]
	public void Transfer_set_save_read_change_delete()
	{
		// The header string stops inside the editmode attribute; each post appends the mode digit
		// and the closing quote.
		string head = "setid=\"T8S1\" setname=\"Tool set\" volno=\"T8U\" remark=\"\" createby=\"T8U\" lasteditby=\"T8U\" editmode=\"";
		string l1 = "webid=\"127.0.0.1:8091\" compid=\"C1\" sortno=\"2\" volno=\"T8U\" rate=\"50\" curcode=\"NTD\" odotlen=\"2\" pdotlen=\"3\"";
		string l2 = "webid=\"127.0.0.1:8092\" compid=\"C2\" sortno=\"1\" volno=\"T8U\" rate=\"100\" curcode=\"USD\" odotlen=\"0\" pdotlen=\"1\"";
		// Transfer-set saves reply a plain "ok" with no number.
		Assert.Equal("ok", Web.Post(Set + "?save=1", Doc(head + "1\"", l1, l2)));
		var lines = Lines(Web.Get(Set + "?setid=T8S1"), out var h);
		Assert.Equal("Tool set", h.GetAttribute("setname"));
		// Lines read back in sortno order, so l2 (sortno 1) comes before l1 (sortno 2).
		Assert.Equal(new[] { "C2", "C1" }, lines.Cast<XmlElement>().Select(e => e.GetAttribute("compid")));

		// Mode 2 replaces the lines with those posted, so C2 is gone and only C1 remains.
		Assert.Equal("ok", Web.Post(Set + "?save=1", Doc(head.Replace("Tool set", "Renamed") + "2\"", l1)));
		lines = Lines(Web.Get(Set + "?setid=T8S1"), out h);
		Assert.Equal("Renamed", h.GetAttribute("setname"));
		Assert.Equal("C1", lines.Cast<XmlElement>().Single().GetAttribute("compid"));
		// a line the database refuses undoes the whole change: name and lines stay as they were
		Assert.NotEqual("ok", Web.Post(Set + "?save=1", Doc(head.Replace("Tool set", "Lost") + "2\"", l2.Replace("rate=\"100\"", "rate=\"abc\""))));
		// After the refused "abc" rate, the read shows the earlier name and line.
		lines = Lines(Web.Get(Set + "?setid=T8S1"), out h);
		Assert.Equal("Renamed", h.GetAttribute("setname"));
		Assert.Equal("C1", lines.Cast<XmlElement>().Single().GetAttribute("compid"));

		// a post without a header row is answered with the error text, not ok
		Assert.NotEqual("ok", Web.Post(Set + "?save=1", "<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data/></xml>"));

		// Mode 3 with a header only removes the header and its lines.
		Assert.Equal("ok", Web.Post(Set + "?save=1", Doc(head + "3\"")));
		Assert.Null(Web.Scalar("select setid from agtgettranseti where setid='T8S1'"));
		Assert.Null(Web.Scalar("select setid from agtgettranseth where setid='T8S1'"));
	}

	[Fact]
	public void Transfer_set_page_lists_users_and_companies()
	{
		// The two admin rows are inserted out of sortno order, and one row belongs to T8U.
		Web.Sql("insert aacvoluser(userno,rgttype,volno,volname,sortno) values('admin','USERRGT','T8VOL2','T8 second entry',2),('admin','USERRGT','T8VOL1','T8 first entry',1),('T8U','USERRGT','T8VOL3','T8 other user',3);insert agmipxinfo(compid,compname) values('T8CA','T8 Company A'),('T8CB','T8 Company B')");
		string page = Web.Get("alroto/GT/agtgettransetEdit.aspx?setid=T8S1");
		// "first entry" (sortno 1) must appear and come before "second entry", so the list follows
		// sortno, not insert order.
		Assert.True(page.IndexOf("T8 first entry") < page.IndexOf("T8 second entry") && page.IndexOf("T8 first entry") >= 0);
		Assert.DoesNotContain("T8 other user", page);
		// Companies are rendered as adjacent option elements whose value is the compid.
		Assert.Contains("<option value=\"T8CA\">T8 Company A</option><option value=\"T8CB\">T8 Company B</option>", page);
	}

	[Fact]
	public void Low_get_qty_parameter_page_shows_its_language_tags()
	{
		// The parameter page must render its heading from its language tags.
		Assert.Contains("<h2>最低申領數參數</h2>", Web.Get("GT/alroto/GT/agtlowgetqtypara.aspx"));
	}
}
