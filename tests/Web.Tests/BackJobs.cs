/*
 * Integration tests that post ADO rowset XML documents to the getback pages, then check the
 * replies and the resulting database rows through the Web helper. The constructor deletes every BJ
 * row and seeds users, vendors, parts, stock and three BJP1 batches again before each test; the
 * database is the only shared state. Doc, Head and Line build documents; Save posts them, and
 * NewDoc also insists on an ok: reply and returns the new number. Rows and Lines read documents
 * back, and Search, Bat and BatDoc drive the batch-pick pages. Tests that add a flow rule or
 * change a company parameter undo it in finally so later tests start from the seed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Xunit;

// Getback (VAgtgetback, 登框申领单) and getback-check (VAgtgetbackchk, 入厂点退单) jobs over HTTP.
// Master data keys start with BJ; the documents carry refno BJ-R. Part BJP1 is batch-managed with three
// batches in stock (BJB1 from a product store-in, BJB2 and the expired BJB3 from store-ins), BJP2 is not.
public class BackJobs
{
	/// <summary>
	/// Every request except the print-search pages goes under G. NS declares the rs and z prefixes
	/// of the ADO persisted-rowset format that Doc writes and Rows queries.
	/// </summary>
	const string G = "alroto/GT/", NS = "xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"";
	/// <summary>
	/// These are the stseqno keys of the three BJP1 batches; the B7 prefix is what the cleanup
	/// matches with stseqno like 'B7%'.
	/// </summary>
	const string B1 = "B7000000-0000-0000-0000-000000000001", B2 = "B7000000-0000-0000-0000-000000000002", B3 = "B7000000-0000-0000-0000-000000000003";
	/// <summary>
	/// Computed once as yyyy-MM-dd, this is the default document date in Head and the date given to
	/// new auto-allocation rows.
	/// </summary>
	static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
	static readonly CultureInfo IC = CultureInfo.InvariantCulture;

	public BackJobs()
	{
		// These subqueries find every BJ getback and check number. The detail and log deletes that
		// use them must run before the header deletes, because once the agtgetbackh or
		// agtgetbackchkh rows are gone the subqueries find nothing and child rows would stay
		// behind.
		const string gb = "(select getbackno from agtgetbackh where refno like 'BJ%')", gc = "(select getbackchkno from agtgetbackchkh where refno like 'BJ%')";
		// Cleanup runs before each test rather than after it, so a test that failed midway leaves
		// nothing to break the next. The final delete removes the 1990 closing row seeded below.
		Web.Sql("delete asyflow where cond like '%BJ%';delete asyalert where refno in " + gb + " or refno in " + gc + " or refno in (select inbackno from ainbackh where vendno like 'BJ%');"
			+ "delete agtgetbackibat where seqno in (select convert(varchar(38),seqno) from agtgetbacki where getbackno in " + gb + ") or stseqno like 'B7%';"
			+ "delete agtgetbackchkibat where stseqno like 'B7%';delete agtgetmatibattmp where stseqno like 'B7%';delete aotbackibat where stseqno like 'B7%';"
			+ "delete agtgetbackauto where partno like 'BJ%';delete agtgetbackhist where getbackno in " + gb + ";delete agtgetbacki where getbackno in " + gb + ";delete agtgetbackh where refno like 'BJ%';"
			+ "delete agtgetbackchkchk where backchkno in " + gc + ";delete agtgetbackchkhist where getbackchkno in " + gc + ";delete agtgetbackchki where getbackchkno in " + gc + ";delete agtgetbackchkh where refno like 'BJ%';"
			+ "delete ainbacki where partno like 'BJ%';delete ainbackh where vendno like 'BJ%';delete aotbacki where otbackno like 'BJ%';delete aotbackh where otbackno like 'BJ%';delete asydellog where remark like '%BJV%';"
			+ "delete astxlbat where stseqno like 'B7%';delete apiprodi where pdno like 'BJ%';delete ainstoi where instono like 'BJ%';delete astxlstore where partno like 'BJ%';delete astinstore where partno like 'BJ%';"
			+ "delete abaprodunit where partno like 'BJ%';delete apdprodmat where partno like 'BJ%';delete apdprodi where pdno like 'BJ%';delete abaproddocu where partno like 'BJ%';delete abaunit where unitno like 'BJ%';delete aacvend where vendno like 'BJ%';delete asyuser where userno like 'BJ%';delete asttotstofh where dodt<'1991-01-01'");
		// BJV2 has storetype 2 and is the vendor refused with code 92, and BJP'3 is inserted with
		// a doubled quote so that its part number is BJP'3. BJP1 and BJP2 start with 100 and 50
		// good in the main store and 40 each held for BJV1. The asttotstofh row dated 1990-01-31
		// puts earlier dates in a closed period, which gives er:01.
		Web.Sql("insert asyuser(userno,lname) values('BJU1','Back Tester');insert aacvend(vendno,vendname,storetype) values('BJV1','Back vendor','1'),('BJV2','Own store','2');"
			+ "insert abaunit(unitno,unitdesc) values('BJU','piece'),('BJBOX','box');insert abaproddocu(partno,partdesc,unit,stbat) values('BJP1','Batch part','BJU',1),('BJP2','Plain part','BJU',0),('BJP''3','Quoted part','BJU',1);"
			+ "insert abaprodunit(partno,unit,unitrate) values('BJP1','BJU',1),('BJP1','BJBOX',12),('BJP2','BJU',1);insert astinstore(partno,ppartno,goodqty) values('BJP1','',100),('BJP2','',50);"
			+ "insert astxlstore(vendno,partno,ppartno,qty) values('BJV1','BJP1','',40),('BJV1','BJP2','',40);insert asttotstofh(dodt) values('1990-01-31')");
		// Each batch shares its seqno with a source line: B1 with product store-in BJPD1, B2 with
		// store-in BJIN1 and B3 with BJIN2. These numbers come back as inno on saved picks. Expiry
		// years 2090, 2095 and 2000 make BJB3 the expired batch, and retqty starts equal to qty.
		Web.Sql("insert apiprodi(seqno,pdno,orefno,sendqty) values(@p0,'BJPD1','BJPO1',5);insert ainstoi(seqno,instono,orefno,sendqty) values(@p1,'BJIN1','BJPO2',10),(@p2,'BJIN2','BJPO3',4);"
			+ "insert astxlbat(stseqno,partno,stbatno,vendno,gooddt,qty,retqty) values(@p0,'BJP1','BJB1','BJV1','2090-01-01',5,5),(@p1,'BJP1','BJB2','BJV1','2095-01-01',10,10),(@p2,'BJP1','BJB3','BJV1','2000-01-01',4,4)", B1, B2, B3);
	}

	// rowset document: header row with its lines nested, as the client script posts it
	static string Doc(string head, params string[] lines)
	{
		// Lines are self-closed z:row elements nested inside the header z:row. A document with no
		// lines is just the header, which is how whole-document deletes and transfers are sent.
		return "<xml " + NS + "><rs:data><z:row " + head + ">" + string.Concat(lines.Select(l => "<z:row " + l + "/>")) + "</z:row></rs:data></xml>";
	}

	static string Head(string key, string no, string editmode, string remark = "", string dodt = null)
	{
		// editmode 1 with an empty number creates, 2 changes and 3 deletes; the transfer pages are
		// sent 0. remark is what the test flow rules match, and dodt falls back to Today.
		return $"{key}=\"{no}\" refno=\"BJ-R\" dodt=\"{dodt ?? Today}\" doby=\"BJU1\" vendno=\"BJV1\" remark=\"{remark}\" note1=\"\" partno=\"BJP1\" pdqty=\"0\" togetbackno=\"\" createby=\"BJU1\" lasteditby=\"BJU1\" deldoby=\"BJU1\" editmode=\"{editmode}\"";
	}

	static string Line(int sortno, string editmode, string part, double qty, string seqno = "", string orefno = "", string routetype = "", string vendno = "BJV1")
	{
		// qty is written through InvariantCulture so the decimal point is '.' under any culture,
		// and osortno is set to 1 only when an order reference is given.
		return $"seqno=\"{seqno}\" sortno=\"{sortno}\" editmode=\"{editmode}\" partno=\"{part}\" partdesc=\"{part} desc\" sizes=\"\" qty=\"{qty.ToString(IC)}\" unit=\"BJU\" unitrate=\"1\" orefno=\"{orefno}\" osortno=\"{(orefno == "" ? "" : "1")}\" oseqno=\"\" batno=\"\" vendno=\"{vendno}\" "
			+ $"matseqno=\"\" matsortno=\"\" remark=\"\" createby=\"BJU1\" lasteditby=\"BJU1\" ppartno=\"\" routetype=\"{routetype}\" pdpartno=\"\" badno=\"\" dealno=\"0\" sizeof=\"\" barqty=\"0\" peeqty=\"0\"";
	}

	/// <summary>
	/// Returns the page's raw reply: ok: followed by the number on success, or a code such as er:01
	/// or 40:1.
	/// </summary>
	static string Save(string where, string doc) { return Web.Post(G + "agtGetMatEditSave.aspx?where=" + where, doc); }

	static string NewDoc(string where, string remark, params string[] lines)
	{
		// An empty number with editmode 1 asks for a new document. The key attribute follows
		// where, so one helper serves both getbacks and checks.
		string re = Save(where, Doc(Head(where == "back" ? "getbackno" : "getbackchkno", "", "1", remark), lines));
		Assert.StartsWith("ok:", re);
		// Dropping the three-character ok: prefix leaves only the new document number.
		return re.Substring(3);
	}

	static XmlNodeList Rows(string xml, string path, out XmlElement head)
	{
		var doc = Web.Xml(xml);
		// The first z:row under rs:data is the header, and in agtItem replies the lines are nested
		// inside it.
		head = (XmlElement)doc.SelectSingleNode("//rs:data/z:row", Web.Ns(doc));
		return doc.SelectNodes(path, Web.Ns(doc));
	}

	static XmlElement[] Lines(string where, string no)
	{
		// The header is discarded; only the nested rows, the document lines, are returned in the
		// page's order.
		return Rows(Web.Get(G + "agtItem.aspx?where=" + where + "&no=" + no), "//rs:data/z:row/z:row", out _).Cast<XmlElement>().ToArray();
	}

	/// <summary>
	/// InvariantCulture makes numeric strings from XML and values from the database convert the
	/// same under any culture.
	/// </summary>
	static double Num(object v) { return Convert.ToDouble(v, IC); }

	/// <summary>
	/// Reads only the main store row, the one whose ppartno is empty.
	/// </summary>
	static double Good(string part) { return Num(Web.Scalar("select goodqty from astinstore where partno=@p0 and ppartno=''", part)); }

	static string Search(string key, string keyfield, string seqno = "", double qty = 0)
	{
		// KEYFIELD False asks for a proposal for part KEYFIELDVALUE on line seqno for quantity
		// qty. KEYFIELD True lists the picks already saved on document KEYFIELDVALUE, and an empty
		// key is answered with nokey.
		return $"<SEARCH KEYFIELDVALUE=\"{key}\" KEYFIELD=\"{keyfield}\" seqno=\"{seqno}\" qty=\"{qty.ToString(IC)}\" unitrate=\"1\" fstbatno=\"\" tstbatno=\"\" fgooddt=\"\" tgooddt=\"\"/>";
	}

	static string Bat(string seqno, string stseqno, double bqty, string editmode)
	{
		// seqno is the line's seqno, or its sortno while the line is not yet saved. editmode 1
		// adds a pick, 2 changes it and 3 deletes it.
		return $"seqno=\"{seqno}\" stseqno=\"{stseqno}\" vendno=\"BJV1\" bqty=\"{bqty.ToString(IC)}\" bunitrate=\"1\" createby=\"admin\" lasteditby=\"admin\" editmode=\"{editmode}\"";
	}

	/// <summary>
	/// Picks are posted under a header row naming the part; every test in this class picks BJP1.
	/// </summary>
	static string BatDoc(params string[] rows) { return Doc("partno=\"BJP1\"", rows); }

	// ---------------------------------------------------------------- getback

	[Fact]
	public void Getback_is_created_loaded_changed_and_deleted_signing_at_once()
	{
		// No flow rule matches, so both lines are posted when the document is saved.
		string no = NewDoc("back", "", Line(1, "1", "BJP1", 3), Line(2, "1", "BJP2", 4));
		var lines = Lines("back", no);
		Assert.Equal(new[] { "BJP1", "BJP2" }, lines.Select(l => l.GetAttribute("partno")));
		Assert.Equal(2, lines[0].SelectNodes("*/*").Count);  // units of measure nested under the line
		Assert.Equal("True", Web.Scalar("select dook from agtgetbackh where getbackno=@p0", no).ToString());
		Assert.Equal(103, Good("BJP1"));  // posted at once: the material is back in the store
		Assert.Equal(36, Num(Web.Scalar("select qty from astxlstore where vendno='BJV1' and partno='BJP2'")));

		// change: line 1 to 5, line 2 deleted with its batch picks (the braced seqno delete)
		string s2 = lines[1].GetAttribute("seqno");
		// The rows go into both the pick table and the pocket table so the line delete can be seen
		// to clear both.
		Web.Sql("insert agtgetbackibat(seqno,stseqno,vendno,sendqty) values(@p0,@p1,'BJV1',1);insert agtgetmatibattmp(seqno,stseqno,vendno,sendqty) values(@p0,@p1,'BJV1',1)", s2, B2);
		Assert.Equal("ok:" + no, Save("back", Doc(Head("getbackno", no, "2"), Line(1, "2", "BJP1", 5, lines[0].GetAttribute("seqno")), Line(2, "3", "BJP2", 4, s2))));
		Assert.Single(Lines("back", no));
		Assert.Equal(0L, Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackibat where seqno=@p0", s2)) + Convert.ToInt64(Web.Scalar("select count(*) from agtgetmatibattmp where seqno=@p0", s2)));
		Assert.Equal(105, Good("BJP1"));
		Assert.Equal(50, Good("BJP2"));

		// A header alone with editmode 3 deletes the whole document. BJP1 drops back to 100, and
		// the deletion is logged under deldoby BJU1.
		Assert.Equal("ok:" + no, Save("back", Doc(Head("getbackno", no, "3"))));
		Assert.Null(Web.Scalar("select getbackno from agtgetbackh where getbackno=@p0", no));
		Assert.Equal(100, Good("BJP1"));
		Assert.Equal("BJU1", Web.Scalar("select userno from asydellog where refno=@p0", no));
	}

	[Fact]
	public void Getback_under_flow_waits_with_an_alert_and_checks_its_batch_picks()
	{
		// The single flow step BJSTEP applies to getbacks whose remark is BJFLOW; finally removes
		// it so no other test inherits it.
		Web.Sql("insert asyflow(funcno,sortno,dotype,cond) values('GT_MANAGE_AGTGETBACK',99,'BJSTEP','remark=''BJFLOW''')");
		try
		{
			// a batch pick made before the save (placeholder seqno = sortno) that does not cover the line: er:31
			Assert.Equal("True", Web.Post(G + "agtgetbackbatqtysaveXML.aspx?typeno=backpart", BatDoc(Bat("1", B2, 2, "1"))));
			Assert.Equal("er:311", Save("back", Doc(Head("getbackno", "", "1", "BJFLOW"), Line(1, "1", "BJP1", 3))));
			// With an empty number, c1 clears this user's placeholder picks left over from the
			// refused save, as the count below confirms.
			Assert.Equal("True", Web.Get(G + "agtgetbackcheckbat.aspx?typeno=c1&getbackno="));
			Assert.Equal(0L, Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackibat where stseqno=@p0", B2)));

			// Saving with the BJFLOW remark makes the document wait unsigned, with an alert and a
			// history row for BJSTEP.
			string no = NewDoc("back", "BJFLOW", Line(1, "1", "BJP1", 3), Line(2, "1", "BJP2", 1));
			Assert.Equal("False", Web.Scalar("select dook from agtgetbackh where getbackno=@p0", no).ToString());
			Assert.Equal("BJSTEP", Web.Scalar("select dotype from asyalert where funcno='GT_MANAGE_AGTGETBACK' and refno=@p0", no));
			Assert.Equal("BJSTEP", Web.Scalar("select dotype from agtgetbackhist where getbackno=@p0", no));
			Assert.Equal(100, Good("BJP1"));  // not posted while it waits

			// changed so that no step applies any more: signed at once, alert gone
			Assert.Equal("ok:" + no, Save("back", Doc(Head("getbackno", no, "2"))));
			Assert.Equal("True", Web.Scalar("select dook from agtgetbackh where getbackno=@p0", no).ToString());
			Assert.Null(Web.Scalar("select refno from asyalert where funcno='GT_MANAGE_AGTGETBACK' and refno=@p0", no));
			Assert.Equal(103, Good("BJP1"));
		}
		finally { Web.Sql("delete asyflow where cond like '%BJ%'"); }
	}

	[Fact]
	public void Getback_save_refuses_closed_periods_unknown_orders_and_own_store_vendors()
	{
		// 1990-01-10 falls before the seeded 1990-01-31 closing row.
		Assert.Equal("er:01", Save("back", Doc(Head("getbackno", "", "1", "", "1990-01-10"), Line(1, "1", "BJP1", 1))));
		Assert.Equal("20", Save("back", Doc(Head("getbackno", "", "1", "", "2026-02-30"), Line(1, "1", "BJP1", 1))));  // the database refuses the date
		Assert.Equal("40:1", Save("back", Doc(Head("getbackno", "", "1"), Line(1, "1", "BJP1", 1, "", "BJNOPD"))));
		Assert.Equal("92:2", Save("back", Doc(Head("getbackno", "", "1"), Line(1, "1", "BJP2", 1), Line(2, "1", "BJP1", 1, "", "", "$", "BJV2"))));
		// None of the refused saves leaves a header row behind.
		Assert.Equal(0L, Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackh where refno like 'BJ%'")));
	}

	[Fact]
	public void Getback_batch_picks_are_proposed_saved_listed_and_kept_in_the_pocket_table()
	{
		// proposal for 8 of BJP1: first the product store-in batch (5), then the store-in batches by expiry; expired gets 0
		XmlElement h;
		// Stock is 5 in BJB1, 10 in BJB2 and 4 in the expired BJB3, so 5 + 0 + 3 covers the 8
		// asked and BJB2 is only partly used.
		var prop = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backpart", Search("BJP1", "False", "1", 8)), "//z:row/z:row", out h).Cast<XmlElement>().ToList();
		Assert.Equal("BJP1", h.GetAttribute("partno"));
		Assert.Equal(new[] { "BJB1:5", "BJB3:0", "BJB2:3" }, prop.Select(r => r.GetAttribute("stbatno") + ":" + Num(r.GetAttribute("bqty"))));
		Assert.Equal("nokey", Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backpart", Search("", "False")));
		// a batch gives what it still has in stock, not what it received
		Web.Sql("update astxlbat set retqty=2 where stseqno in (@p0,@p1)", B1, B2);
		// With retqty 2 in B1 and B2, the proposal totals 4, short of the 8 asked.
		prop = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backpart", Search("BJP1", "False", "1", 8)), "//z:row/z:row", out h).Cast<XmlElement>().ToList();
		Assert.Equal(new[] { "BJB1:2", "BJB3:0", "BJB2:2" }, prop.Select(r => r.GetAttribute("stbatno") + ":" + Num(r.GetAttribute("bqty"))));
		// Restores the seeded stock for the rest of the test.
		Web.Sql("update astxlbat set retqty=qty where stseqno in (@p0,@p1)", B1, B2);

		// the client saves the picks under the unsaved line's sortno; saving the document moves them onto the line
		Assert.Equal("True", Web.Post(G + "agtgetbackbatqtysaveXML.aspx?typeno=backpart", BatDoc(Bat("1", B1, 5, "1"), Bat("1", B2, 3, "1"))));
		// The placeholder picks, 5 + 3 = 8, match the line quantity that is now saved under sortno
		// 1.
		string no = NewDoc("back", "", Line(1, "1", "BJP1", 8));
		string seq = Lines("back", no)[0].GetAttribute("seqno");
		var picks = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backpart", Search(no, "True")), "//z:row/z:row", out h).Cast<XmlElement>().ToList();
		Assert.Equal(no, h.GetAttribute("getbackno"));
		// B2 came in with store-in BJIN1 and B1 with product store-in BJPD1, which gives these
		// inno values. OrderBy makes the check independent of the page's row order.
		Assert.Equal(new[] { "BJIN1:3", "BJPD1:5" }, picks.Select(r => r.GetAttribute("inno") + ":" + Num(r.GetAttribute("bqty"))).OrderBy(x => x));
		Assert.Equal(10, Num(Web.Scalar("select retqty from astxlbat where stseqno=@p0", B1)));  // posted: the batch took its 5 back

		// change one pick, delete the other
		Assert.Equal("True", Web.Post(G + "agtgetbackbatqtysaveXML.aspx?typeno=backpart", BatDoc(Bat(seq, B1, 4, "2"), Bat(seq, B2, 0, "3"))));
		// The B2 pick was deleted with editmode 3 and bqty 0, so only the changed B1 pick of 4
		// remains.
		Assert.Equal(4, Num(Web.Scalar("select sum(sendqty) from agtgetbackibat where seqno=@p0", seq)));
		// A blank quantity makes the save answer False.
		Assert.Equal("False", Web.Post(G + "agtgetbackbatqtysaveXML.aspx?typeno=backpart", BatDoc(Bat(seq, B3, 1, "1").Replace("bqty=\"1\"", "bqty=\"\""))));

		// d1 clears the user's leftover placeholders (not another user's) and copies the document's picks to the pocket table;
		// d2 drops the line's picks, c2 brings them back
		Web.Sql("insert agtgetbackibat(seqno,stseqno,vendno,sendqty,createby) values('7',@p0,'BJV1',1,'admin'),('8',@p0,'BJV1',1,'BJU2');insert agtgetbackchkibat(seqno,stseqno,vendno,sendqty,createby) values('7',@p0,'BJV1',1,'admin')", B3);
		// admin is the session user, so d1 removes only admin's '7' placeholder from the getback
		// pick table. BJU2's '8' and the '7' in the check pick table stay.
		Assert.Equal("True", Web.Get(G + "agtgetbackcheckbat.aspx?typeno=d1&getbackno=" + no));
		Assert.Equal("8", Web.Scalar("select seqno from agtgetbackibat where stseqno=@p0", B3));
		Assert.Equal("7", Web.Scalar("select seqno from agtgetbackchkibat where stseqno=@p0", B3));
		// After d1, the line's single pick of 4 is also held in agtgetmatibattmp.
		Assert.Equal(4, Num(Web.Scalar("select sendqty from agtgetmatibattmp where seqno=@p0", seq)));
		Assert.Equal("True", Web.Get(G + "agtgetbackcheckbat.aspx?typeno=d2&seqno=" + seq));
		Assert.Null(Web.Scalar("select seqno from agtgetbackibat where seqno=@p0", seq));
		Assert.Equal("True", Web.Get(G + "agtgetbackcheckbat.aspx?typeno=c2&seqno=" + seq));
		Assert.Equal(4, Num(Web.Scalar("select sendqty from agtgetbackibat where seqno=@p0", seq)));
		Assert.Equal("True", Web.Get(G + "agtgetbackcheckbat.aspx?typeno=c1&getbackno=" + no));
		// c1 empties the pocket table for the document's lines.
		Assert.Null(Web.Scalar("select seqno from agtgetmatibattmp where seqno=@p0", seq));
	}

	[Fact]
	public void Getback_automatic_allocation_is_built_listed_and_edited()
	{
		string no = NewDoc("back", "", Line(1, "1", "BJP1", 2), Line(2, "1", "BJP2", 6));
		// rbackauto builds one allocation row per document line and answers ok, and gbackauto then
		// lists those rows.
		Assert.Equal("ok", Web.Get(G + "agtgetmatautoitem.aspx?typeno=rbackauto&getbackno=" + no));
		XmlElement h;
		var rows = Rows(Web.Get(G + "agtgetmatautoitem.aspx?typeno=gbackauto&getbackno=" + no), "//rs:data/z:row", out h).Cast<XmlElement>().ToList();
		Assert.Equal(new[] { "BJP1:2", "BJP2:6" }, rows.Select(r => r.GetAttribute("partno") + ":" + Num(r.GetAttribute("qty"))));

		// The edit changes row 1 to place BJ-A1 with weight 2.5 and deletes row 2 by its seqno
		// alone. It also adds a new row for 1 of BJP2, keyed by getbackno.
		string save = "<xml " + NS + "><rs:data>"
			+ $"<z:row seqno=\"{rows[0].GetAttribute("seqno")}\" sortno=\"1\" partno=\"BJP1\" qty=\"2\" vendno=\"BJV1\" posid=\"BJ-A1\" batno=\"\" dodt=\"{Today}\" caiji=\"1\" weight=\"2.5\" remark=\"\" oseqno=\"\" lasteditby=\"BJU1\" editmode=\"2\"/>"
			+ $"<z:row seqno=\"{rows[1].GetAttribute("seqno")}\" editmode=\"3\"/>"
			+ $"<z:row getbackno=\"{no}\" sortno=\"3\" oseqno=\"\" partno=\"BJP2\" qty=\"1\" vendno=\"BJV1\" posid=\"BJ-A2\" batno=\"\" dodt=\"{Today}\" caiji=\"0\" weight=\"0\" remark=\"\" stseqno=\"\" createby=\"BJU1\" lasteditby=\"BJU1\" editmode=\"1\"/></rs:data></xml>";
		Assert.Equal("True", Web.Post(G + "agtgetmatautoitem.aspx?typeno=sbackauto", save));
		rows = Rows(Web.Get(G + "agtgetmatautoitem.aspx?typeno=gbackauto&getbackno=" + no), "//rs:data/z:row", out h).Cast<XmlElement>().ToList();
		Assert.Equal(new[] { "BJ-A1:2.5", "BJ-A2:0" }, rows.Select(r => r.GetAttribute("posid") + ":" + Num(r.GetAttribute("weight"))));
		// A weight that is not a number makes the whole save answer False.
		Assert.Equal("False", Web.Post(G + "agtgetmatautoitem.aspx?typeno=sbackauto", save.Replace("weight=\"2.5\"", "weight=\"heavy\"")));
	}

	[Fact]
	public void Order_lines_may_take_a_substitute_without_a_rate_when_the_maker_may_choose()
	{
		string pd = Guid.NewGuid().ToString().ToUpperInvariant();
		// The material row refers to the order line by the line's seqno in braces. getpdmatsel=1
		// is a shared company parameter, so finally resets it.
		Web.Sql("insert apdprodi(seqno,pdno,sortno) values(@p0,'BJPD9',1);insert apdprodmat(pdseqno,sortno,partno) values(@p1,1,'BJP2');update asycomppara2 set getpdmatsel=1", pd, "{" + pd + "}");
		try
		{
			// the order's material is BJP2, the line takes BJP1 in its place; no substitution rate is on file
			string line = Line(1, "1", "BJP1", 2, "", "BJPD9").Replace("matsortno=\"\"", "matsortno=\"1\"").Replace("pdpartno=\"\"", "pdpartno=\"BJP2\"");
			// matsortno 1 and pdpartno BJP2 tie the BJP1 line to the order's material. With no
			// substitution rate on file, the saved line gets dyrate 1 for getbacks and checks
			// alike.
			foreach (var where in new[] { "back", "backchk" })
				Assert.Equal(1, Num(Lines(where, NewDoc(where, "", line))[0].GetAttribute("dyrate")));
		}
		finally { Web.Sql("update asycomppara2 set getpdmatsel=0"); }
	}

	[Fact]
	public void Getback_is_transferred_to_a_return_document()
	{
		// The rule exists only while the document is saved, so the getback waits with an alert;
		// the rule is gone again before the transfer.
		Web.Sql("insert asyflow(funcno,sortno,dotype,cond) values('GT_MANAGE_AGTGETBACK',99,'BJSTEP','remark=''BJFLOW''')");
		string no;
		try { no = NewDoc("back", "BJFLOW", Line(1, "1", "BJP1", 3), Line(2, "1", "BJP2", 4)); }
		finally { Web.Sql("delete asyflow where cond like '%BJ%'"); }
		// The document is posted back exactly as agtItem returns it. The reply is ok: followed by
		// the new return number, which starts with IB.
		string re = Web.Post(G + "agtgetbackEditzhuan.aspx", Web.Get(G + "agtItem.aspx?where=back&no=" + no));
		Assert.StartsWith("ok:IB", re);
		string inback = re.Substring(3);
		Assert.Equal(inback, Web.Scalar("select toinbackno from agtgetbackh where getbackno=@p0", no));
		Assert.Equal(no, Web.Scalar("select refno from ainbackh where inbackno=@p0 and backtype='TH'", inback));
		// The return holds 3 of BJP1 plus 4 of BJP2.
		Assert.Equal(7, Num(Web.Scalar("select sum(qty) from ainbacki where inbackno=@p0", inback)));
		Assert.Null(Web.Scalar("select refno from asyalert where funcno='GT_MANAGE_AGTGETBACK' and refno=@p0", no));
		// Posting the header alone again answers noqty, since the getback has already been
		// transferred.
		Assert.Equal("noqty", Web.Post(G + "agtgetbackEditzhuan.aspx", Doc(Head("getbackno", no, "0"))));
	}

	[Fact]
	public void Getback_pages_open_with_the_document()
	{
		string no = NewDoc("back", "", Line(1, "1", "BJP1", 3));
		// editmode 2 opens the saved document, and the header cell and history row are matched in
		// the returned HTML.
		string edit = Web.Get(G + "agtgetbackEdit.aspx?editmode=2&flowtype=m&getbackno=" + no);
		Assert.Contains("id=\"h_refno\">BJ-R<", edit);  // the header row
		Assert.Contains("<td>" + no + "</td>", edit);  // its flow history
		Assert.Contains("id=\"getbackno\">" + no + "<", Web.Get(G + "agtgetbackauto.aspx?dotlen=2&editmode=2&getbackno=" + no));
		Assert.Contains("id=\"getbackno\">" + no + "<", Web.Get(G + "agtgetbackbatqtyitem.aspx?partno=BJP1&qty=3&unitrate=1&dotlen=2&editmode=2&flowtype=m&seqno=1&getbackno=" + no));
		Assert.Contains("登框申領單列表", Web.Get(G + "agtgetbacklist.aspx"));
		Assert.Contains("登框申領單查詢", Web.Get(G + "agtgetbackSearch.aspx"));
		// The print search page is requested under GT/alroto/GT/ rather than G.
		Assert.Contains("id=\"no\">" + no + "<", Web.Get("GT/alroto/GT/agtgetbackprtSearch.aspx?no=" + no));
		// A volume row for admin, the session user, has to appear on the module page; finally
		// removes it.
		Web.Sql("insert aacvoluser(userno,rgttype,volno,volname,sortno) values('admin','USERRGT','BJVOL','BJ volume',2)");
		try { Assert.Contains("BJ volume", Web.Get(G + "agtgetbackeditmodu.aspx?chName=BJTitle&modno=GT_MANAGE_AGTGETBACK")); }
		finally { Web.Sql("delete aacvoluser where volno='BJVOL'"); }
	}

	// ---------------------------------------------------------------- getback check

	[Fact]
	public void Check_is_created_opened_changed_and_deleted()
	{
		string no = NewDoc("backchk", "", Line(1, "1", "BJP1", 10), Line(2, "1", "BJP2", 4));
		var lines = Lines("backchk", no);
		Assert.Equal(new[] { "BJP1", "BJP2" }, lines.Select(l => l.GetAttribute("partno")));
		Assert.Equal(new[] { "True", "True" }, lines.Select(l => l.GetAttribute("isochk")));  // a new document opens its inspection
		// The new check has one inspection row per line.
		Assert.Equal(2L, Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackchkchk where backchkno=@p0", no)));
		Assert.Equal("True", Web.Scalar("select dook from agtgetbackchkh where getbackchkno=@p0", no).ToString());

		Assert.Equal("ok:" + no, Save("backchk", Doc(Head("getbackchkno", no, "2", "changed"), Line(1, "2", "BJP1", 6, lines[0].GetAttribute("seqno")), Line(2, "3", "BJP2", 4, lines[1].GetAttribute("seqno")))));
		lines = Lines("backchk", no);
		Assert.Equal(6, Num(lines.Single().GetAttribute("qty")));
		Assert.Equal("changed", Web.Scalar("select remark from agtgetbackchkh where getbackchkno=@p0", no));

		// Deleting the check also removes its inspection rows and its lines.
		Assert.Equal("ok:" + no, Save("backchk", Doc(Head("getbackchkno", no, "3"))));
		Assert.Equal(0L, Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackchkchk where backchkno=@p0", no)) + Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackchki where getbackchkno=@p0", no)));
		// A check naming an unknown order is refused with the same code as a getback.
		Assert.Equal("40:1", Save("backchk", Doc(Head("getbackchkno", "", "1"), Line(1, "1", "BJP1", 1, "", "BJNOPD"))));
	}

	[Fact]
	public void Check_under_flow_waits_and_check_uncheck_can_be_repeated()
	{
		// The rule is needed only while the check is saved; it is removed right after, and the
		// check stays waiting.
		Web.Sql("insert asyflow(funcno,sortno,dotype,cond) values('GT_MANAGE_CHK',99,'BJSTEP','remark=''BJFLOW''')");
		string no;
		try { no = NewDoc("backchk", "BJFLOW", Line(1, "1", "BJP1", 10), Line(2, "1", "BJP2", 4)); }
		finally { Web.Sql("delete asyflow where cond like '%BJ%'"); }
		Assert.Equal("False", Web.Scalar("select dook from agtgetbackchkh where getbackchkno=@p0", no).ToString());
		Assert.Equal("BJSTEP", Web.Scalar("select dotype from asyalert where funcno='GT_MANAGE_CHK' and refno=@p0", no));

		// open=0 closes the inspection and open=1 opens it. Each is sent twice, and the counts
		// show the repeat changes nothing further.
		string check = G + "agtgetbackchkdocheck.aspx?userno=BJU1&backchkno=" + no + "&open=";
		Func<long> results = () => Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackchkchk where backchkno=@p0", no));
		Assert.Equal("ok", Web.Get(check + "0"));
		Assert.Equal("ok", Web.Get(check + "0"));
		// Closing removes every inspection row and clears isochk on both lines.
		Assert.Equal(0L, results());
		Assert.Equal(0L, Convert.ToInt64(Web.Scalar("select count(*) from agtgetbackchki where getbackchkno=@p0 and isochk=1", no)));
		Assert.Equal("ok", Web.Get(check + "1"));
		Assert.Equal("ok", Web.Get(check + "1"));
		// Opening twice still gives one row per line, 2 in all.
		Assert.Equal(2L, results());
		Assert.Equal("admin", Web.Scalar("select max(createby) from agtgetbackchkchk where backchkno=@p0", no));  // the session's user, not the query's
	}

	[Fact]
	public void Check_is_transferred_into_getbacks_by_inspection_result()
	{
		string no = NewDoc("backchk", "", Line(1, "1", "BJP1", 10), Line(2, "1", "BJP2", 4));
		var lines = Lines("backchk", no);
		string s1 = lines[0].GetAttribute("seqno");
		// line 1: 3 taken on concession, 2 refused, 5 left; line 2 passed whole
		Web.Sql("update agtgetbackchkchk set dealno=0,badqty=3,badno='BJBAD' where seqno=@p0;insert agtgetbackchkchk(backchkno,seqno,dealno,badqty,badno) values(@p1,@p0,2,2,'BJBAD')", s1, no);
		// The lines are sent back as loaded, with editmode 0. In the inspection rows set up above,
		// dealno 0 marks concession and dealno 2 refusal, as the getbacks below show.
		string doc = Doc(Head("getbackchkno", no, "0"), lines.Select(l => Line(Convert.ToInt32(l.GetAttribute("sortno")), "0", l.GetAttribute("partno"), Num(l.GetAttribute("qty")), l.GetAttribute("seqno"))).ToArray());
		string re = Web.Post(G + "agtgetbackchkEditzhuan.aspx", doc);
		// The reply has one ok per getback made, then their numbers joined by ';'. Substring(7)
		// skips okokok:, and the same string is stored in togetbackno.
		Assert.StartsWith("okokok:", re);
		var nos = re.Substring(7).Split(';');
		Assert.Equal(3, nos.Length);
		Assert.Equal(re.Substring(7), Web.Scalar("select togetbackno from agtgetbackchkh where getbackchkno=@p0", no));
		// Lists each getback's lines as partno=qty/dealno in sortno order; passed lines get dealno
		// 3.
		Func<string, string> qtys = n => string.Join(",", Web.Sql("select partno,qty,dealno from agtgetbacki where getbackno=@p0 order by sortno", n).Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "=" + Num(r[1]) + "/" + r[2]));
		Assert.Equal("BJP1=5/3,BJP2=4/3", qtys(nos[0]));  // what passed
		Assert.Equal("BJP1=3/0", qtys(nos[1]));  // concession
		Assert.Equal("BJP1=2/2", qtys(nos[2]));  // refused

		// deleting one of the getbacks takes its number out of the check's list
		Assert.Equal("ok:" + nos[1], Save("back", Doc(Head("getbackno", nos[1], "3"))));
		// The two remaining numbers keep their original order.
		Assert.Equal(nos[0] + ";" + nos[2], Web.Scalar("select togetbackno from agtgetbackchkh where getbackchkno=@p0", no));
	}

	[Fact]
	public void Check_batch_picks_use_the_checks_own_tables()
	{
		Assert.Equal("True", Web.Post(G + "agtgetbackbatqtysaveXML.aspx?typeno=backchk", BatDoc(Bat("1", B1, 2, "1"), Bat("1", B2, 4, "1"))));
		string no = NewDoc("backchk", "", Line(1, "1", "BJP1", 6));
		string seq = Lines("backchk", no)[0].GetAttribute("seqno");
		XmlElement h;
		var picks = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backchk", Search(no, "True")), "//z:row/z:row", out h).Cast<XmlElement>();
		Assert.Equal(no, h.GetAttribute("getbackchkno"));
		// B2's 4 came from store-in BJIN1 and B1's 2 from product store-in BJPD1.
		Assert.Equal(new[] { "BJIN1:4", "BJPD1:2" }, picks.Select(r => r.GetAttribute("inno") + ":" + Num(r.GetAttribute("bqty"))).OrderBy(x => x));
		var prop = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backchk", Search("BJP2", "False", "9", 1)), "//z:row/z:row", out h);
		Assert.Equal(0, prop.Count);  // not batch-managed: nothing to propose
		Web.Sql("update astxlbat set retqty=2 where stseqno in (@p0,@p1)", B1, B2);
		// With retqty 2 in B1 and B2, the proposal for 8 is 2 + 0 + 2.
		prop = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backchk", Search("BJP1", "False", "9", 8)), "//z:row/z:row", out h);
		Assert.Equal(new[] { "BJB1:2", "BJB3:0", "BJB2:2" }, prop.Cast<XmlElement>().Select(r => r.GetAttribute("stbatno") + ":" + Num(r.GetAttribute("bqty"))));
		// The quote in BJP'3 reaches the page and comes back unchanged in the header row.
		Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=backchk", Search("BJP'3", "False", "9", 1)), "//z:row/z:row", out h);
		Assert.Equal("BJP'3", h.GetAttribute("partno"));

		// admin's '7' is the placeholder d1 should clear; BJU2's '8' should survive.
		Web.Sql("insert agtgetbackchkibat(seqno,stseqno,vendno,sendqty,createby) values('7',@p0,'BJV1',1,'admin'),('8',@p0,'BJV1',1,'BJU2')", B3);

		Assert.Equal("True", Web.Get(G + "agtgetbackchkcheckbat.aspx?typeno=d1&getbackno=" + no));
		Assert.Equal("8", Web.Scalar("select seqno from agtgetbackchkibat where stseqno=@p0", B3));  // another user's placeholder stays
		// d1 copied the line's 6 to agtgetmatibattmp.
		Assert.Equal(6, Num(Web.Scalar("select sum(sendqty) from agtgetmatibattmp where seqno=@p0", seq)));
		// picks changed in the window, then cancelled: c2 brings back the opened state into the check's own table
		Assert.Equal("True", Web.Post(G + "agtgetbackbatqtysaveXML.aspx?typeno=backchk", BatDoc(Bat(seq, B1, 1, "2"), Bat(seq, B2, 0, "3"))));
		// The window's edit leaves 1 from B1 after deleting the B2 pick.
		Assert.Equal(1, Num(Web.Scalar("select sum(sendqty) from agtgetbackchkibat where seqno=@p0", seq)));
		Assert.Equal("True", Web.Get(G + "agtgetbackchkcheckbat.aspx?typeno=c2&seqno=" + seq));
		Assert.Equal(6, Num(Web.Scalar("select sum(sendqty) from agtgetbackchkibat where seqno=@p0", seq)));
		// c2 for a check writes only to the check's own table, so the getback pick table gets no
		// row.
		Assert.Null(Web.Scalar("select seqno from agtgetbackibat where seqno=@p0", seq));
	}

	[Fact]
	public void Send_for_repair_batch_picks_go_through_the_OT_component()
	{
		string seq = Guid.NewGuid().ToString().ToUpperInvariant();
		// A send-for-repair line for 7 of BJP1; the picks are saved under its seqno.
		Web.Sql("insert aotbackh(otbackno,dodt,vendno) values('BJOT1',@p1,'BJV1');insert aotbacki(seqno,otbackno,sortno,partno,qty,unitrate) values(@p0,'BJOT1',1,'BJP1',7,1)", seq, DateTime.Today);
		XmlElement h;
		var prop = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=otback", Search("BJP1", "False", seq, 7)), "//z:row/z:row", out h).Cast<XmlElement>();
		// 5 from B1, 0 from the expired B3 and 2 from B2 cover the 7 asked.
		Assert.Equal(new[] { "BJB1:5", "BJB3:0", "BJB2:2" }, prop.Select(r => r.GetAttribute("stbatno") + ":" + Num(r.GetAttribute("bqty"))));
		Assert.Equal("True", Web.Post(G + "agtgetbackbatqtysaveXML.aspx?typeno=otback", BatDoc(Bat(seq, B1, 5, "1"), Bat(seq, B2, 2, "1"))));
		var picks = Rows(Web.Post(G + "agtgetbackbatqtyitemXML.aspx?typeno=otback", Search("BJOT1", "True")), "//z:row/z:row", out h).Cast<XmlElement>();
		Assert.Equal("BJOT1", h.GetAttribute("otbackno"));
		// Listed by BJOT1, B2's 2 show as BJIN1 and B1's 5 as BJPD1.
		Assert.Equal(new[] { "BJIN1:2", "BJPD1:5" }, picks.Select(r => r.GetAttribute("inno") + ":" + Num(r.GetAttribute("bqty"))).OrderBy(x => x));
	}

	[Fact]
	public void Check_pages_open_with_the_document()
	{
		string no = NewDoc("backchk", "", Line(1, "1", "BJP1", 3));
		// editmode 2 opens the saved check, and its number appears in the header cell.
		Assert.Contains("id=\"h_getbackchkno\">" + no + "<", Web.Get(G + "agtgetbackchkedit.aspx?editmode=2&flowtype=m&getbackchkno=" + no));
		Assert.Contains("id=\"getbackchkno\">" + no + "<", Web.Get(G + "agtgetbackchkbatqtyitem.aspx?partno=BJP1&qty=3&unitrate=1&dotlen=2&editmode=2&flowtype=m&seqno=1&getbackno=" + no));
		// The window page echoes the partdesc passed in the query.
		Assert.Contains("id=\"partdesc\">BJP1 desc<", Web.Get(G + "agtgetbackchkWin.aspx?partno=BJP1&partdesc=BJP1%20desc&unitdesc=piece&seqno=1&sendqty=3&sizes=&table=h&fldvalue=1&fldname=partno&sortno=1&chname=x&canedit=1"));
		// The list page is recognised by its title text.
		Assert.Contains("登框材料入廠點退單列表", Web.Get(G + "agtgetbackchklist.aspx"));
		Assert.Contains("id=\"no\">" + no + "<", Web.Get("GT/alroto/GT/agtgetbackchkprtSearch.aspx?no=" + no));
	}
}
