/*
 * Reads and writes a returned-goods document kept as one header row in agtgetbackh with item rows
 * in agtgetbacki, plus per-item batch allocations in agtgetbackibat, a snapshot copy of those in
 * agtgetmatibattmp, and auto-fill rows in agtgetbackauto. GetItem builds nested rs:data/z:row XML
 * with the header, its items, and each item's units; SaveItem takes that XML back and, in one
 * transaction, checks it, writes the header and items, then either confirms through the stored
 * procedure or raises a flow alert. The batch methods show, save, snapshot and restore the
 * allocations, DoZhuan turns the document into an inback document, and every public method reports
 * its outcome as a string.
 */
using System;
using System.Web;
using System.Xml;
using System.Data.SqlClient;
using System.Data;
using com.midarex.elvavan.DataAccessLayer;
using midarex_daltevex.BusinessPlatform;
using renrato.Components.SY;
using renrato.Components.IN;
using renrato.Components.common;
namespace renrato.Components.GT
{
    /// <summary>
    /// Has no instance state: all methods are static and share only the Funcno constant, so callers
    /// pass the connection string (DBStr) on every call.
    /// </summary>
    public class VAgtgetback {
        /// <summary>
        /// Key of this document type in the flow tables: it is passed to DataTools.IsNoByFlow and
        /// VasyDoFlow and written as funcno into asyalert and asydellog. Several SQL strings below
        /// repeat the literal 'GT_MANAGE_AGTGETBACK' instead of using this constant, so changing
        /// the value means changing those strings too.
        /// </summary>
        private const string Funcno = "GT_MANAGE_AGTGETBACK";
        /// <summary>
        /// Returns the header row (joined to user, vendor and part names) with its item rows nested
        /// as child z:row elements, and each item's unit rows nested under that item. Any exception
        /// is swallowed and the literal string "error" is returned, so callers must test for that
        /// value.
        /// </summary>
        public static string GetItem(string getbackno,string DBStr) {
            XmlDocument lDom = new XmlDocument();
            try {
                // Left joins keep the header even when the user, part or vendor lookup has no
                // match; those name columns then come back empty.
                string strSql = "select a.*,b.lname,d.vendname,c.partdesc from agtgetbackh a left outer join asyuser b on a.doby=b.userno left outer join abaproddocu c on a.partno=c.partno  left outer join aacvend d on a.vendno=d.vendno where Getbackno=@getbackno";
                // A null number is sent as an empty string, which matches no header, so the result
                // holds no rows instead of throwing.
                DataSet objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter("@getbackno", getbackno ?? ""));
                // Unlike the header query, the joins to astinstore and abaproddocu_v are inner, so
                // an item with no stock row or no product-view row is left out of the result. When
                // routetype is empty, the ppartno test is bypassed and any stock row of the same
                // part matches.
                strSql = "select a.*,b.goodqty,b.onpdqty,d.vendname,baunit=c.unit,baunitdesc=c.unitdesc,c.gooddays,c.stbat,e.badreason,c.daino from agtgetbacki a inner join astinstore b on a.partno=b.partno and (a.ppartno=b.ppartno or a.routetype='') inner join abaproddocu_v c on a.partno=c.partno left outer join aacvend d on a.vendno=d.vendno left outer join ababadreason e on a.badno=e.badno where Getbackno=@getbackno order by sortno";
                DataSet objDataSet_i = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter("@getbackno", getbackno ?? ""));
                // Merges the two datasets so each item row becomes a child of the header row,
                // which is the shape the XPath "//rs:data/z:row/z:row" below and SaveItem both
                // rely on.
                lDom = ConvertXml.AddChildNodes(objDataSet, objDataSet_i);

