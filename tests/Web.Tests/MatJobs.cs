/*
 * Runs material requisition workflows against the web pages over HTTP and checks the results in
 * the returned rowset XML and directly in the database through Web.Sql and Web.Scalar. The
 * constructor wipes and reseeds the MJ master data, so every test starts from the same stock: MJP1
 * at 100 and MJP4 at 40 in plain stock. Small builders produce the header-with-nested-lines
 * rowsets the pages expect, and readers turn answers back into strings and numbers. Each test then
 * follows one workflow, from posting a document through the database rows and stock it leaves
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

// Material requisition jobs (VAgtgetmat) over HTTP, as the pages' client script would run them.
// Master data keys start with MJ; every requisition of this file has a vendor MJV1 (no flow) or MJV9 (flow).
public class MatJobs
{
	/// <summary>
	/// Namespace declarations for the rs and z prefixes; every posted rowset root carries them so
	/// the pages can resolve rs:data and z:row.
	/// </summary>
	const string Ns = "xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"";
	/// <summary>
	/// Page paths are relative to the site; Auto ends in "typeno=" so each call appends its job
	/// name (rgetauto, ggetauto or sgetauto).
	/// </summary>
	const string Save = "alroto/GT/agtGetMatEditSave.aspx?where=mat", Bat = "alroto/GT/agtgetbackbatqtyitemXML.aspx?typeno=getpart",
		BatSave = "alroto/GT/agtgetbackbatqtysaveXML.aspx?typeno=getpart", Auto = "alroto/GT/agtgetmatautoitem.aspx?typeno=";
	/// <summary>
	/// Default requisition date, in the yyyy-MM-dd form the pages take for dodt.
	/// </summary>
	static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

	/// <summary>
	/// xUnit creates a new instance for every test, so this reset runs before each one and no test
	/// sees another's requisitions, picks or flow rows.
	/// </summary>
	public MatJobs()
	{
		// Subquery for the numbers of all requisitions of MJ vendors; it only finds them while
		// agtgetmath still holds them, so the header delete comes after alerts, history,
		// allocations and lines.
		const string docs = "(select getmatno from agtgetmath where vendno like 'MJV%')";
		// Children are deleted before their parents: batch picks and their pocket copies first,
		// then the rows keyed by requisition number, then the master data that lines and stock
		// refer to, with the user last.
		Web.Sql("delete agtgetmatibat where createby='MJU';delete agtgetmatibattmp where createby='MJU';delete ainstoibatgtget where vendno like 'MJV%';" +
			$"delete asyalert where funcno='GT_MANAGE_AGTGETMAT' and refno in {docs};delete agtgetmathist where getmatno in {docs};" +
			$"delete agtgetmatauto where getmatno in {docs};delete agtgetmati where getmatno in {docs};delete agtgetmath where vendno like 'MJV%';" +
			"delete agmbadtran where compid='MJC1';delete asydellog where userno='MJU';delete asyflow where funcno='GT_MANAGE_AGTGETMAT' and sortno=961;" +
			"delete asttotstofh where dodt='1992-03-31';delete agtgettranseti where setid='MJSET';delete agtgettranseth where setid='MJSET';" +
			"delete ababomi where partno='MJSEMI';delete apdprodmat where partno like 'MJP%';delete apdprodi where pdno='MJPD1';" +
			"delete astxlbat where partno like 'MJP%';delete ainstoi where instono like 'MJ%';delete apiprodi where pdno like 'MJ%';" +
			"delete astxlstore where partno like 'MJP%';delete astinstore where partno like 'MJP%';delete abaprodunit where partno like 'MJ%';" +
			"delete abaproddocu where partno like 'MJ%';delete abaunit where unitno like 'MJ%';delete aststoretype where storetpno='MJS';" +
			"delete aacvend where vendno like 'MJV%';delete asyuser where userno='MJU'");
		// MJV2 is the only vendor with its own store type; MJP1 has a box unit worth 10 pieces;
		// astinstore rows with an empty ppartno are plain stock, those with ppartno MJFG are the
		// product's route stock.
		Web.Sql("insert asyuser(userno,lname) values('MJU','Mat Tester');insert aststoretype(storetpno,pstoretpno) values('MJS','2');" +
			"insert aacvend(vendno,vendname,storetype) values('MJV1','Line vendor',''),('MJV2','Own store','MJS'),('MJV9','Flow vendor','');" +
			"insert abaunit(unitno,unitdesc) values('MJPC','piece'),('MJBX','box');" +
			"insert abaproddocu(partno,partdesc,unit,stbat) values('MJP1','Part one','MJPC',1),('MJP2','Part two','MJPC',0),('MJP3','Part three','MJPC',0)," +
			"('MJP4','Part four','MJPC',0),('MJSEMI','Semi','MJPC',0),('MJFG','Finished','MJPC',0);" +
			"insert abaprodunit(partno,unit,unitrate) values('MJP1','MJPC',1),('MJP1','MJBX',10),('MJP2','MJPC',1),('MJP3','MJPC',1),('MJP4','MJPC',1);" +
			"insert astinstore(partno,ppartno,goodqty) values('MJP1','',100),('MJP4','',40),('MJP2','',50),('MJP2','MJFG',30),('MJP3','',20),('MJP3','MJFG',5)");
	}

	// rowset document: header row with its lines nested, as the client script posts it
	static string Doc(string head, params string[] lines)
	{
		// Lines sit inside the header's z:row, so the page reads them as children of the header
		// and not as sibling rows.
		return "<xml " + Ns + "><rs:data><z:row " + head + ">" + string.Concat(lines.Select(l => "<z:row " + l + "/>")) + "</z:row></rs:data></xml>";
	}

	static string Head(string no, string editmode, string vend = "MJV1", string dodt = null, string tsetid = "", string remark = "")
	{
		// Defaults make a requisition for vendor MJV1, which has no flow, dated today, for product
		// MJFG; as the save tests show, editmode 1 adds, 2 changes and 3 deletes.
		return $"getmatno=\"{no}\" refno=\"MJR\" dodt=\"{dodt ?? Today}\" doby=\"MJU\" vendno=\"{vend}\" partno=\"MJFG\" pdqty=\"1\" remark=\"{remark}\" note1=\"\" " +
			$"tsetid=\"{tsetid}\" createby=\"MJU\" lasteditby=\"MJU\" deldoby=\"MJU\" editmode=\"{editmode}\"";
	}

	/// <summary>
	/// The default more marks a line not taken from a production order (osortno 0, no ppartno); Ord
	/// replaces it. qty is counted in unit and unitrate turns it into pieces, so 2 MJBX at rate 10
	/// takes 20 pieces.
	/// </summary>
	static string Line(string part, int sortno, string qty, string editmode, string seqno = "", string more = "osortno=\"0\" ppartno=\"\"", string unit = "MJPC", string rate = "1")
	{
		return $"seqno=\"{seqno}\" partno=\"{part}\" sortno=\"{sortno}\" qty=\"{qty}\" unit=\"{unit}\" unitrate=\"{rate}\" vendno=\"MJV1\" dealno=\"0\" routetype=\"\" " +
			$"createby=\"MJU\" lasteditby=\"MJU\" editmode=\"{editmode}\" {more}";
	}

	// a line taken from production order MJPD1 line 1
	static string Ord(string ppart, string batno, string matsortno = "1", string matseqno = "")
	{
		// matsortno and matseqno point at the order's material row, whose recqty a save raises by
		// the line's quantity.
		return $"orefno=\"MJPD1\" osortno=\"1\" ppartno=\"{ppart}\" batno=\"{batno}\" matsortno=\"{matsortno}\" matseqno=\"{matseqno}\"";
	}

	// a requisition written straight into the tables; returns its lines' seqno as the browser gets them
	static string[] InsertDoc(string no, params (string part, int sortno, double qty)[] lines)
	{
		// Written past the save page, so the header is stored exactly as given, with pdqty 2.
		Web.Sql("insert agtgetmath(getmatno,refno,dodt,doby,vendno,partno,pdqty,createby,lasteditby) values(@p0,'MJR',@p1,'MJU','MJV1','MJFG',2,'MJU','MJU')", no, Today);
		return lines.Select(l =>
		{
			// Ids are uppercased to match the seqno form the pages hand the browser, so tests can
			// compare them with returned attributes.
			string id = NewId();
			Web.Sql("insert agtgetmati(seqno,getmatno,partno,sortno,osortno,qty,unit,unitrate,vendno,routetype,ppartno,createby,lasteditby) " +
				"values(@p0,@p1,@p2,@p3,0,@p4,'MJPC',1,'MJV1','','','MJU','MJU')", id, no, l.part, l.sortno, l.qty);
			return id;
		}).ToArray();
	}

	static string NewId() { return Guid.NewGuid().ToString().ToUpperInvariant(); }

	static List<XmlElement> Rows(string xml, string xpath)
	{
		var d = Web.Xml(xml);
		// Web.Ns supplies the rs and z prefixes for the XPath.
		return d.SelectNodes(xpath, Web.Ns(d)).Cast<XmlElement>().ToList();
	}

	static string[] Attr(IEnumerable<XmlElement> rows, string name) { return rows.Select(r => r.GetAttribute(name)).ToArray(); }

	static double[] Nums(IEnumerable<XmlElement> rows, string name) { return rows.Select(r => Num(r.GetAttribute(name))).ToArray(); }

	/// <summary>
	/// Invariant culture so "1.5" parses the same under any machine locale.
	/// </summary>
	static double Num(object v) { return Convert.ToDouble(v, CultureInfo.InvariantCulture); }

	static int Count(string sql, params object[] values) { return Convert.ToInt32(Web.Scalar(sql, values)); }

	/// <summary>
	/// Plain stock only: the row with an empty ppartno, not the route stock held for MJFG.
	/// </summary>
	static double Good(string part) { return Num(Web.Scalar("select goodqty from astinstore where partno=@p0 and ppartno=''", part)); }

	[Fact]
	public void LoadRequisition()
	{
		// Inserted out of sortno order; the page returns them sorted, MJP1 with sortno 1 first.
		InsertDoc("MJLOAD", ("MJP4", 2, 3), ("MJP1", 1, 5));
		string xml = Web.Get("alroto/GT/agtItem.aspx?where=mat&no=MJLOAD");
		// The single header row comes joined with the user, vendor and product names.
		var h = Rows(xml, "/xml/rs:data/z:row").Single();
		Assert.Equal(new[] { "Mat Tester", "Line vendor", "Finished" }, new[] { h.GetAttribute("lname"), h.GetAttribute("vendname"), h.GetAttribute("partdesc") });
		var lines = Rows(xml, "/xml/rs:data/z:row/z:row");
		Assert.Equal(new[] { "MJP1", "MJP4" }, Attr(lines, "partno"));
		Assert.Equal(new[] { 100.0, 40.0 }, Nums(lines, "goodqty"));
		Assert.Equal(new[] { "MJPC", "MJPC" }, Attr(lines, "baunit"));
		// Each line carries its units two levels down; sorted here because their order is not
		// checked, giving box and piece for MJP1 and piece only for MJP4.
		Assert.Equal(new[] { "MJBX,MJPC", "MJPC" }, lines.Select(l => string.Join(",", Attr(l.SelectNodes("*/*").Cast<XmlElement>().OrderBy(u => u.GetAttribute("unit")), "unit"))));
	}

	[Fact]
	public void SaveChangeAndDeleteRequisition()
	{
		// New requisition: 2 boxes of MJP1 at rate 10 is 20 pieces, plus 3 pieces of MJP4.
		string r = Web.Post(Save, Doc(Head("", "1"), Line("MJP1", 1, "2", "1", unit: "MJBX", rate: "10"), Line("MJP4", 2, "3", "1")));
		// The answer is ok: followed by the new number, which starts with GM and today's date.
		Assert.StartsWith("ok:GM" + DateTime.Today.ToString("yyyyMMdd"), r);
		string no = r.Substring(3);
		// no flow: signed at once, the stock goes from the store to the vendor
		Assert.True(Convert.ToBoolean(Web.Scalar("select dook from agtgetmath where getmatno=@p0", no)));
		// 100 - 20 = 80 for MJP1 and 40 - 3 = 37 for MJP4; the 20 pieces turn up as vendor stock
		// in astxlstore.
		Assert.Equal(new[] { 80.0, 37.0 }, new[] { Good("MJP1"), Good("MJP4") });
		Assert.Equal(20.0, Num(Web.Scalar("select qty from astxlstore where vendno='MJV1' and partno='MJP1'")));
		// Stored seqno values are read back so the change can address the existing lines.
		var ids = Web.Sql("select seqno from agtgetmati where getmatno=@p0 order by sortno", no).Rows.Cast<DataRow>().Select(x => x[0].ToString().ToUpperInvariant()).ToArray();

		r = Web.Post(Save, Doc(Head(no, "2", remark: "changed"), Line("MJP1", 1, "1", "2", ids[0], unit: "MJBX", rate: "10"), Line("MJP4", 2, "3", "3", ids[1]), Line("MJP4", 3, "1", "1")));
		Assert.Equal("ok:" + no, r);
		Assert.Equal("changed", Web.Scalar("select remark from agtgetmath where getmatno=@p0", no));
		var lines = Web.Sql("select partno,sortno,qty from agtgetmati where getmatno=@p0 order by sortno", no).Rows.Cast<DataRow>();
		Assert.Equal(new[] { "MJP1:1:1", "MJP4:3:1" }, lines.Select(x => $"{x[0]}:{x[1]}:{Num(x[2])}"));
		// MJP1 goes from 20 to 10 pieces taken, so 90; MJP4 gets its 3 back and loses 1, so 39.
		Assert.Equal(new[] { 90.0, 39.0 }, new[] { Good("MJP1"), Good("MJP4") });

		// A header with editmode 3 and no lines deletes the whole requisition.
		Assert.Equal("ok:" + no, Web.Post(Save, Doc(Head(no, "3"))));
		Assert.Equal(0, Count("select count(*) from agtgetmati where getmatno=@p0", no) + Count("select count(*) from agtgetmath where getmatno=@p0", no));
		Assert.Equal(new[] { 100.0, 40.0 }, new[] { Good("MJP1"), Good("MJP4") });
		// The delete log keeps the vendor in its remark.
		Assert.Equal("廠商:MJV1", Web.Scalar("select remark from asydellog where refno=@p0 and userno='MJU' and funcno='GT_MANAGE_AGTGETMAT'", no));
	}

	[Fact]
	public void SaveRefusesClosedPeriodAndForeignOrderLines()
	{
		Web.Sql("insert asttotstofh(dodt) values('1992-03-31');insert apdprodi(pdno,sortno,ppartno,batno) values('MJPD1',1,'MJFG','B1')");
		// A date inside the closed period, 1992-03-10, is refused with er:01.
		Assert.Equal("er:01", Web.Post(Save, Doc(Head("", "1", dodt: "1992-03-10"), Line("MJP1", 1, "1", "1"), Line("MJP4", 2, "1", "1"))));
		// line 2 names production order MJPD1 line 1, but for another product (70) or another batch (80)
		Assert.Equal("70:2", Web.Post(Save, Doc(Head("", "1"), Line("MJP1", 1, "1", "1"), Line("MJP4", 2, "1", "1", more: Ord("MJXX", "B1")))));
		Assert.Equal("80:2", Web.Post(Save, Doc(Head("", "1"), Line("MJP1", 1, "1", "1"), Line("MJP4", 2, "1", "1", more: Ord("MJFG", "B9")))));
		// None of the three refused saves left a header or moved stock.
		Assert.Equal(0, Count("select count(*) from agtgetmath where vendno like 'MJV%'"));
		Assert.Equal(100.0, Good("MJP1"));
	}

	[Fact]
	public void SaveUnderFlowWritesAlertInsteadOfSigning()
	{
		// The flow condition matches vendor MJV9 only, so requisitions of MJV1 in other tests are
		// still signed at once.
		Web.Sql("insert asyflow(funcno,sortno,dotype,cond) values('GT_MANAGE_AGTGETMAT',961,'MJCHK','vendno=''MJV9''')");
		// The flow row is removed in finally so a failed assertion cannot leave it behind for
		// later saves in the run.
		try
		{
			string r = Web.Post(Save, Doc(Head("", "1", vend: "MJV9"), Line("MJP1", 1, "2", "1"), Line("MJP4", 2, "1", "1")));
			Assert.StartsWith("ok:", r);
			string no = r.Substring(3);
			// Under a flow the requisition is stored unsigned, an alert goes to step MJCHK with
			// MJU as refby, history records the step, and no stock moves.
			Assert.False(Convert.ToBoolean(Web.Scalar("select dook from agtgetmath where getmatno=@p0", no)));
			Assert.Equal("MJCHK|MJU", Web.Scalar("select concat(dotype,'|',refby) from asyalert where funcno='GT_MANAGE_AGTGETMAT' and refno=@p0", no));
			Assert.Equal("MJCHK", Web.Scalar("select dotype from agtgetmathist where getmatno=@p0", no));
			Assert.Equal(new[] { 100.0, 40.0 }, new[] { Good("MJP1"), Good("MJP4") });
		}
		finally { Web.Sql("delete asyflow where funcno='GT_MANAGE_AGTGETMAT' and sortno=961"); }
	}

	[Fact]
	public void BomOfSemiFinishedPart()
	{
		// MJP3 gets usage '/', so its quantity divides; MJP2 multiplies; MJP4 with routetype '#'
		// is left out of the proposal.
		Web.Sql("insert ababomi(partno,cpartno,sortno,qty,routetype) values('MJSEMI','MJP2',2,2,''),('MJSEMI','MJP3',1,4,''),('MJSEMI','MJP4',3,1,'#');" +
			"update ababomi set usage='/' from ababomi a where a.partno='MJSEMI' and a.cpartno='MJP3'");
		// For pdqty 10, MJP3 gives 10 / 4 = 2.5 and MJP2 gives 10 × 2 = 20, in sortno order, so
		// MJP3 (sortno 1) comes first.
		var rows = Rows(Web.Get("alroto/GT/AgtGetMatBOM.aspx?partno=MJSEMI&pdqty=10"), "/xml/rs:data/z:row");
		Assert.Equal(new[] { "MJP3", "MJP2" }, Attr(rows, "partno"));
		Assert.Equal(new[] { 2.5, 20.0 }, Nums(rows, "qty"));
		Assert.Equal(new[] { "MJSEMI", "MJSEMI" }, Attr(rows, "ppartno"));
		// Each proposed line carries exactly one unit row.
		Assert.Equal(new[] { 1, 1 }, rows.Select(x => x.SelectNodes("*/*").Count));
	}

	[Fact]
	public void LinesFromProductionOrderRows()
	{
		string pd = NewId();
		// apdprodmat refers to this order line by the braced form of its seqno.
		Web.Sql("insert apdprodi(seqno,pdno,sortno,ppartno,batno) values(@p0,'MJPD1',1,'MJFG','B1')", pd);
		// MJP3 has 10 still to receive, MJP2 8 with 2 received and route type '$', MJP4 5 with all
		// 5 received.
		Web.Sql("insert apdprodmat(pdseqno,sortno,partno,reqqty,recqty,unit,unitrate,routetype) values(@p0,1,'MJP3',10,0,'MJPC',1,'')," +
			"(@p0,2,'MJP2',8,2,'MJPC',1,'$'),(@p0,3,'MJP4',5,5,'MJPC',1,'')", "{" + pd + "}");
		// half of the order still to send; the second row is not selected; style 1 drops lines with nothing left
		string sel = $"<xml {Ns}><rs:data style=\"1\"><z:row selected=\"1\" seqno=\"{pd}\" pdno=\"MJPD1\" sortno=\"1\" ppartno=\"MJFG\" batno=\"B1\" reqqty=\"10\" nosendqty=\"5\"/>" +
			$"<z:row selected=\"0\" seqno=\"{NewId()}\" reqqty=\"1\" nosendqty=\"1\"/></rs:data></xml>";
		// Only the selected row counts; with nosendqty 5 of reqqty 10, MJP3 gets 10 × 5/10 = 5 and
		// MJP2 8 × 5/10 = 4, while MJP4 is dropped.
		var rows = Rows(Web.Post("alroto/GT/AgtGetMatXML.aspx?vendno=MJV1", sel), "/xml/rs:data/z:row");
		Assert.Equal(new[] { "MJP3", "MJP2" }, Attr(rows, "partno"));
		Assert.Equal(new[] { 5.0, 4.0 }, Nums(rows, "qty"));
		// stock of the part alone for a plain material, of the product's route stock for a route material
		Assert.Equal(new[] { "", "MJFG" }, Attr(rows, "stppartno"));
		Assert.All(rows, x => Assert.Equal(1, x.SelectNodes("*/*").Count));

		// the proposed lines saved as a requisition count as received on the production order
		var lines = rows.Select((x, i) => Line(x.GetAttribute("partno"), i + 1, x.GetAttribute("qty"), "1",
			more: Ord(x.GetAttribute("ppartno"), x.GetAttribute("batno"), x.GetAttribute("matsortno"), x.GetAttribute("matseqno")))).ToArray();
		// Lines linked back through Ord add their quantities to the order's recqty on save.
		Assert.StartsWith("ok:", Web.Post(Save, Doc(Head("", "1"), lines)));
		// MJP2 2 + 4 = 6 and MJP3 0 + 5 = 5, ordered by partno.
		Assert.Equal(new[] { 6.0, 5.0 }, Web.Sql("select recqty from apdprodmat where partno in ('MJP2','MJP3') order by partno").Rows.Cast<DataRow>().Select(x => Num(x[0])));
	}

	static string Search(string key, string keyfield, string seqno, string qty)
	{
		// KEYFIELD True looks up the picks of a requisition number, False proposes batches of a
		// part for one line's qty.
		return $"<xml><SEARCH KEYFIELDVALUE=\"{key}\" KEYFIELD=\"{keyfield}\" seqno=\"{seqno}\" qty=\"{qty}\" unitrate=\"1\"/></xml>";
	}

	[Fact]
	public void BatchQuantities()
	{
		var ids = InsertDoc("MJBAT", ("MJP1", 1, 5), ("MJP4", 2, 2));
		string l1 = ids[0], a1 = NewId(), i1 = NewId(), i2 = NewId();
		// Three MJP1 batches in MJV2's store, dated by gooddt: BA from MJPI1 at +30 days, BX1 from
		// MJIN1 at -1 day, BX2 from MJIN2 at +60 days.
		Web.Sql("insert apiprodi(seqno,pdno,orefno,sendqty) values(@p0,'MJPI1','',3);insert ainstoi(seqno,instono,orefno,sendqty) values(@p1,'MJIN1','',10),(@p2,'MJIN2','',10);" +
			"insert astxlbat(stseqno,partno,stbatno,vendno,gooddt,qty,retqty) values(@p0,'MJP1','BA','MJV2',@p3,3,3),(@p1,'MJP1','BX1','MJV2',@p4,10,10),(@p2,'MJP1','BX2','MJV2',@p5,10,10)",
			a1, i1, i2, DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), DateTime.Today.AddDays(60).ToString("yyyy-MM-dd"));
		// A blank key gets "nokey" in place of a rowset.
		Assert.Equal("nokey", Web.Post(Bat, Search(" ", "True", "", "0")));

		// no picks yet: 5 proposed from the batches by expiry, the expired one gets nothing
		var prop = Rows(Web.Post(Bat, Search("MJP1", "False", l1, "5")), "//z:row/z:row");
		Assert.Equal(new[] { "BA:3", "BX1:0", "BX2:2" }, prop.Select(x => x.GetAttribute("stbatno") + ":" + Num(x.GetAttribute("bqty"))));

		Func<string, string, string, string> pick = (m, st, q) => $"editmode=\"{m}\" seqno=\"{l1}\" stseqno=\"{st}\" vendno=\"MJV2\" bqty=\"{q}\" bunitrate=\"1\" createby=\"MJU\" lasteditby=\"MJU\"";
		// Picks of 3 from BA, 1 from BX1 and 2 from BX2.
		Assert.Equal("True", Web.Post(BatSave, Doc("getmatno=\"MJBAT\"", pick("1", a1, "3"), pick("1", i1, "1"), pick("1", i2, "2"))));
		// The BX2 pick drops to 1 and the BX1 pick is deleted, leaving 3 from MJPI1 and 1 from
		// MJIN2.
		Assert.Equal("True", Web.Post(BatSave, Doc("getmatno=\"MJBAT\"", pick("2", i2, "1"), pick("3", i1, ""))));
		// Each pick names its source document in inno; sorted because the order is not checked.
		var picks = Rows(Web.Post(Bat, Search("MJBAT", "True", "", "0")), "/xml/rs:data/z:row/z:row");
		Assert.Equal(new[] { "MJIN2:1", "MJPI1:3" }, picks.Select(x => x.GetAttribute("inno") + ":" + Num(x.GetAttribute("bqty"))).OrderBy(x => x));

		// checkBat: d1 copies the picks into the pocket, d2 drops a line's picks, c2 brings them back, c1 empties the pocket
		Func<string, string> chk = t => Web.Get($"alroto/GT/agtgetmatcheckbat.aspx?typeno={t}&seqno={l1}&getmatno=MJBAT").Trim();
		Func<string, int> n = t => Count($"select count(*) from {t} where seqno=@p0", l1);
		Assert.Equal("True", chk("d1"));
		Assert.Equal(2, n("agtgetmatibattmp"));
		Assert.Equal("True", chk("d2"));
		Assert.Equal(0, n("agtgetmatibat"));
		Assert.Equal("True", chk("c2"));
		Assert.Equal(2, n("agtgetmatibat"));
		Assert.Equal("True", chk("c1"));
		Assert.Equal(0, n("agtgetmatibattmp"));

		// deleting the line from the requisition takes its picks and their pocket copies along
		chk("d1");
		Assert.Equal("ok:MJBAT", Web.Post(Save, Doc(Head("MJBAT", "2"), Line("MJP1", 1, "5", "3", l1), Line("MJP4", 2, "2", "0", ids[1]))));
		Assert.Equal(new[] { 0, 0, 1 }, new[] { n("agtgetmatibat"), n("agtgetmatibattmp"), Count("select count(*) from agtgetmati where getmatno='MJBAT'") });
	}

	static string AutoRow(string m, string seqno, int sortno, string part, string qty, string posid)
	{
		// Flat allocation row for requisition MJAUTO; weight 1.5 is checked after saving.
		return $"editmode=\"{m}\" seqno=\"{seqno}\" getmatno=\"MJAUTO\" sortno=\"{sortno}\" oseqno=\"\" partno=\"{part}\" qty=\"{qty}\" vendno=\"MJV2\" posid=\"{posid}\" " +
			$"batno=\"\" dodt=\"{Today}\" caiji=\"0\" weight=\"1.5\" remark=\"\" stseqno=\"\" createby=\"MJU\" lasteditby=\"MJU\"";
	}

	[Fact]
	public void AutomaticAllocation()
	{
		var ids = InsertDoc("MJAUTO", ("MJP1", 1, 5), ("MJP4", 2, 2));
		string a1 = NewId();
		// One pick for the MJP1 line takes all 5 pieces from batch BA in MJV2's store; the MJP4
		// line has none.
		Web.Sql("insert astxlbat(stseqno,partno,stbatno,vendno,gooddt,qty,retqty) values(@p0,'MJP1','BA','MJV2',@p2,5,5);" +
			"insert agtgetmatibat(seqno,stseqno,vendno,sendqty,createby,lasteditby) values(@p1,@p0,'MJV2',5,'MJU','MJU')", a1, ids[0], Today);
		// rgetauto builds the allocation rows from lines and picks, and ggetauto reads them back.
		Assert.Equal("ok", Web.Get(Auto + "rgetauto&getmatno=MJAUTO").Trim());
		var rows = Rows(Web.Get(Auto + "ggetauto&getmatno=MJAUTO"), "//z:row");
		// A picked line is allocated from its batch, vendor and braced stock seqno; an unpicked
		// line keeps the line vendor MJV1 and no batch.
		Assert.Equal(new[] { "MJP1:BA:5:MJV2:{" + a1 + "}", "MJP4::2:MJV1:" },
			rows.Select(x => $"{x.GetAttribute("partno")}:{x.GetAttribute("batno")}:{Num(x.GetAttribute("qty"))}:{x.GetAttribute("vendno")}:{x.GetAttribute("stseqno").ToUpperInvariant()}"));
		Assert.Equal(new[] { "Part one", "Part four" }, Attr(rows, "partdesc"));

		// row 1 gets a position, row 2 goes, a row is added by hand; a wrong number undoes the whole save
		string s0 = rows[0].GetAttribute("seqno"), s1 = rows[1].GetAttribute("seqno");
		// Allocation rows are posted as a flat rowset without a header; the page answers True or
		// False.
		Func<string[], string> post = r => Web.Post(Auto + "sgetauto", $"<xml {Ns}><rs:data>" + string.Concat(r.Select(x => "<z:row " + x + "/>")) + "</rs:data></xml>").Trim();
		Assert.Equal("True", post(new[] { AutoRow("2", s0, 1, "MJP1", "4", "MJPOS1"), AutoRow("3", s1, 2, "MJP4", "2", ""), AutoRow("1", "", 3, "MJP3", "1", "MJPOS2") }));
		// The unparsable qty "x" on the added row makes the page answer False, and the deletion of
		// row 1 in the same post is not kept either.
		Assert.Equal("False", post(new[] { AutoRow("3", s0, 1, "MJP1", "4", ""), AutoRow("1", "", 4, "MJP4", "x", "") }));
		var saved = Web.Sql("select partno,qty,posid,weight from agtgetmatauto where getmatno='MJAUTO' order by sortno").Rows.Cast<DataRow>();
		// Only the first post is kept: MJP1 at 4 on MJPOS1 and the hand-added MJP3, with the
		// deleted MJP4 row gone.
		Assert.Equal(new[] { "MJP1:4:MJPOS1:1.5", "MJP3:1:MJPOS2:1.5" }, saved.Select(x => $"{x[0]}:{Num(x[1])}:{x[2]}:{Num(x[3])}"));
	}

	static string RepoRoot()
	{
		// Climbs from the test binary's folder to the first ancestor that holds a stubs folder.
		var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
		while (!Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
		return d.FullName;
	}

	static bool Wait(Func<bool> f)
	{
		// Polls up to 100 times, 100 ms apart (about 10 s), then checks once more so the result is
		// the final state.
		for (int i = 0; i < 100 && !f(); i++) Thread.Sleep(100);
		return f();
	}

	[Fact]
	public void TransferToOtherInstallation()
	{
		// Port 0 lets the OS choose a free loopback port; the listener stops at once so the
		// service process can bind it.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		Web.Sql("insert agtgettranseth(setid,setname,createby,lasteditby) values('MJSET','MJ transfer','MJU','MJU');" +
			"insert agtgettranseti(setid,webid,compid,sortno,rate,curcode,odotlen,pdotlen) values('MJSET',@p0,'MJC1',1,50,'',2,2)", "127.0.0.1:" + port);
		// Reads a requisition's logged transfer failure as port|message; empty when there is no
		// such row.
		Func<string, string> bad = doc => Convert.ToString(Web.Scalar("select concat(ipport,'|',errmsg) from agmbadtran where compid='MJC1' and refno=@p0", doc));
		string root = RepoRoot(), dll = Path.Combine(root, "stubs/GmService/bin/Release/net10.0/GmService.dll");
		// The service project is built only when its Release output is missing.
		if (!File.Exists(dll)) Process.Start("dotnet", $"build -nologo -v q -c Release \"{root}/stubs/GmService/GmService.csproj\"").WaitForExit();
		var seen = new List<string>();
		// Output is redirected so its lines can be collected; seen is locked because
		// OutputDataReceived fires on another thread.
		var gm = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port}") { UseShellExecute = false, RedirectStandardOutput = true } };
		gm.OutputDataReceived += (s, e) => { if (e.Data != null) lock (seen) seen.Add(e.Data); };
		gm.Start();
		gm.BeginOutputReadLine();
		string no;
		try
		{
			// The first output line is taken as the sign that the service is up.
			Assert.True(Wait(() => { lock (seen) return seen.Count > 0; }), "GM stand-in did not start");
			// signed at once, the set's line sends it with half of each quantity (rate 50)
			string r = Web.Post(Save, Doc(Head("", "1", tsetid: "MJSET"), Line("MJP1", 1, "4", "1"), Line("MJP4", 2, "2", "1")));
			Assert.StartsWith("ok:", r);
			no = r.Substring(3);
			// The service echoes what it stored: MJP1 4 × 50% = 2 and MJP4 2 × 50% = 1; on timeout
			// the message lists all output.
			Assert.True(Wait(() => { lock (seen) return seen.Contains($"savetb MJC1 {no} MJP1=2 MJP4=1"); }), string.Join("\n", seen));
			Assert.Equal("", bad(no));
			// a requisition without lines is refused by the service; the failure is logged, the requisition stays signed
			r = Web.Post(Save, Doc(Head("", "1", tsetid: "MJSET")));
			Assert.StartsWith("ok:", r);
			no = r.Substring(3);
			// The logged failure holds the service's port and its answer.
			Assert.Equal($"{port}|er:requisition {no} has no lines", bad(no));
		}
		finally { gm.Kill(); gm.WaitForExit(); }
		// nothing listening: the save fails and nothing of it is kept
		Assert.StartsWith("er:", Web.Post(Save, Doc(Head("", "1", tsetid: "MJSET"), Line("MJP1", 1, "1", "1"))));
		// Only the two requisitions sent while the service ran exist; MJP1 is 100 - 4 = 96 because
		// the lineless one took nothing and the failed one was not kept.
		Assert.Equal(2, Count("select count(*) from agtgetmath where tsetid='MJSET'"));
		Assert.Equal(96.0, Good("MJP1"));
	}

	[Fact]
	public void RequisitionPagesOpenWithData()
	{
		var ids = InsertDoc("MJPAGE", ("MJP1", 1, 5), ("MJP4", 2, 2));
		// editmode 2 opens the stored requisition; values come back as td cells with ids.
		string edit = Web.Get("alroto/GT/agtgetMatEdit.aspx?editmode=2&getmatno=MJPAGE&flowtype=m");
		Assert.Contains("<td id=\"h_vendno\">MJV1</td>", edit);
		// Each company flag is written as True or False, except ifsizerun, which the page writes
		// as 1 or 0.
		var para = Web.Sql("select gthavepd,getqtyoversto,bavendsel,ifgetvendauto,ifusepeeqty,ifgetselpdvend,ifautostore,ifsizerun from asycomppara2").Rows[0];
		foreach (DataColumn c in para.Table.Columns)
			Assert.Contains($"<td id=\"{c.ColumnName}\">{(c.ColumnName == "ifsizerun" ? (Convert.ToBoolean(para[c]) ? "1" : "0") : Convert.ToBoolean(para[c]).ToString())}</td>", edit);
		Assert.Contains("<td id=\"getmatno\">MJPAGE</td>", Web.Get("alroto/GT/agtgetmatauto.aspx?getmatno=MJPAGE&dotlen=2&editmode=2"));
		Assert.Contains($"<td id=\"seqno\">{ids[0]}</td>", Web.Get($"alroto/GT/agtgetmatbatqtyitem.aspx?partno=MJP1&seqno={ids[0]}&qty=5&unitrate=1&dotlen=2&editmode=2&getmatno=MJPAGE&flowtype=m"));
		Assert.Contains("<td id=\"no\">MJPAGE</td>", Web.Get("GT/alroto/GT/agtgetMatprtSearch.aspx?no=MJPAGE"));
		// The list and search pages must render a heading with text.
		foreach (var page in new[] { "agtgetMatList", "agtgetmatSearch" })
			Assert.DoesNotContain("<h2></h2>", Web.Get($"alroto/GT/{page}.aspx"));
	}
}