                objDataSet.Dispose();
                XmlNamespaceManager lNsmg = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                XmlNodeList rows_i = lDom.SelectNodes("//rs:data/z:row/z:row", lNsmg);
                XmlDocument lxmldoc = new XmlDocument();
                // One extra query per item: a document with N items costs N further round trips to
                // the database.
                for (int i = 0; i < rows_i.Count; i++) {
                    XmlElement rowsi = (XmlElement)rows_i[i];
                    strSql = "select * from abaprodunit_v where partno=@partno";
                    DataSet objDataSet_j = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter("@partno", rowsi.GetAttribute("partno")));
                    // The units are converted into a separate XmlDocument, so their rs:data
                    // element has to go through ImportNode before it can be appended to lDom; .NET
                    // rejects appending a node owned by another document.
                    lxmldoc = ConvertXml.NodesToAttributes(objDataSet_j);
                    XmlNamespaceManager lNsmg_j = ConvertXml.getNamespaceManager_rsz(lxmldoc.NameTable);
                    XmlElement rows = (XmlElement)lxmldoc.SelectSingleNode("//rs:data", lNsmg_j);
                    XmlNode newNode = lDom.ImportNode(rows, true);
                    rowsi.AppendChild(newNode);
                }
                objDataSet = null;
                objDataSet_i = null;
                return lDom.InnerXml;
            }
            catch {
                // The exception detail is lost here; a failure in any of the queries or
                // conversions gives the same "error" result.
                return "error";
            }
        }

        /// <summary>
        /// Saves a header z:row and its child item z:rows, each carrying an editmode attribute, in
        /// one transaction. Success returns "ok:" plus the document number. Otherwise it returns
        /// "er:01" for a closed stock period, "NN:sortno" codes for a failing item line, any text
        /// from FlowConfirm or BatAutoManage, "20", "30" or "40" for some exception messages, or
        /// the raw exception message.
        /// </summary>
        public static string SaveItem(XmlDocument lDom, string DBStr) {
            XmlElement rows;
            DataSet objDataSet;
            string getbackno;
            bool IsAskMaker;
            byte editmode;

            string returnValue = "ERROR";

            bool hasFlow = false;
            DateTime lDate;
            int sortno;

            SqlDataAdapter daTmp = new SqlDataAdapter();
            // Every single quote in the whole document is doubled before reloading, so all
            // attribute values read later are already escaped for the SQL string literals built by
            // concatenation. Values must not be escaped again, and anything read from lDom still
            // holds the doubled quotes.
            System.Text.StringBuilder xmlBuilder = new System.Text.StringBuilder(lDom.InnerXml);
            xmlBuilder = xmlBuilder.Replace("'", "''");
            lDom.LoadXml(xmlBuilder.ToString());

            // Every statement below runs on this one command, so all header, item, alert and batch
            // changes commit or roll back together through SqlHelper.SqlCommit and
            // SqlHelper.SqlRollback.
            SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
            command.CommandType = CommandType.Text;
            XmlNamespaceManager lNsmg = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
            // The first z:row in document order is the header, because the items are its children.
            rows = (XmlElement)lDom.SelectSingleNode("//z:row", lNsmg);
            try {
                // A true company parameter getpdmatsel relaxes the material checks that return
                // codes 50, 60 and 61 below. If the table has no row, ExecuteScalar gives null and
                // Convert.ToBoolean turns that into false.
                command.CommandText = "select getpdmatsel from asycomppara2";
                IsAskMaker = Convert.ToBoolean(command.ExecuteScalar());

                // An empty vendor is stored as the placeholder ZZZZ; items get the same treatment
                // in the loop.
                if (rows.GetAttribute("vendno").Trim() == "") {
                    rows.SetAttribute("vendno", "ZZZZ");
                }
                // For every mode except delete, the save is refused when asttotstofh holds a row
                // dated on or after the document date. datediff(day, dodt, docdate) is negative or
                // zero in that case: a row five days after the document date gives -5, so er:01 is
                // returned.
                if (rows.GetAttribute("editmode") != "3") {
                    command.CommandText = "select top 1 dodt from asttotstofh where datediff(day,dodt,'" + TypeCheck.SubString(rows.GetAttribute("dodt"), 0, 10) + "')<=0 order by dodt desc";
                    if (command.ExecuteScalar() != null) {                        
                        returnValue = "er:01";
                        SqlHelper.SqlRollback(command);
                        return returnValue;
                    }
                }

                VasySeqNo myVasySeqNo = new VasySeqNo();
                myVasySeqNo.setDBStr = DBStr;
                VasyAlert MyvasyAlert = new VasyAlert();
                MyvasyAlert.setDBStr = DBStr;

                //生成及處理憑證號問題
                if (rows.GetAttribute("getbackno").Trim().Length == 0) {
                    if (!TypeCheck.IsDate(rows.GetAttribute("dodt"))) {
                        lDate = System.DateTime.Today;
                    }
                    else {
                        lDate = Convert.ToDateTime(TypeCheck.SubString(rows.GetAttribute("dodt"), 0, 10));
                    }
                    getbackno = myVasySeqNo.NextSeqno("getbackno", lDate, command);
                }
                else {
                    getbackno = rows.GetAttribute("getbackno");
                }

                string vendno = rows.GetAttribute("vendno");
                // Convert.ToByte throws on an empty or non-numeric editmode; the catch then
                // returns the exception message.
                editmode = Convert.ToByte(rows.GetAttribute("editmode"));

                // For every status except the Ledgerstatus.数据录入 member, hasFlow is worked out up
                // front, because edit and delete need it to decide whether to call FlowConfirm
                // before they change rows. hasFlow is true when IsNoByFlow returns false.
                if (editmode != (Byte)Ledgerstatus.数据录入) {
                    hasFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getbackno='" + getbackno + "'", "agtgetbackh", command);
                }

                // Header modes are "1" insert, "2" update and "3" delete. Any other value leaves
                // the header row untouched but still processes the items.
                switch (rows.GetAttribute("editmode")) {
                    case "1":
                        command.CommandText = "insert agtgetbackh (getbackno,refno,dodt,doby,vendno,remark,note1,"
                            + "createby,lasteditby,partno,pdqty) "
                            + "values ('" + getbackno + "',N'" + rows.GetAttribute("refno") + "',N'" + TypeCheck.SubString(rows.GetAttribute("dodt"), 0, 10) + "',N'" + rows.GetAttribute("doby") + "',N'" + rows.GetAttribute("vendno") + "',N'" + rows.GetAttribute("remark") + "',N'" + rows.GetAttribute("note1") + "',N'" + rows.GetAttribute("createby") + "',N'" + rows.GetAttribute("lasteditby") + "','" + rows.GetAttribute("partno") + "'," + Convert.ToDouble(rows.GetAttribute("pdqty")) + ")";
                        command.ExecuteNonQuery();
                        break;
                    case "2":
                        // With no flow configured, FlowConfirm with doType 0 runs before the
                        // header changes. Any non-empty answer rolls the transaction back and is
                        // returned as is.
                        if (!hasFlow) {
                            returnValue = FlowConfirm(getbackno, 0, command);
                            if (returnValue != "")
                            {
                                SqlHelper.SqlRollback(command);
                                return returnValue;
                            }
                        }

                        // The WHERE clause uses the getbackno attribute of the row, not the local
                        // variable, so an edit needs the number present in the XML.
                        command.CommandText = "update agtgetbackh set refno=N'" + rows.GetAttribute("refno") + "',dodt=N'" + TypeCheck.SubString(rows.GetAttribute("dodt"), 0, 10) + "',doby=N'" + rows.GetAttribute("doby") + "',vendno=N'" + rows.GetAttribute("vendno") + "',remark=N'" + rows.GetAttribute("remark") + "',note1=N'" + rows.GetAttribute("note1") + "',"
                        + "lasteditby=N'" + rows.GetAttribute("lasteditby") + "',lasteditdt=getdate(),partno='" + rows.GetAttribute("partno") + "',pdqty=" + Convert.ToDouble(rows.GetAttribute("pdqty")) + " "
                        + "where getbackno='" + rows.GetAttribute("getbackno") + "'";
                        command.ExecuteNonQuery();
                        break;
                    case "3":
                        if (!hasFlow) {
                            returnValue = FlowConfirm(getbackno, 0, command);
                            if (returnValue != "")
                            {
                                SqlHelper.SqlRollback(command);
                                return returnValue;
                            }
                        }

                        // Batch snapshot and batch rows are found by joining to agtgetbacki, so
                        // they must be deleted before the item rows. The last three statements
                        // strip the number from the ';'-separated togetbackno lists. Removing B
                        // from "A;B;C" gives "A;;C" and then "A;C"; removing A from "A;B" gives
                        // ";B" and then "B".
                        command.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbacki b on a.seqno=convert(varchar(38),b.seqno) where b.getbackno='" + getbackno + "';"
                           + "delete agtgetbackibat from agtgetbackibat a inner join agtgetbacki b on a.seqno=convert(varchar(38),b.seqno) where b.getbackno='" + getbackno + "';"
                           + "delete asyalert where refno='" + getbackno + "' and funcno='GT_MANAGE_AGTGETBACK';"
                           + "delete agtgetbacki where getbackno='" + getbackno + "';"
                           + "delete agtgetbackhist where getbackno='" + getbackno + "';"
                           + "delete agtgetbackh where getbackno='" + getbackno + "';"
                           + "delete agtgetbackauto where getbackno='" + getbackno + "';"
                           + "Update agtgetbackchkh set togetbackno=replace(togetbackno,'" + getbackno + "','') where togetbackno like '%" + getbackno + "%';"
                           + "Update agtgetbackchkh set togetbackno=replace(togetbackno,';;',';') where togetbackno like '%;;%';"
                           + "update agtgetbackchkh set togetbackno=substring(togetbackno,2,len(togetbackno)) where togetbackno like ';%'";
                        command.ExecuteNonQuery();
                        // Writes a deletion log entry holding the deleting user from the deldoby
                        // attribute and the vendor number in the remark.
                        command.CommandText = "insert into asydellog (refno,funcno,userno,remark) values(N'" + getbackno + "','" + Funcno + "',N'" + rows.GetAttribute("deldoby") + "',N'廠商:" + rows.GetAttribute("vendno") + "')";
                        command.ExecuteNonQuery();
                        // Delete skips the item loop and the status switch and goes straight to
                        // the batch handling and commit, still using the hasFlow value worked out
                        // above.
                        goto SubExitLine;
                }

                // The rows variable now walks the items; the header element is fetched again after
                // the loop because its createby and lasteditby are needed there.
                XmlNodeList rows_i= lDom.SelectNodes("//z:row/z:row",lNsmg);
                for (int i=0;i<rows_i.Count;i++) {
                    rows=(XmlElement)rows_i[i];
                    sortno=Convert.ToInt32(rows.GetAttribute("sortno"));
                    // dyrate starts at 1 for every item and changes only in the
                    // substitute-material branch below.
                    rows.SetAttribute("dyrate","1");
                    if (rows.GetAttribute("vendno").Trim() =="") {
                        rows.SetAttribute("vendno","ZZZZ");
                    }
                    // Items that refer to a source order line (orefno) and are not being deleted
                    // are checked against apdprodi and apdprodmat. The codes are 40 for a missing
                    // source line, 70 for a ppartno mismatch, 80 for a batch mismatch, 50 for a
                    // missing material line, 60 for a part matching neither partno nor pdpartno,
                    // and 61 for a missing substitution rate. The last three are skipped when
                    // IsAskMaker is true.
                    if (rows.GetAttribute("orefno") !="" && rows.GetAttribute("editmode")!="3") {
                        objDataSet=new DataSet();
                        // osortno must be numeric; Convert.ToInt32 throws otherwise and the save
                        // rolls back.
                        command.CommandText = "select seqno,ppartno,batno from apdprodi where pdno='" + rows.GetAttribute("orefno") + "' and sortno=" + Convert.ToInt32(rows.GetAttribute("osortno"));
                        // The adapter reuses the transactional command; Fill leaves an already
                        // open connection open, so the transaction carries on.
                        daTmp.SelectCommand=command;
                        daTmp.Fill(objDataSet);
                        if (objDataSet.Tables[0].Rows.Count >0) {
                            if (objDataSet.Tables[0].Rows[0][1].ToString() != rows.GetAttribute("ppartno")) {
                                returnValue = "70:" + sortno;
                                SqlHelper.SqlRollback(command);
                                return returnValue;
                            }
                            if (objDataSet.Tables[0].Rows[0][2].ToString() != rows.GetAttribute("batno")) {
                                returnValue = "80:" + sortno;
                                SqlHelper.SqlRollback(command);
                                return returnValue;
                            }
                            // The source line's seqno is compared with pdseqno in braced form, so
                            // the braces are added around the value here.
                            command.CommandText = "select seqno,partno from apdprodmat where pdseqno='{" + objDataSet.Tables[0].Rows[0][0] + "}' and sortno=" + Convert.ToInt32(rows.GetAttribute("matsortno"));
                            objDataSet=new DataSet();
                            daTmp.SelectCommand=command;
                            daTmp.Fill(objDataSet);
                            if (objDataSet.Tables[0].Rows.Count >0) {
                                // Fails when the material line's part is neither the item part nor
                                // the item's pdpartno, unless IsAskMaker is set.
                                if (objDataSet.Tables[0].Rows[0][1].ToString() != rows.GetAttribute("partno") && objDataSet.Tables[0].Rows[0][1].ToString() != rows.GetAttribute("pdpartno") && !IsAskMaker) {
                                    returnValue = "60:" + sortno;
                                    SqlHelper.SqlRollback(command);
                                    return returnValue;
                                }
                                // When the item part differs from the material part but pdpartno
                                // matches, the item is treated as a substitute and its rate comes
                                // from abaproddy_v. qty 3 with baseqty 2 gives 1.5, and baseqty 0
                                // with qty 4 gives 4.
                                if (objDataSet.Tables[0].Rows[0][1].ToString() != rows.GetAttribute("partno") && objDataSet.Tables[0].Rows[0][1].ToString() == rows.GetAttribute("pdpartno")) {
                                    command.CommandText = "select top 1 dyrate=case when baseqty=0 then qty else qty/baseqty end from abaproddy_v where (partno='" + rows.GetAttribute("pdpartno") + "' and dypartno='" + rows.GetAttribute("partno") + "')";
                                    object dyrate = command.ExecuteScalar();
                                    if (dyrate == null && !IsAskMaker) {
                                        returnValue = "61:" + sortno;
                                        SqlHelper.SqlRollback(command);
                                        return returnValue;
                                    }
                                    // With IsAskMaker set and no rate row found, the rate stays
                                    // "1".
                                    rows.SetAttribute("dyrate",(dyrate ?? "1").ToString());
                                }
                            }
                            else {
                                // A source line with no material line at matsortno is rejected
                                // only when IsAskMaker is false; otherwise the item is saved
                                // unchecked.
                                if (!IsAskMaker) {
                                    returnValue = "50:" + sortno;
                                    SqlHelper.SqlRollback(command);
                                    return returnValue;
                                }
                            }
                        }
                        else {
                            returnValue = "40:" + sortno;
                            SqlHelper.SqlRollback(command);
                            return returnValue;
                        }
                    }

                    // Applies to every item with routetype "$" that is not being deleted, with or
                    // without a source order. A vendor whose store type, or whose parent store
                    // type, is "2" is refused with code 92.
                    if (rows.GetAttribute("routetype").Trim() == "$" && rows.GetAttribute("editmode")!="3") {
                        command.CommandText = "select a.storetype, b.pstoretpno from aacvend a left outer join aststoretype b on a.storetype=b.storetpno where a.vendno='" + rows.GetAttribute("vendno") + "'";
                        objDataSet=new DataSet();
                        daTmp.SelectCommand=command;
                        daTmp.Fill(objDataSet);
                        if (objDataSet.Tables[0].Rows.Count >0) {
                            if (objDataSet.Tables[0].Rows[0][0].ToString().Trim() == "2" || objDataSet.Tables[0].Rows[0][1].ToString().Trim() == "2") {
                                returnValue = "92:" + sortno;
                                SqlHelper.SqlRollback(command);
                                return returnValue;
                            }
                        }
                    }

                    if (rows.GetAttribute("barqty")==null) { rows.SetAttribute("barqty", "0");}
                    if (rows.GetAttribute("peeqty")==null) { rows.SetAttribute("peeqty", "0");}

                    // Item modes are "0" renumber only, "1" insert, "2" full update by seqno and
                    // "3" delete together with its batch rows. Other values are ignored.
                    switch (rows.GetAttribute("editmode")) {
                        case "0":
                            command.CommandText = "update agtgetbacki set sortno=" + sortno + " where seqno='" + rows.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "1":
                            command.CommandText = "insert agtgetbacki (getbackno,partno,partdesc,sizes,sortno,osortno,qty,unit,unitrate,orefno,oseqno,batno,vendno,"
                                + "matseqno,matsortno,remark,createby,lasteditby,ppartno,routetype,pdpartno,dyrate,badno,dealno,sizeof,barqty,peeqty) "
                                + "values ('" + getbackno + "',N'" + rows.GetAttribute("partno") + "',N'" + rows.GetAttribute("partdesc") + "',N'" + rows.GetAttribute("sizes") + "'," + sortno + ",N'" + rows.GetAttribute("osortno") + "'," + Convert.ToDouble(rows.GetAttribute("qty")) + ",N'" + rows.GetAttribute("unit") + "'," + Convert.ToDouble(rows.GetAttribute("unitrate")) + ",N'" + rows.GetAttribute("orefno") + "',N'" + rows.GetAttribute("oseqno") + "',N'" + rows.GetAttribute("batno") + "',N'" + rows.GetAttribute("vendno") + "',"
                                + "N'" + rows.GetAttribute("matseqno") + "',N'" + rows.GetAttribute("matsortno") + "',N'" + rows.GetAttribute("remark") + "',N'" + rows.GetAttribute("createby") + "',N'" + rows.GetAttribute("lasteditby") + "',N'" + rows.GetAttribute("ppartno") + "',N'" + rows.GetAttribute("routetype") + "',N'" + rows.GetAttribute("pdpartno") + "'," + Convert.ToDouble(rows.GetAttribute("dyrate")) + ",N'" + rows.GetAttribute("badno") + "'," + Convert.ToDouble(rows.GetAttribute("dealno")) + ",N'" + rows.GetAttribute("sizeof") + "'," + TypeCheck.ToDouble(rows.GetAttribute("barqty")) + "," + TypeCheck.ToDouble(rows.GetAttribute("peeqty")) + ")";
                            command.ExecuteNonQuery();
                            // Batch rows entered before their item existed carry the item's sortno
                            // as text in seqno. This rekeys every such row of the document to the
                            // item's real seqno, so rows saved under '3' attach to the item with
                            // sortno 3. It runs after each insert, so items inserted later in the
                            // loop are covered in their own pass.
                            command.CommandText = "update agtgetbackibat set seqno=convert(varchar(38),b.seqno) from agtgetbackibat a inner join agtgetbacki b on a.seqno=convert(varchar(10),b.sortno) where b.getbackno='" + getbackno + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "2":
                            command.CommandText = "update agtgetbacki set partno=N'" + rows.GetAttribute("partno") + "',partdesc=N'" + rows.GetAttribute("partdesc") + "',sizes=N'" + rows.GetAttribute("sizes") + "',sortno=" + sortno + ",osortno=N'" + rows.GetAttribute("osortno") + "',qty=" + Convert.ToDouble(rows.GetAttribute("qty")) + ",unit=N'" + rows.GetAttribute("unit") + "',unitrate=" + Convert.ToDouble(rows.GetAttribute("unitrate")) + ",orefno=N'" + rows.GetAttribute("orefno") + "',oseqno=N'" + rows.GetAttribute("oseqno") + "',batno=N'" + rows.GetAttribute("batno") + "',vendno=N'" + rows.GetAttribute("vendno") + "',"
                               + "matseqno=N'" + rows.GetAttribute("matseqno") + "',matsortno=N'" + rows.GetAttribute("matsortno") + "',remark=N'" + rows.GetAttribute("remark") + "',createby=N'" + rows.GetAttribute("createby") + "',lasteditby=N'" + rows.GetAttribute("lasteditby") + "',ppartno=N'" + rows.GetAttribute("ppartno") + "',routetype=N'" + rows.GetAttribute("routetype") + "',pdpartno=N'" + rows.GetAttribute("pdpartno") + "',dyrate=" + Convert.ToDouble(rows.GetAttribute("dyrate")) + ",badno=N'" + rows.GetAttribute("badno") + "',dealno=" + Convert.ToDouble(rows.GetAttribute("dealno")) + ",sizeof=N'" + rows.GetAttribute("sizeof") + "',barqty=" + TypeCheck.ToDouble(rows.GetAttribute("barqty")) + ",peeqty=" + TypeCheck.ToDouble(rows.GetAttribute("peeqty")) + " where seqno='" + rows.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "3":
                            // The row's seqno goes through TypeCheck.ChkSeqno and is compared with
                            // '{'+a.seqno+'}', so the braced form is matched here, while the item
                            // row itself is deleted by the raw attribute.
                            command.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbacki b on a.seqno=convert(varchar(38),b.seqno) where '{'+a.seqno+'}'='" + TypeCheck.ChkSeqno(rows.GetAttribute("seqno")) + "';"
                               + "delete agtgetbackibat from agtgetbackibat a inner join agtgetbacki b on a.seqno=convert(varchar(38),b.seqno) where '{'+a.seqno+'}'='" + TypeCheck.ChkSeqno(rows.GetAttribute("seqno")) + "';"
                               + "delete agtgetbacki where seqno='" + rows.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;
                    }
                }
                rows = (XmlElement)lDom.SelectSingleNode("//z:row", lNsmg);

                // Runs only for the data-entry and restore statuses, after the items are saved,
                // and works out hasFlow again. With no flow, the header is marked dook=1 and
                // FlowConfirm runs with doType 1. With a flow, the document's alert is deleted and
                // inserted again with the next flow step from GetNextFlow, so each document keeps
                // one alert for this function.
                switch (editmode) {
                    case (Byte)Ledgerstatus.数据录入:
                        hasFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getbackno='" + getbackno + "'", "agtgetbackh", command);
                        if (!hasFlow) {
                            command.CommandText = "update agtgetbackh set dook=1 where getbackno='" + getbackno + "'";
                            command.ExecuteNonQuery();
                            returnValue = FlowConfirm(getbackno, 1, command);
                            if (returnValue != "") {
                                SqlHelper.SqlRollback(command);
                                return returnValue;
                            }
                        }
                        else {
                            command.CommandText = "delete asyalert where funcno='" + Funcno + "' and refno='" + getbackno + "'";
                            command.ExecuteNonQuery();

                            command.CommandText = "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('" 
                                + getbackno + "','" + Funcno + "','getbackno','" 
                                + MyvasyAlert.GetNextFlow(command, Funcno, "m") + "',N'" + rows.GetAttribute("createby") + "',N'" + rows.GetAttribute("createby") + "',N'"
                                + ERPConfig.GetString("addno") + "')";
                            command.ExecuteNonQuery();
                        };
                        break;
                    case (Byte)Ledgerstatus.修改恢复:
                        hasFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getbackno='" + getbackno + "'", "agtgetbackh", command);
                        if (!hasFlow) {
                            // Both statements go in one batch, so the alert removal and the dook
                            // flag are applied together before the stored procedure is called.
                            command.CommandText = "delete asyalert where funcno='" + Funcno + "' and refno='" + getbackno + "';"
                                + "update agtgetbackh set dook=1 where getbackno='" + getbackno + "'";
                            command.ExecuteNonQuery();
                            returnValue = FlowConfirm(getbackno, 1, command);
                            if (returnValue != "") {
                                SqlHelper.SqlRollback(command);
                                return returnValue;
                            }
                        }
                        else {
                            command.CommandText = "delete asyalert where funcno='" + Funcno + "' and refno='" + getbackno + "'";
                            command.ExecuteNonQuery();

                            command.CommandText = "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('" + getbackno + "','" + Funcno+"','getbackno','" 
                                + MyvasyAlert.GetNextFlow(command, Funcno, "m") + "',N'" + rows.GetAttribute("createby") + "',N'" + rows.GetAttribute("createby") + "',N'"
                                + rows.GetAttribute("lasteditby") + ERPConfig.GetString("modifyno") + "')";
                            command.ExecuteNonQuery();
                        };
                        break;
                }

                // Reached by every mode, including the jump from delete. With a flow configured,
                // BatAutoManage "gtback" runs inside the same transaction, and any non-empty
                // result rolls the whole save back.
                SubExitLine:
                if (hasFlow) {
                    returnValue= Commonbatlogic.BatAutoManage("gtback", getbackno, command);
                    if (returnValue !="") {
                        SqlHelper.SqlRollback(command);
                        return returnValue;
                    }
                }

                // Everything after the commit (auto store and flow dispatch) runs outside the
                // transaction, so a failure there does not undo the saved document.
                SqlHelper.SqlCommit(command);
                // Auto store runs only when at least one item was inserted or deleted, a flow is
                // configured, and the company parameter ifautostore returns the exact string
                // "True". openautostore opens its own transaction, and SaveItem goes on to report
                // ok whatever it returns.
                rows = (XmlElement)lDom.SelectSingleNode("//z:row/z:row[@editmode='1' or @editmode='3']", lNsmg);
                if (rows != null) {
                    if (hasFlow) {
                        if (VasyCompanyPara.ifautostore(DBStr) == "True") {
                            openautostore(getbackno, DBStr);
                        }
                    }
                }
                //發出處理流程
                VasyDoFlow myGenFlow = new VasyDoFlow(Funcno, DBStr, "agtgetbackh", "getbackno", getbackno, "m", editmode.ToString());
                // Hands the saved document to the flow engine with the header editmode as text.
                myGenFlow.DoWithFlow();

                returnValue = "ok:" + getbackno;
                return returnValue;

            }
            catch (Exception e) {
                // Exceptions are mapped by message text: "datetime" gives "20", "column name"
                // gives "30" and "float" gives "40". The bare "40" differs from the "40:sortno"
                // item code only by the missing suffix.
                SqlHelper.SqlRollback(command);
                string myerr = e.Message;
                if (myerr.IndexOf("datetime") != -1) {
                    return "20";
                }
                else if (myerr.IndexOf("column name") != -1) {
                    return "30";
                }
                else if (myerr.IndexOf("float") != -1) {
                    return "40";
                }

                return myerr;
            }
        }

        /// <summary>
        /// Calls agtgetbackflowconfirm_sp with the number, doType (0 before an edit or delete, 1
        /// after entry or restore) and a bit saying whether a flow exists. Returns the trimmed
        /// first value of the result, or "" when it is null or blank. Exceptions come back as "er:"
        /// plus the message, and callers treat any non-empty answer as failure.
        /// </summary>
        public static string FlowConfirm(string getbackno, byte doType, SqlCommand command) {
            bool hasFlow = false;
            byte HaveFlow = 0;
            object rtObject = null;

            try {
                VasyAlert myVasyAlert = new VasyAlert();
                myVasyAlert.setDBStr = command.Connection.ConnectionString;
                hasFlow = !DataTools.IsNoByFlow(Funcno, command.Connection.ConnectionString, "getbackno='" + getbackno + "'", "agtgetbackh", command);

                if (hasFlow) {
                    HaveFlow = 1;
                }
                else {
                    HaveFlow = 0;
                }

                // The shared transactional command is switched to stored-procedure mode with fresh
                // parameters and set back to text after the call, because SaveItem keeps using it
                // for concatenated SQL.
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "agtgetbackflowconfirm_sp";
                command.Parameters.Clear();
                command.Parameters.Add("@getbackno", SqlDbType.NVarChar, 20).Value = getbackno;
                command.Parameters.Add("@doType", SqlDbType.TinyInt).Value = doType;
                command.Parameters.Add("@HaveFlow", SqlDbType.Bit).Value = HaveFlow;
                rtObject = command.ExecuteScalar();
                command.CommandType = CommandType.Text;
                if (rtObject != null && rtObject.ToString().Trim() != "") {
                    return rtObject.ToString().Trim();
                }
                return "";
            }
            catch (Exception e) {
                return "er:" + e.Message;
            }
        }

        /// <summary>
        /// Converts a getback document into an inback document by passing the same XML to
        /// VAinbackXML.SaveItem. It uses a plain command, not a transaction, so the follow-up
        /// updates are not atomic with that save. It returns that save's result, "noqty" when there
        /// are no item rows, or an exception message.
        /// </summary>
        public static string DoZhuan(XmlDocument lDom, string DBStr) {
            string re = "";
            XmlElement lDomE = null;
            string fromRefno = "";

            SqlCommand mycmd = SqlHelper.GetCommand1(DBStr);
            try {
                XmlNamespaceManager lNsmg = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                lDomE = (XmlElement)lDom.SelectSingleNode("//rs:data/z:row", lNsmg);
                fromRefno = lDomE.GetAttribute("getbackno");
                // The parameter is added once and shared by every statement run on mycmd below.
                mycmd.Parameters.AddWithValue("@getbackno", fromRefno);

                XmlNodeList nodelist = lDom.SelectNodes("//z:row/z:row", lNsmg);
                if (nodelist.Count > 0) {
                    // Runs only when the header has at least one child item row.
                    re = VAinbackXML.SaveItem(DBStr, lDom, new string[] { "TH" });
                    if (TypeCheck.SubString(re, 0, 2) == "ok") {
                        // The new inback number is the text after "ok:"; for "ok:IB1" Substring(3)
                        // gives "IB1". It is written back as toinbackno, the inback alert gets the
                        // configured remark, and this document's alert is removed.
                        mycmd.Parameters.AddWithValue("@inbackno", re.Trim().Substring(3));
                        mycmd.CommandText = "update agtgetbackh set toinbackno=@inbackno where getbackno=@getbackno";
                        mycmd.CommandText += ";update asyalert set remark=N'" + ERPConfig.GetString("getbacktoinback") + "' where funcno='IN_MANAGE_AINBACK' and refno=@inbackno";
                        mycmd.CommandText += ";delete asyalert where funcno='GT_MANAGE_AGTGETBACK' and refno=@getbackno";
                        mycmd.ExecuteNonQuery();
                    }
                }
                else { re = "noqty"; }

                // Runs only when the result is exactly "ok" with no number, a case the branch
                // above does not handle.
                if (re == "ok") {
                    mycmd.CommandText = "delete asyalert where funcno='GT_MANAGE_AGTGETBACK' and refno=@getbackno";
                    mycmd.ExecuteNonQuery();
                }

                SqlHelper.EndCommand(mycmd);
                return re;
            }
            catch (Exception e) {
                SqlHelper.EndCommand(mycmd);
                return e.Message;
            }

        }

        #region  退貨 bat 管理

        /// <summary>
        /// Builds the same seven parameters for every batch query; each query uses only the names
        /// it mentions. partno comes from the argument, and callers pass "" when the query does not
        /// need it.
        /// </summary>
        private static SqlParameter[] BatParams(XmlElement lDomE, object partno) {
            return new SqlParameter[] {
                new SqlParameter("@keyvalue", lDomE.GetAttribute("KEYFIELDVALUE")),
                new SqlParameter("@seqno", lDomE.GetAttribute("seqno")),
                new SqlParameter("@partno", Convert.ToString(partno)),
                new SqlParameter("@fstbatno", lDomE.GetAttribute("fstbatno")),
                new SqlParameter("@tstbatno", lDomE.GetAttribute("tstbatno")),
                new SqlParameter("@fgooddt", lDomE.GetAttribute("fgooddt")),
                new SqlParameter("@tgooddt", lDomE.GetAttribute("tgooddt"))
            };
        }

        //bat頁面顯示方式
        public static string GetbatItem(XmlDocument lDom1, string DBStr) {
            // Builds the batch allocation view under one parent z:row, driven by the SEARCH
            // element of lDom1. With KEYFIELD "True", KEYFIELDVALUE is a document number and all
            // saved allocations of its items are listed. Otherwise it is a part number: the saved
            // allocations of the item seqno are shown, or a first-expiry proposal is built when
            // there are none. lDom1 is overwritten as scratch space, so the caller's document is
            // changed.
            XmlDocument lDom = new XmlDocument();
            XmlNamespaceManager nsmgr;
            XmlNodeList rows;
            XmlElement rowss;
            XmlElement lDomE,rowsi ,rows_o;
            XmlNode newNode;
            DataSet objDataSet, objDataSet_i;
            string sqlstr;
            double stqty;
            bool hasFlow;
            SqlCommand mycmd = null;
            try {
                nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                lDomE = (XmlElement)lDom1.SelectSingleNode("//SEARCH", nsmgr);
                // Returns "nokey" before any database work when the key is blank.
                if (lDomE.GetAttribute("KEYFIELDVALUE").Trim().Length == 0) {
                    return "nokey";
                }
                mycmd = SqlHelper.GetCommand1(DBStr);

                VasyAlert myVasyAlert = new VasyAlert();
                myVasyAlert.setDBStr = DBStr;
                // hasFlow is later put into SQL as bool.ToString(), which gives 'True' or 'False'.
                // The CASE test against 'true' therefore takes its first branch only under a
                // case-insensitive collation.
                hasFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getbackno='" + lDomE.GetAttribute("KEYFIELDVALUE") + "'", "agtgetbackh", mycmd);
                if (lDomE.GetAttribute("KEYFIELD") == "True") {
                    objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select getbackno from agtgetbackh where getbackno=@keyvalue", BatParams(lDomE, ""));
                    lDom.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
                    nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                    // If no header has that number, rows_o is null, the first AppendChild throws,
                    // and the method returns the exception message.
                    rows_o = (XmlElement)lDom.SelectSingleNode("//z:row", nsmgr);

                    // Allocations drawn from ainstoi stock lines, with inno taken from instono.
                    // Base-unit quantities are divided by the item unitrate: sendqty 24 with
                    // unitrate 12 shows bqty 2.
                    objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,c.qty,bqty=a.sendqty/c.unitrate,stqty=b.retqty/c.unitrate,bunitrate=c.unitrate,d.orefno,inno=d.instono,instqty=d.sendqty/c.unitrate from agtgetbackibat a inner join astxlbat b on a.stseqno=b.stseqno inner join agtgetbacki c on a.seqno=convert(varchar(38),c.seqno)inner join ainstoi d on a.stseqno=convert(varchar(38),d.seqno) where c.getbackno=@keyvalue order by c.sortno,b.gooddt", BatParams(lDomE, ""));
                    if (objDataSet.Tables[0].Rows.Count > 0) {
                      
                       lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
                        nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                        rows = lDom1.SelectNodes("//z:row", nsmgr);
                        for (int i = 0; i < rows.Count; i++) {
                            rowsi = (XmlElement)rows[i];
                            newNode = lDom.ImportNode(rowsi, true);
                            rows_o.AppendChild(newNode);
                        }
                    }
                    // The same listing for stock lines from apiprodi, with inno taken from pdno;
                    // both sets end up as children of the one parent row.
                    objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,c.qty,bqty=a.sendqty/c.unitrate,stqty=b.retqty/c.unitrate,bunitrate=c.unitrate,d.orefno,inno=d.pdno,instqty=d.sendqty/c.unitrate from agtgetbackibat a inner join astxlbat b on a.stseqno=b.stseqno inner join agtgetbacki c on a.seqno=convert(varchar(38),c.seqno)inner join apiprodi d on a.stseqno=convert(varchar(38),d.seqno) where c.getbackno=@keyvalue order by c.sortno,b.gooddt", BatParams(lDomE, ""));

                    if (objDataSet.Tables[0].Rows.Count > 0) {
                        lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
                        nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                        rows = lDom1.SelectNodes("//z:row", nsmgr);
                        for (int i = 0; i < rows.Count; i++) {
                            rowsi = (XmlElement)rows[i];
                            newNode = lDom.ImportNode(rowsi, true);
                            rows_o.AppendChild(newNode);
                        }
                    }
                }
                else {
                    // In part mode the parent row is the part itself from abaproddocu.
                    objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select partno from abaproddocu where partno=@keyvalue", BatParams(lDomE, ""));
                    lDom.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
                    nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                    rows_o = (XmlElement)lDom.SelectSingleNode("//z:row", nsmgr);

                    #region bat流水號，先進行的先出庫

                    // Saved allocations of one item seqno. stqty is the batch quantity still free:
                    // with a flow it is retqty/unitrate; without one, the snapshot's sendqty is
                    // subtracted first, and isnull falls back to retqty/unitrate when there is no
                    // snapshot row. retqty 100, snapshot 40 and unitrate 10 give 6.
                    objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,qty=" + Convert.ToDouble(lDomE.GetAttribute("qty")) + ",bqty=a.sendqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ",stqty=case when '" + hasFlow + "'='true' then b.retqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + " else isnull((b.retqty-e.sendqty)/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ",b.retqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ") end,bunitrate=" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ",d.orefno,inno=d.pdno,instqty=d.sendqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + "from agtgetbackibat a inner join astxlbat b on a.stseqno=b.stseqno inner join apiprodi d on a.stseqno=convert(varchar(38),d.seqno) left outer join agtgetmatibattmp e on b.stseqno=e.stseqno and e.seqno=@seqno where b.partno=@keyvalue and a.seqno=@seqno order by b.gooddt", BatParams(lDomE, "")); 

                    if (objDataSet.Tables[0].Rows.Count > 0) {
                        lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
                        nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                        rows = lDom1.SelectNodes("//z:row", nsmgr);
                        for (int i = 0; i < rows.Count; i++) {
                            rowsi = (XmlElement)rows[i];
                            newNode = lDom.ImportNode(rowsi, true);
                            rows_o.AppendChild(newNode);
                        }
                    }

                    objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,qty=" + Convert.ToDouble(lDomE.GetAttribute("qty")) + ",bqty=a.sendqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ",stqty=case when '" + hasFlow + "'='true' then b.retqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + " else isnull((b.retqty-e.sendqty)/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ",b.retqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ") end,bunitrate=" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ",d.orefno,inno=d.instono,instqty=d.sendqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + " from agtgetbackibat a inner join astxlbat b on a.stseqno=b.stseqno inner join ainstoi d on a.stseqno=convert(varchar(38),d.seqno) left outer join agtgetmatibattmp e on b.stseqno=e.stseqno and e.seqno=@seqno where b.partno=@keyvalue and a.seqno=@seqno order by b.gooddt", BatParams(lDomE, ""));
                    if (objDataSet.Tables[0].Rows.Count > 0) {
                        lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
                        nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                        rows = lDom1.SelectNodes("//z:row", nsmgr);
                        for (int i = 0; i < rows.Count; i++) {
                            rowsi = (XmlElement)rows[i];
                            newNode = lDom.ImportNode(rowsi, true);
                            rows_o.AppendChild(newNode);
                        }
                    }

                    nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                    rows = lDom.SelectNodes("//z:row/z:row", nsmgr);
                    // A proposal is built only when the item has no saved allocations; the
                    // KEYFIELD test is always true in this branch. The lookup returns a row only
                    // for a part flagged stbat=1, with sendqty = qty × unitrate in base units.
                    if (rows.Count == 0 && lDomE.GetAttribute("KEYFIELD") != "True") {
                        objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select partno,seqno=@seqno,qty=" + Convert.ToDouble(lDomE.GetAttribute("qty")) + ",sendqty=" + Convert.ToDouble(lDomE.GetAttribute("qty")) * Convert.ToDouble(lDomE.GetAttribute("unitrate")) + ",unitrate=" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + " from abaproddocu where stbat=1 and partno=@keyvalue", BatParams(lDomE, ""));
                        for (int jj = 0; jj < objDataSet.Tables[0].Rows.Count; jj++) {
                            stqty = 0;
                            // Candidate batches of the part from apiprodi stock lines, oldest good
                            // date first. An empty range bound in SEARCH turns that bound off
                            // through the "or @x=''" terms.
                            sqlstr = "select a.*,stqty=case when '" + hasFlow + "'='true' then a.retqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + " else isnull((a.retqty-c.sendqty)/" + objDataSet.Tables[0].Rows[jj]["unitrate"] + ",a.retqty/" + objDataSet.Tables[0].Rows[jj]["unitrate"] + ") end,b.orefno,inno=b.pdno,instqty=b.sendqty,today=convert(varchar(10),getdate(),121) from astxlbat a inner join apiprodi b on a.stseqno=convert(varchar(38),b.seqno) left outer join agtgetmatibattmp c on a.stseqno=c.stseqno and c.seqno=@seqno where a.partno=@partno"
                            + " and (a.stbatno>=@fstbatno or @fstbatno='')  and (a.stbatno<=@tstbatno or @tstbatno='')  and (a.gooddt>=@fgooddt or @fgooddt='') and (a.gooddt<=@tgooddt or @tgooddt='') order by a.gooddt";
                            objDataSet_i = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, BatParams(lDomE, objDataSet.Tables[0].Rows[jj]["partno"]));
                            lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet_i));
                            nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                            rows = lDom1.SelectNodes("//z:row", nsmgr);
                            // stqty is reused here as the quantity still to allocate. It is shared
                            // by both candidate loops, so apiprodi batches are used before ainstoi
                            // batches.
                            stqty = Convert.ToDouble(objDataSet.Tables[0].Rows[jj]["qty"]);
                            for (int l = 0; l < rows.Count; l++) {
                                rowss = (XmlElement)rows[l];
                                // A blank getbackno marks a row as a proposal that is not yet
                                // saved.
                                rowss.SetAttribute("getbackno", "");
                                rowss.SetAttribute("qty", objDataSet.Tables[0].Rows[jj]["qty"].ToString());
                                // The candidate query returns raw base-unit sendqty, so instqty is
                                // converted to item units here.
                                rowss.SetAttribute("instqty", Convert.ToString(Convert.ToDouble(rowss.GetAttribute("instqty")) / Convert.ToDouble(objDataSet.Tables[0].Rows[jj]["unitrate"])));
                                rowss.SetAttribute("stqty", rowss.GetAttribute("stqty"));
                                rowss.SetAttribute("bunitrate", objDataSet.Tables[0].Rows[jj]["unitrate"].ToString());
                                rowss.SetAttribute("seqno", objDataSet.Tables[0].Rows[jj]["seqno"].ToString());
                                // Batches whose good date is before today get bqty 0. Others take
                                // the smaller of free stock and what is still needed: needing 10
                                // from batches with 4 and 8 free gives 4, then 6, then 0 for every
                                // later batch. This compares yyyy-MM-dd strings, which sort like
                                // dates.
                                if (TypeCheck.SubString(rowss.GetAttribute("gooddt"), 0, 10).CompareTo(TypeCheck.SubString(rowss.GetAttribute("today"), 0, 10)) >= 0) {
                                    if (Convert.ToDouble(rowss.GetAttribute("stqty")) >= stqty) {
                                        rowss.SetAttribute("bqty", stqty.ToString());
                                        stqty = 0;
                                    }
                                    else {
                                        rowss.SetAttribute("bqty", rowss.GetAttribute("stqty"));
                                        stqty -= Convert.ToDouble(rowss.GetAttribute("stqty"));
                                    }
                                }
                                else {
                                    rowss.SetAttribute("bqty", "0");
                                }
                                newNode = lDom.ImportNode(rowss, true);
                                rows_o.AppendChild(newNode);
                            }

                            // The second source of candidates, ainstoi stock lines, continues from
                            // whatever remains unallocated after the apiprodi batches.
                            sqlstr = "select a.*,stqty=case when '" + hasFlow + "'='true' then a.retqty/" + Convert.ToDouble(lDomE.GetAttribute("unitrate")) + " else isnull((a.retqty-c.sendqty)/" + objDataSet.Tables[0].Rows[jj]["unitrate"] + ",a.retqty/" + objDataSet.Tables[0].Rows[jj]["unitrate"] + ") end,b.orefno,inno=b.instono,instqty=b.sendqty,today=convert(varchar(10),getdate(),121) from astxlbat a inner join ainstoi b on a.stseqno=convert(varchar(38),b.seqno) left outer join agtgetmatibattmp c on a.stseqno=c.stseqno and c.seqno=@seqno where a.partno=@partno"
                            + " and (a.stbatno>=@fstbatno or @fstbatno='')  and (a.stbatno<=@tstbatno or @tstbatno='')  and (a.gooddt>=@fgooddt or @fgooddt='') and (a.gooddt<=@tgooddt or @tgooddt='')  order by a.gooddt";
                            objDataSet_i = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, BatParams(lDomE, objDataSet.Tables[0].Rows[jj]["partno"]));
                            lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet_i));
                            nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                            rows = lDom1.SelectNodes("//z:row", nsmgr);
                            for (int l = 0; l < rows.Count; l++) {
                                rowss = (XmlElement)rows[l];
                                rowss.SetAttribute("getbackno", "");
                                rowss.SetAttribute("qty", objDataSet.Tables[0].Rows[jj]["qty"].ToString());
                                rowss.SetAttribute("instqty", Convert.ToString(Convert.ToDouble(rowss.GetAttribute("instqty")) / Convert.ToDouble(objDataSet.Tables[0].Rows[jj]["unitrate"])));
                                rowss.SetAttribute("stqty", rowss.GetAttribute("stqty"));
                                rowss.SetAttribute("bunitrate", objDataSet.Tables[0].Rows[jj]["unitrate"].ToString());
                                rowss.SetAttribute("seqno", objDataSet.Tables[0].Rows[jj]["seqno"].ToString());
                                // Same expiry test as above, done through Convert.ToDateTime, so a
                                // gooddt that cannot be parsed throws and the method returns the
                                // message.
                                if (Convert.ToDateTime(TypeCheck.SubString(rowss.GetAttribute("gooddt"), 0, 10)) >= Convert.ToDateTime(TypeCheck.SubString(rowss.GetAttribute("today"), 0, 10))) {
                                    if (Convert.ToDouble(rowss.GetAttribute("stqty")) >= stqty) {
                                        rowss.SetAttribute("bqty", stqty.ToString());
                                        stqty = 0;
                                    }
                                    else {
                                        rowss.SetAttribute("bqty", rowss.GetAttribute("stqty"));
                                        stqty -= Convert.ToDouble(rowss.GetAttribute("stqty"));
                                    }
                                }
                                else {
                                    rowss.SetAttribute("bqty", "0");
                                }
                                newNode = lDom.ImportNode(rowss, true);
                                rows_o.AppendChild(newNode);
                            }
                        }
                    }
                    #endregion
                }
                // Closes the command opened for the flow check; the dataset queries used their own
                // connections.
                SqlHelper.EndCommand(mycmd);
                return lDom.InnerXml;
            }
            catch (Exception exp) {
                SqlHelper.EndCommand(mycmd);
                return exp.Message;
            }
        }

        //bat保存邏輯1
        public static string SavebatItem(XmlDocument lDom, string DBStr) {
            // Writes the allocation rows (child z:rows) in one transaction and returns "True", or
            // rolls back and returns "False" without detail. sendqty is stored in base units as
            // bqty × bunitrate, so 2 × 12 stores 24. Update and delete find a row by seqno,
            // stseqno and vendno together, and editmode values other than 1, 2 and 3 are ignored.
            XmlElement rows;

            System.Text.StringBuilder xmlBuilder = new System.Text.StringBuilder(lDom.InnerXml);
            // Quotes are doubled for the concatenated SQL, as in SaveItem.
            xmlBuilder = xmlBuilder.Replace("'", "''");

            lDom.LoadXml(xmlBuilder.ToString());
            SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
            command.CommandType = CommandType.Text;
            XmlNamespaceManager lNsmg = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
            XmlNodeList rows_i = lDom.SelectNodes("//z:row/z:row", lNsmg);
            try {
                for (int i = 0; i < rows_i.Count; i++) {
                    rows = (XmlElement)rows_i[i];
                    switch (rows.GetAttribute("editmode")) {
                        case "1":
                            command.CommandText = "insert agtgetbackibat(seqno,stseqno,vendno,sendqty,createby,lasteditby) values(N'" + rows.GetAttribute("seqno") + "',N'" + rows.GetAttribute("stseqno") + "',N'" + rows.GetAttribute("vendno") + "'," + Convert.ToDouble(rows.GetAttribute("bqty")) * Convert.ToDouble(rows.GetAttribute("bunitrate")) + ",N'" + rows.GetAttribute("createby") + "',N'" + rows.GetAttribute("lasteditby") + "')";
                            command.ExecuteNonQuery();
                            break;
                        case "2":
                            command.CommandText = "update agtgetbackibat set sendqty=" + Convert.ToDouble(rows.GetAttribute("bqty")) * Convert.ToDouble(rows.GetAttribute("bunitrate")) + ",lasteditby=N'" + rows.GetAttribute("lasteditby") + "',lasteditdt=getdate() where seqno='" + rows.GetAttribute("seqno") + "' and stseqno='" + rows.GetAttribute("stseqno") + "' and vendno='" + rows.GetAttribute("vendno") + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "3":
                            command.CommandText = "delete agtgetbackibat where seqno='" + rows.GetAttribute("seqno") + "' and stseqno='" + rows.GetAttribute("stseqno") + "' and vendno='" + rows.GetAttribute("vendno") + "'";
                            command.ExecuteNonQuery();
                            break;
                    }
                }
                SqlHelper.SqlCommit(command);
                return "True";
            }
            catch (Exception) {
                SqlHelper.SqlRollback(command);
                return "False";
            }
        }

        //bat保存邏輯2
        public static string checkBat(string seqno, string typeno, string getbackno, string userno, string DBStr) {
            // Manages the allocation snapshot in one transaction, returning "True" or "False".
            // "d1" and "c1" first delete this user's rows whose seqno is still numeric, meaning
            // not yet tied to a saved item. "d1" then refreshes the document's snapshot from its
            // current allocations, and "c1" drops those snapshot rows. "d2" deletes the item's
            // allocations, and "c2" replaces them from the snapshot. An unknown typeno commits
            // with no change and still returns "True".
            SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
            try {
                // Null arguments are sent as empty strings, which match no document or item.
                command.Parameters.AddWithValue("@getbackno", getbackno ?? "");
                command.Parameters.AddWithValue("@seqno", seqno ?? "");
                command.Parameters.AddWithValue("@userno", userno ?? "");
                switch (typeno) {
                    case "d1":
                        command.CommandText = "delete agtgetbackibat where isnumeric(seqno)>0 and createby=@userno";
                        command.ExecuteNonQuery();
                        // Snapshot rows are removed only where an allocation row with the same
                        // seqno still exists, because of the join to agtgetbackibat.
                        command.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbackibat b on a.seqno=b.seqno inner join agtgetbacki c on b.seqno=convert(varchar(38),c.seqno) where c.getbackno=@getbackno";
                        command.ExecuteNonQuery();
                        // The column-free insert ... select a.* needs agtgetmatibattmp and
                        // agtgetbackibat to have the same columns in the same order; "c2" below
                        // relies on the same layout the other way round.
                        command.CommandText = "insert agtgetmatibattmp select a.* from agtgetbackibat a inner join agtgetbacki b on a.seqno=convert(varchar(38),b.seqno) where b.getbackno=@getbackno";
                        command.ExecuteNonQuery();
                        break;
                    case "c1":
                        command.CommandText = "delete agtgetbackibat where isnumeric(seqno)>0 and createby=@userno";
                        command.ExecuteNonQuery();
                        command.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbackibat b on a.seqno=b.seqno inner join agtgetbacki c on b.seqno=convert(varchar(38),c.seqno) where c.getbackno=@getbackno";
                        command.ExecuteNonQuery();
                        break;
                    case "d2":
                        command.CommandText = "delete agtgetbackibat where seqno=@seqno";
                        command.ExecuteNonQuery();
                        break;
                    case "c2":
                        command.CommandText = "delete agtgetbackibat where seqno=@seqno";
                        command.ExecuteNonQuery();
                        command.CommandText = "insert agtgetbackibat select * from agtgetmatibattmp where seqno=@seqno";
                        command.ExecuteNonQuery();
                        break;
                }

                SqlHelper.SqlCommit(command);
                return "True";
            }
            catch (Exception) {
                SqlHelper.SqlRollback(command);

                return "False";
            }
        }
        #endregion

        //自动入库
        public static string openautostore(string getbackno, string dbstr) {
            // Runs agtgetbackautostore_sp for one document in its own transaction and returns "ok"
            // or the exception message. SaveItem calls it only after its own commit.
            SqlCommand command = SqlHelper.GetTranCommand1(dbstr);

            try {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "agtgetbackautostore_sp";
                command.Parameters.Add("@getbackno", SqlDbType.NVarChar, 20).Value = getbackno;
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                command.CommandType = CommandType.Text;
                SqlHelper.SqlCommit(command);
                return "ok";
            }
            catch (Exception strErr) {
                SqlHelper.SqlRollback(command);

                return strErr.Message;
            }
        }

        /// <summary>
        /// Takes the first 10 characters of a value whose quotes are already doubled without
        /// cutting an escaped pair in half: it un-doubles, truncates, then doubles again.
        /// "ab''cdefghij" becomes "ab'cdefghij", then "ab'cdefghi", and finally "ab''cdefghi".
        /// </summary>
        private static string DatePart(string value) {
            return TypeCheck.SubString(value.Replace("''", "'"), 0, 10).Replace("'", "''");
        }

        #region 自动填充单
        //顯示
        public static string GetautoItem(string DBStr, string getbackno) {
            // Returns the document's auto-fill rows from agtgetbackauto_v ordered by sortno as
            // attribute XML, or the exception message.
            XmlDocument lDom = new XmlDocument();
            DataSet objDataSet = new DataSet();
            string strsql = "";
            try {
                strsql = "select * from agtgetbackauto_v where getbackno=@getbackno order by sortno";
                objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strsql, new SqlParameter("@getbackno", getbackno ?? ""));
                return ConvertXml.NodesToAttributes2(objDataSet);
            }
            catch (Exception eo) {
                return eo.Message;
            }
        }

        //修改
        public static string SaveautoItem(string DBStr, string strCON) {
            // Applies the editmode of every z:row at any depth to agtgetbackauto in one
            // transaction and returns "True" or "False". Quotes are doubled inside the try, so
            // malformed XML also ends in "False". seqno and stseqno pass through
            // TypeCheck.ChkSeqno before use, and dodt is cut to 10 characters by DatePart.
            XmlDocument lDom = new XmlDocument();
            XmlElement rows;
            XmlNodeList rows_i;
            SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
            try {
                strCON = strCON.Replace("'", "''");
                lDom.LoadXml(strCON);
                XmlNamespaceManager lNsmg = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                rows_i = lDom.SelectNodes("//z:row", lNsmg);
                for (int i = 0; i < rows_i.Count; i++) {
                    rows = (XmlElement)rows_i[i];
                    switch (rows.GetAttribute("editmode")) {
                        case "0":
                            command.CommandText = "update agtgetbackauto set sortno=" + Convert.ToInt32(rows.GetAttribute("sortno")) + " where seqno='" + TypeCheck.ChkSeqno(rows.GetAttribute("seqno")) + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "1":
                            command.CommandText = "insert agtgetbackauto(getbackno,sortno,oseqno,partno,qty,vendno,posid,batno,dodt,caiji,weight,remark,stseqno,createby,lasteditby) values( "
                                                + "'" + rows.GetAttribute("getbackno") + "'," + Convert.ToInt32(rows.GetAttribute("sortno")) + ",N'" + rows.GetAttribute("oseqno") + "',N'" + rows.GetAttribute("partno") + "'," + Convert.ToDouble(rows.GetAttribute("qty")) + ",N'" + rows.GetAttribute("vendno") + "',N'" + rows.GetAttribute("posid") + "',N'" + rows.GetAttribute("batno") + "',N'" + DatePart(rows.GetAttribute("dodt")) + "'," + Convert.ToDouble(rows.GetAttribute("caiji")) + "," + Convert.ToDouble(rows.GetAttribute("weight")) + ",N'" + rows.GetAttribute("remark") + "',N'" + TypeCheck.ChkSeqno(rows.GetAttribute("stseqno")) + "',N'" + rows.GetAttribute("createby") + "',N'" + rows.GetAttribute("lasteditby") + "')";
                            command.ExecuteNonQuery();
                            break;
                        case "2":
                            command.CommandText = "update agtgetbackauto set sortno=" + Convert.ToInt32(rows.GetAttribute("sortno")) + ",oseqno=N'" + rows.GetAttribute("oseqno") + "',partno=N'" + rows.GetAttribute("partno") + "',qty=" + Convert.ToDouble(rows.GetAttribute("qty")) + ",vendno=N'" + rows.GetAttribute("vendno") + "',posid=N'" + rows.GetAttribute("posid") + "',batno=N'" + rows.GetAttribute("batno") + "',dodt=N'" + DatePart(rows.GetAttribute("dodt")) + "',caiji=" + Convert.ToDouble(rows.GetAttribute("caiji")) + ",weight=" + Convert.ToDouble(rows.GetAttribute("weight")) + ",remark=N'" + rows.GetAttribute("remark") + "',lasteditby=N'" + rows.GetAttribute("lasteditby") + "',lasteditdt=getdate() where seqno='" + TypeCheck.ChkSeqno(rows.GetAttribute("seqno")) + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "3":
                            command.CommandText = "delete agtgetbackauto where seqno='" + TypeCheck.ChkSeqno(rows.GetAttribute("seqno")) + "'";
                            command.ExecuteNonQuery();
                            break;
                    }
                }
                SqlHelper.SqlCommit(command);
                return "True";
            }
            catch (Exception) {
                SqlHelper.SqlRollback(command);
                return "False";
            }
        }
        #endregion
    }
}
