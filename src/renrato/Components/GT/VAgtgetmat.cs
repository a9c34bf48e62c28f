/*
 * Reads, validates and saves a document made of one agtgetmath header row and its agtgetmati
 * detail rows, exchanging them with callers as rowset XML (rs:data holding z:row elements, with
 * detail rows nested inside the header row). SaveItem is the central path. It doubles quotes in
 * the incoming XML and writes the header and details through one transaction command, checking
 * each detail against production order lines. Depending on DataTools.IsNoByFlow it then calls
 * FlowConfirm or queues an asyalert row, runs batch logic, commits, and may start the separate
 * openautostore transaction. FlowConfirm runs a stored procedure on the caller's command and may
 * post copies of the document to remote web services. GetMatReXML and GetBOM build candidate
 * detail rows from production material lines or a bill of materials, while GetbatItem, SavebatItem
 * and checkBat read, write and snapshot per-detail batch allocations.
 */
using System;
using System.Web;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using renrato.Components.SY;
using renrato.Components.common;
using System.Web.SessionState;
using renrato.Components.GM;
namespace renrato.Components.GT {
	/// <summary>
	/// VAgtgetmat 的摘要描述。
	/// </summary>
	public class VAgtgetmat {
        /// <summary>
        /// Function code passed to the flow checks, VasyAlert.GetNextFlow and VasyDoFlow; the same
        /// text is also written literally into several SQL statements below (asyalert, asydellog),
        /// so both must stay equal.
        /// </summary>
        const string Funcno = "GT_MANAGE_AGTGETMAT";
		/// <summary>
		/// Every member is static, so the instance has no state and the constructor does nothing.
		/// </summary>
		public VAgtgetmat() {
		}
		/// <summary>
		/// Returns the header row (with user name, vendor name and part description) and its detail
		/// rows as one XML string, with each detail row also carrying a nested rs:data of its unit
		/// rows. Any exception yields the literal "error", so callers must test for that string
		/// before parsing.
		/// </summary>
		public static string GetItem(string Getmatno,string DBStr) {
			XmlDocument lDom=new XmlDocument();
			try {
				DataSet lDs=null;
				string lsSql=@"select a.*,b.lname,d.vendname,c.partdesc from agtgetmath a
				left outer join asyuser b on a.doby=b.userno
				left outer join abaproddocu c on a.partno=c.partno 
				left outer join aacvend d on a.vendno=d.vendno
				 where getmatno=@getmatno";
				// A null document number is sent as an empty string, so the query just returns no
				// header row instead of failing on a missing parameter value.
				lDs=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,lsSql,new SqlParameter[]{new SqlParameter("@getmatno",Getmatno ?? "")});
				// Stock quantities default to 0 when no astinstore row matches; the stock row must
				// match ppartno unless the detail's routetype is empty. The inner join to
				// abaproddocu_v drops any detail whose part is missing from that view.
				lsSql=@"select a.*,goodqty=isnull(b.goodqty,0),onpdqty=isnull(b.onpdqty,0),d.vendname,baunit=c.unit,baunitdesc=c.unitdesc,c.gooddays,c.stbat,e.badreason,c.shortdesc,c.daino from agtgetmati a
				left outer join astinstore b on a.partno=b.partno and (a.ppartno=b.ppartno or a.routetype='')
				inner join abaproddocu_v c on a.partno=c.partno
				left outer join aacvend d on a.vendno=d.vendno
				left outer join ababadreason e on a.badno=e.badno
				where getmatno=@getmatno order by sortno";
				DataSet lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,lsSql,new SqlParameter[]{new SqlParameter("@getmatno",Getmatno ?? "")});

				// AddChildNodes merges the two datasets; the XPath below expects the detail rows
				// to sit as z:row children of the header z:row.
				lDom=ConvertXml.AddChildNodes(lDs,lDs1);
				lDs.Dispose();

				XmlNamespaceManager lXnm=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				XmlNodeList lXnl=lDom.SelectNodes("//rs:data/z:row/z:row",lXnm);	
				// One extra query per detail row, so the cost grows with the number of details.
				for(int i=0;i<lXnl.Count;i++){
					XmlElement lXe=(XmlElement)lXnl[i];
					lsSql="select * from abaprodunit_v where partno=@partno";
					lDs=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,lsSql,new SqlParameter[]{new SqlParameter("@partno",lXe.GetAttribute("partno"))});
					XmlDocument lDom1=ConvertXml.NodesToAttributes(lDs);
					// The namespace manager is rebuilt for lDom1's name table before querying it;
					// lXnl was already selected, so reassigning lXnm does not affect the outer
					// loop.
					lXnm=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
					XmlElement lXe1=(XmlElement)lDom1.SelectSingleNode("//rs:data",lXnm);
					// The unit rowset belongs to another XmlDocument, so it must be imported into
					// lDom before it can be appended under the detail row.
					XmlNode lXn=lDom.ImportNode(lXe1,true);
					lXe.AppendChild(lXn);
				}
				lDs=null;
				lDs1=null;
				return lDom.InnerXml;
			} 
			catch {return "error";} 
		}

		/// <summary>
		/// Saves header and details from rowset XML in which each z:row has an editmode (1 insert,
		/// 2 update, 3 delete, and for details 0 meaning only a sortno change). It returns "ok:"
		/// plus the document number on success. Otherwise it returns "er:01", a detail code such as
		/// "70:5" (code, colon, the failing row's sortno), "20"/"30"/"40" from exception text, a
		/// message from FlowConfirm or batch logic, or the raw exception message.
		/// </summary>
		public static string SaveItem(XmlDocument lDom,string DBStr)  { 
			XmlElement lXeHeader; 
			
			string lsGetmatno="";
			// Holds the negation of DataTools.IsNoByFlow for this document; it picks FlowConfirm
			// versus an alert row, and it gates the batch logic and auto-store after the save.
			bool lbFlow=false;
            // Header editmode as a number; it is read once and reused after the detail loop has
            // reassigned lXeHeader.
            byte lbType;
			string lsRetCode="ERROR";
			
			string lsResult;

			// Every apostrophe in the whole document is doubled before reparsing, so each
			// attribute value read later can be pasted inside the quoted literals of the
			// string-built SQL below.
			StringBuilder loSB=new StringBuilder(lDom.InnerXml);
			loSB=loSB.Replace("'","''");
			lDom.LoadXml(loSB.ToString());

			// All statements in the save run on this command; the code ends its work with
			// SqlHelper.SqlCommit on success or SqlHelper.SqlRollback on the error paths.
			SqlCommand lSqlcmd=SqlHelper.GetTranCommand1(DBStr);
			XmlNamespaceManager lXnm=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			// The first z:row in document order is the header, because detail rows are nested
			// inside it.
			lXeHeader=(XmlElement)lDom.SelectSingleNode("//z:row",lXnm);		

			try{
				lSqlcmd.CommandType=CommandType.Text;
				lSqlcmd.CommandText="select getQtyOverSto from asycomppara2";
				Convert.ToBoolean(lSqlcmd.ExecuteScalar());
				lSqlcmd.CommandText="select getpdmatsel from asycomppara2";
				// When this company flag is true, three detail checks are relaxed: material part
				// mismatch (60), missing substitute ratio (61) and missing material line (50).
				bool lbgetpdmatsel=Convert.ToBoolean(lSqlcmd.ExecuteScalar());
				// A blank header vendor is stored as ZZZZ, and detail rows get the same treatment
				// further down.
				if(lXeHeader.GetAttribute("vendno").Trim()==""){
					lXeHeader.SetAttribute("vendno","ZZZZ");
				}
				if(lXeHeader.GetAttribute("editmode")!="3"){
					// Unless deleting, the save is refused with "er:01" if asttotstofh holds any
					// row dated on or after the document date (datediff(day, dodt, docdate) <= 0).
					// Only the first 10 characters of dodt are used, i.e. the date part.
					lSqlcmd.CommandText="select top 1 dodt from asttotstofh where datediff(day,dodt,'"+TypeCheck.SubString(lXeHeader.GetAttribute("dodt"),0,10)+"')<=0 order by dodt desc";
					if(lSqlcmd.ExecuteScalar()!=null){
						lsRetCode="er:01"; goto returnerr;
					}
				}

				#region Seqno 
				// Both helpers read their settings from the same connection string as the save.
				VasySeqNo loSeqno=new VasySeqNo();
				loSeqno.setDBStr=DBStr;
                VasyAlert loAlert = new VasyAlert();
                loAlert.setDBStr = DBStr;
				#endregion

				// A blank document number means a new document: the next number comes from the
				// "getmatno" sequence for the document date, or for today when dodt is not a valid
				// date.
				if(lXeHeader.GetAttribute("getmatno").Trim().Length==0){
					DateTime loDate;
					if(!TypeCheck.IsDate(lXeHeader.GetAttribute("dodt"))) {
						loDate=DateTime.Today;
					}
					else{
						loDate=Convert.ToDateTime(TypeCheck.SubString(lXeHeader.GetAttribute("dodt"),0,10));
					}
					lsGetmatno=loSeqno.NextSeqno("getmatno",loDate,lSqlcmd);
				}
				else {
                    lsGetmatno = lXeHeader.GetAttribute("getmatno");
				}
				
				string lsVendno=lXeHeader.GetAttribute("vendno");
                // Convert.ToByte throws on a blank or non-numeric editmode, which lands in the
                // catch and returns the exception text.
                lbType = Convert.ToByte(lXeHeader.GetAttribute("editmode"));

				// For updates and deletes the flow state is read before anything is written, so
				// FlowConfirm with doType 0 can run against the document as it is still stored.
				if (lbType != 1)
					lbFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getmatno='"+lsGetmatno+"'", "agtgetmath", lSqlcmd);

				#region 寫入 agtget
				// Header step: 1 inserts, 2 updates after FlowConfirm(0), 3 deletes the whole
				// document. Any other value, such as 0, leaves the header untouched and goes
				// straight to the details.
				switch(lXeHeader.GetAttribute("editmode")) {
					case "1":
						lSqlcmd.CommandText="insert agtgetmath (getmatno,refno,dodt,doby,vendno,partno,pdqty,remark,note1,createby,lasteditby,tsetid) "+
							"values (N'"+lsGetmatno+"',"+
							"N'"+lXeHeader.GetAttribute("refno")+"',"+
							"N'"+TypeCheck.SubString(lXeHeader.GetAttribute("dodt"),0,10)+"',"+
							"N'"+lXeHeader.GetAttribute("doby")+"',"+
							"N'"+lXeHeader.GetAttribute("vendno")+"',"+
							"N'"+lXeHeader.GetAttribute("partno")+"',"+
							Convert.ToDouble(lXeHeader.GetAttribute("pdqty"))+","+
							"N'"+lXeHeader.GetAttribute("remark")+"',N'"+lXeHeader.GetAttribute("note1")+"',"+
							"N'"+lXeHeader.GetAttribute("createby")+"',N'"+lXeHeader.GetAttribute("lasteditby")+"',"+
							"N'"+lXeHeader.GetAttribute("tsetid")+"')";
						lSqlcmd.ExecuteNonQuery();
						break;
					case "2":
						if (!lbFlow){
							// doType 0 asks the stored procedure to act on the document before it
							// changes; a non-empty reply aborts and rolls back the whole save.
							lsRetCode=FlowConfirm(lsGetmatno,0,lSqlcmd);
							if (lsRetCode!="") goto returnerr;
						}
						lSqlcmd.CommandText="update agtgetmath set refno=N'"+lXeHeader.GetAttribute("refno")+"',"+
							"dodt=N'"+TypeCheck.SubString(lXeHeader.GetAttribute("dodt"),0,10)+"',"+
							"doby=N'"+lXeHeader.GetAttribute("doby")+"',"+
							"vendno=N'"+lXeHeader.GetAttribute("vendno")+"',"+
							"partno=N'"+lXeHeader.GetAttribute("partno")+"',"+							
							"pdqty="+Convert.ToDouble(lXeHeader.GetAttribute("pdqty"))+","+
							"remark=N'"+lXeHeader.GetAttribute("remark")+"',"+
							"note1=N'"+lXeHeader.GetAttribute("note1")+"',"+
							"tsetid=N'"+lXeHeader.GetAttribute("tsetid")+"',"+
							"lasteditby=N'"+lXeHeader.GetAttribute("lasteditby")+"',"+
							"lasteditdt=getdate() where getmatno='"+lXeHeader.GetAttribute("getmatno")+"'";
						lSqlcmd.ExecuteNonQuery();
						break;
					case "3":
						if (!lbFlow){
							lsRetCode=FlowConfirm(lsGetmatno, 0, lSqlcmd);
							if (lsRetCode != "") goto returnerr;
						}
						// Batch temp rows and batch rows are deleted first because they are found
						// through a join on the detail rows, which must still exist. Alerts,
						// details, history, auto rows and finally the header follow.
						lSqlcmd.CommandText="delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetmati b on a.seqno=convert(varchar(38),b.seqno) where b.getmatno='"+lsGetmatno+"';"+
							"delete agtgetmatibat from agtgetmatibat a inner join agtgetmati b on a.seqno=convert(varchar(38),b.seqno) where b.getmatno='"+lsGetmatno+"';"+
							"delete asyalert where refno='"+lXeHeader.GetAttribute("getmatno")+"' and funcno='GT_MANAGE_AGTGETMAT';"+
							"delete agtgetmati where getmatno='"+lsGetmatno+"';delete agtgetmathist where getmatno='"+lsGetmatno+"';delete agtgetmatauto where getmatno='"+lsGetmatno+"';delete agtgetmath where getmatno='"+lsGetmatno+"'";
						lSqlcmd.ExecuteNonQuery();
						// Records the deletion with the deleting user (deldoby) and the vendor in
						// the remark.
						lSqlcmd.CommandText="insert into asydellog (refno,funcno,userno,remark) values(N'"+lsGetmatno+"','GT_MANAGE_AGTGETMAT',N'"+lXeHeader.GetAttribute("deldoby")+"',N'廠商:"+lXeHeader.GetAttribute("vendno")+"')";
						lSqlcmd.ExecuteNonQuery();
						// A delete skips the detail loop and the alert/confirm block and jumps to
						// the batch step, with lbFlow still holding the value read before the
						// delete.
						goto skiporiginalsave;
				}
				#endregion
				
				#region  寫入 agtgetmati
				// lXeHeader is reused as the loop variable for each detail row and is pointed back
				// at the header after the loop.
				XmlNodeList lXnlDetail=lDom.SelectNodes("//z:row/z:row",lXnm);
				for(int i=0;i<lXnlDetail.Count;i++){
					lXeHeader=(XmlElement)lXnlDetail[i];
					// sortno is appended to every detail error code so the caller can locate the
					// failing row; a non-numeric sortno throws into the catch.
					int lnSortno=Convert.ToInt32(lXeHeader.GetAttribute("sortno"));
					// dyrate starts at 1 for every row and changes only when a substitute ratio is
					// found below.
					lXeHeader.SetAttribute("dyrate","1");
					if(lXeHeader.GetAttribute("vendno").Trim()==""){
						lXeHeader.SetAttribute("vendno","ZZZZ");
					}
					// Rows that reference a production order (orefno) and are not being deleted
					// are checked against it. Order line not found gives 40, parent part mismatch
					// 70, batch mismatch 80. Material line not found gives 50, material part
					// matching neither partno nor pdpartno gives 60, and a missing substitute
					// ratio gives 61 (the last three only when getpdmatsel is off).
					if(lXeHeader.GetAttribute("orefno")!="" && lXeHeader.GetAttribute("editmode")!="3"){
						lSqlcmd.CommandText="select seqno,ppartno,batno from apdprodi where pdno='"+lXeHeader.GetAttribute("orefno")+"' and sortno="+Convert.ToDouble(lXeHeader.GetAttribute("osortno"));
						DataSet loDs=new DataSet();
						SqlDataAdapter loSda=new SqlDataAdapter(lSqlcmd);
						loSda.Fill(loDs);
						if(loDs.Tables[0].Rows.Count>0){
							if(loDs.Tables[0].Rows[0][1].ToString()!=lXeHeader.GetAttribute("ppartno")){
								lsRetCode="70:"+lnSortno;
								goto returnerr;
							}
							else if(loDs.Tables[0].Rows[0][2].ToString()!=lXeHeader.GetAttribute("batno")){
								lsRetCode="80:"+lnSortno;
								goto returnerr;
							}
								
							// apdprodmat stores the order line's seqno wrapped in braces, so the
							// braces are added around the value read above.
							lSqlcmd.CommandText="select seqno,partno from apdprodmat where pdseqno='{"+loDs.Tables[0].Rows[0][0]+"}' and sortno="+Convert.ToDouble(lXeHeader.GetAttribute("matsortno"));
							loDs=new DataSet();
							loSda=new SqlDataAdapter(lSqlcmd);
							loSda.Fill(loDs);
							if(loDs.Tables[0].Rows.Count>0){
								if(loDs.Tables[0].Rows[0][1].ToString()!=lXeHeader.GetAttribute("partno") && loDs.Tables[0].Rows[0][1].ToString()!=lXeHeader.GetAttribute("pdpartno") && !lbgetpdmatsel){
									lsRetCode="60:"+lnSortno;
									goto returnerr;
								}
								else if(loDs.Tables[0].Rows[0][1].ToString()!=lXeHeader.GetAttribute("partno") && loDs.Tables[0].Rows[0][1].ToString()==lXeHeader.GetAttribute("pdpartno")){
									// Ratio is qty/baseqty, or qty alone when baseqty is 0; for
									// example qty 3 and baseqty 2 give dyrate 1.5, which is then
									// saved with the row.
									lSqlcmd.CommandText="select top 1 dyrate=case when baseqty=0 then qty else qty/baseqty end from abaproddy_v where partno='"+lXeHeader.GetAttribute("pdpartno")+"' and dypartno='"+lXeHeader.GetAttribute("partno")+"'";
									if(lSqlcmd.ExecuteScalar()==null){
										// With getpdmatsel on, a missing ratio is accepted and
										// dyrate stays 1.
										if(lbgetpdmatsel){
										}
										else{
											lsRetCode="61:"+lnSortno;
											goto returnerr;
										}
									}
									else{
										// The ratio query is executed a second time here to get
										// the value it returned in the test above.
										lXeHeader.SetAttribute("dyrate",lSqlcmd.ExecuteScalar().ToString());
									}
								} 
							}
							else if(!lbgetpdmatsel){
								lsRetCode="50:"+lnSortno;
								goto returnerr;
							}
						}
						else{
							lsRetCode="40:"+lnSortno;
							goto returnerr;
						}
					}
					// For rows with routetype "$" that are not being deleted, the save is refused
					// with 92 when the row's vendor has store type 2 or a parent store type of 2.
					if(lXeHeader.GetAttribute("routetype").Trim()=="$" && lXeHeader.GetAttribute("editmode")!="3"){

						lSqlcmd.CommandText="select a.storetype, b.pstoretpno from aacvend a left outer join aststoretype b on a.storetype=b.storetpno where a.vendno='"+lXeHeader.GetAttribute("vendno")+"'";
						DataSet loDs=new DataSet();
						SqlDataAdapter loSda=new SqlDataAdapter(lSqlcmd);
						loSda.Fill(loDs);
						if(loDs.Tables[0].Rows.Count>0){
							if(loDs.Tables[0].Rows[0][0].ToString().Trim()=="2" || loDs.Tables[0].Rows[0][1].ToString().Trim()=="2"){
								lsRetCode="92:"+lnSortno;
								goto returnerr;
							}
						}	
					}
                    if (lXeHeader.GetAttribute("barqty") == null)
                        lXeHeader.SetAttribute("barqty", "0");
                    if (lXeHeader.GetAttribute("peeqty") == null)
                        lXeHeader.SetAttribute("peeqty", "0");
					// Detail step: 0 only renumbers sortno, 1 inserts, 2 rewrites every column,
					// and 3 removes the row together with its batch and batch-temp rows.
					switch(lXeHeader.GetAttribute("editmode")) {
						case "0":
							lSqlcmd.CommandText = "update agtgetmati set sortno=" + lnSortno + " where seqno='" + lXeHeader.GetAttribute("seqno") + "'";
							lSqlcmd.ExecuteNonQuery();
							break;
						case "1":
							lSqlcmd.CommandText="insert agtgetmati (getmatno,partno,sortno,osortno,qty,unit,unitrate,orefno,oseqno,batno,vendno,matseqno,matsortno,remark,createby,"+
								"lasteditby,partdesc,sizes,ppartno,routetype,pdpartno,dyrate,sizeof,dealno,badno,barqty,peeqty) "+
								"values (N'"+lsGetmatno+"',"+
								"N'"+lXeHeader.GetAttribute("partno")+"',"+
								lnSortno+",N'"+
                                lXeHeader.GetAttribute("osortno") + "'," +
								Convert.ToDouble(lXeHeader.GetAttribute("qty"))+",N'"+
								lXeHeader.GetAttribute("unit")+"',"+
								Convert.ToDouble(lXeHeader.GetAttribute("unitrate"))+","+
								"N'"+lXeHeader.GetAttribute("orefno")+"',"+
								"N'"+lXeHeader.GetAttribute("oseqno")+"',"+
								"N'"+lXeHeader.GetAttribute("batno")+"',"+
								"N'"+lXeHeader.GetAttribute("vendno")+"',"+
								"N'"+lXeHeader.GetAttribute("matseqno")+"',"+
								"N'"+lXeHeader.GetAttribute("matsortno")+"',"+
								"N'"+lXeHeader.GetAttribute("remark")+"',"+
								"N'"+lXeHeader.GetAttribute("createby")+"',"+
								"N'"+lXeHeader.GetAttribute("lasteditby")+"',"+
								"N'"+lXeHeader.GetAttribute("partdesc")+"',"+
								"N'"+lXeHeader.GetAttribute("sizes")+"',"+
								"N'"+lXeHeader.GetAttribute("ppartno")+"',"+
								"N'"+lXeHeader.GetAttribute("routetype")+"',"+
								"N'"+lXeHeader.GetAttribute("pdpartno")+"',"+
								Convert.ToDouble(lXeHeader.GetAttribute("dyrate"))+","+
								"N'"+lXeHeader.GetAttribute("sizeof")+"',"+
								Convert.ToDouble(lXeHeader.GetAttribute("dealno"))+",N'"+lXeHeader.GetAttribute("badno")+"',"+
							TypeCheck.ToDouble(lXeHeader.GetAttribute("barqty"))+","+
							TypeCheck.ToDouble(lXeHeader.GetAttribute("peeqty"))+")";
							lSqlcmd.ExecuteNonQuery();
							// Batch rows entered before their detail existed carry the detail's
							// sortno as their seqno. After each insert, any such row whose seqno
							// equals a sortno in this document is repointed to that detail's real
							// seqno; for example '3' becomes the seqno of the row with sortno 3.
							lSqlcmd.CommandText="update agtgetmatibat set seqno=convert(varchar(38),b.seqno) from agtgetmatibat a inner join agtgetmati b on a.seqno=convert(varchar(10),b.sortno) where b.getmatno='"+lsGetmatno+"'";
							lSqlcmd.ExecuteNonQuery();
							break;
						case "2":
							lSqlcmd.CommandText="update agtgetmati set partno=N'"+lXeHeader.GetAttribute("partno")+"',"+
								"sortno="+lnSortno+","+
                                "osortno=" + Convert.ToDouble(lXeHeader.GetAttribute("osortno")) + "," +
								"qty="+Convert.ToDouble(lXeHeader.GetAttribute("qty"))+","+
								"unit=N'"+lXeHeader.GetAttribute("unit")+"',"+
								"unitrate="+Convert.ToDouble(lXeHeader.GetAttribute("unitrate"))+","+
								"orefno=N'"+lXeHeader.GetAttribute("orefno")+"',"+
								"oseqno=N'"+lXeHeader.GetAttribute("oseqno")+"',"+
								"batno=N'"+lXeHeader.GetAttribute("batno")+"',"+
								"vendno=N'"+lXeHeader.GetAttribute("vendno")+"',"+
								"matseqno=N'"+lXeHeader.GetAttribute("matseqno")+"',"+
								"matsortno=N'"+lXeHeader.GetAttribute("matsortno")+"',"+
								"remark=N'"+lXeHeader.GetAttribute("remark")+"',"+
								"createby=N'"+lXeHeader.GetAttribute("createby")+"',"+
								"lasteditby=N'"+lXeHeader.GetAttribute("lasteditby")+"',"+
								"partdesc=N'"+lXeHeader.GetAttribute("partdesc")+"',"+
								"sizes=N'"+lXeHeader.GetAttribute("sizes")+"',"+
								"ppartno=N'"+lXeHeader.GetAttribute("ppartno")+"',"+
								"routetype=N'"+lXeHeader.GetAttribute("routetype")+"',"+
								"pdpartno=N'"+lXeHeader.GetAttribute("pdpartno")+"',"+
								"dyrate="+Convert.ToDouble(lXeHeader.GetAttribute("dyrate"))+","+
								"sizeof=N'"+lXeHeader.GetAttribute("sizeof")+"',"+
								"dealno="+Convert.ToDouble(lXeHeader.GetAttribute("dealno"))+",badno=N'"+lXeHeader.GetAttribute("badno")+"',"+
								"barqty="+TypeCheck.ToDouble(lXeHeader.GetAttribute("barqty"))+","+
							"peeqty="+TypeCheck.ToDouble(lXeHeader.GetAttribute("peeqty"))+" where seqno='"+lXeHeader.GetAttribute("seqno")+"'";
							lSqlcmd.ExecuteNonQuery();
							break;
						case "3":
							// Batch and temp rows are matched by wrapping their seqno in braces
							// and comparing with TypeCheck.ChkSeqno of the row's seqno, before the
							// detail row itself is deleted.
							lSqlcmd.CommandText="delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetmati b on a.seqno=convert(varchar(38),b.seqno) where '{'+a.seqno+'}'='"+TypeCheck.ChkSeqno(lXeHeader.GetAttribute("seqno"))+"';"+
								"delete agtgetmatibat from agtgetmatibat a inner join agtgetmati b on a.seqno=convert(varchar(38),b.seqno) where '{'+a.seqno+'}'='"+TypeCheck.ChkSeqno(lXeHeader.GetAttribute("seqno"))+"';"+
								"delete agtgetmati where seqno='"+lXeHeader.GetAttribute("seqno")+"'";
							lSqlcmd.ExecuteNonQuery();
							break;
					}
				}

				#endregion
				// The header row is needed again for createby and lasteditby in the alert rows.
				lXeHeader=(XmlElement)lDom.SelectSingleNode("//z:row",lXnm);

				// The flow state is read again now that header and details are written. Without a
				// flow, the document is marked dook=1 and confirmed with doType 1. With a flow,
				// any old alert is replaced by a new one whose dotype comes from GetNextFlow.
				// Delete never reaches here, and other editmodes do nothing.
				switch (lbType) {
					case 1: ////////新增
						lbFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getmatno='" + lsGetmatno + "'", "agtgetmath", lSqlcmd);
						if (!lbFlow) {
							lSqlcmd.CommandText="update agtgetmath set dook=1 where getmatno='"+lsGetmatno+"'";
							lSqlcmd.ExecuteNonQuery();
							lsRetCode=FlowConfirm(lsGetmatno,1,lSqlcmd);
							if (lsRetCode != "") goto returnerr;
						}
						else{
							lSqlcmd.CommandText="delete asyalert where funcno='GT_MANAGE_AGTGETMAT' and refno='"+lsGetmatno+"'";
							lSqlcmd.ExecuteNonQuery();
							lSqlcmd.CommandText="insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"+
								"values('"+lsGetmatno+"','GT_MANAGE_AGTGETMAT','getmatno','"+
                                loAlert.GetNextFlow(lSqlcmd, Funcno, "m") + "',N'"+lXeHeader.GetAttribute("createby")+"',"+
								"N'"+lXeHeader.GetAttribute("createby")+"',N'"+ERPConfig.GetString("addno")+"')";
							lSqlcmd.ExecuteNonQuery();
						}
						break;
					case 2:
						lbFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getmatno='" + lsGetmatno + "'", "agtgetmath", lSqlcmd);
						if (!lbFlow) {
							lSqlcmd.CommandText="delete asyalert where funcno='GT_MANAGE_AGTGETMAT' and refno='"+lsGetmatno+"';update agtgetmath set dook=1 where getmatno='"+lsGetmatno+"'";
							lSqlcmd.ExecuteNonQuery();
							lsRetCode = FlowConfirm(lsGetmatno, 1, lSqlcmd);
							if (lsRetCode != "") goto returnerr;
						}
						else{
							lSqlcmd.CommandText="delete asyalert where funcno='GT_MANAGE_AGTGETMAT' and refno='"+lsGetmatno+"'";
							lSqlcmd.ExecuteNonQuery();
							lSqlcmd.CommandText="insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"+
								"values('"+lsGetmatno+"','GT_MANAGE_AGTGETMAT','getmatno','"+
                                loAlert.GetNextFlow(lSqlcmd, Funcno, "m") + "',N'"+lXeHeader.GetAttribute("createby")+"',"+
								"N'"+lXeHeader.GetAttribute("createby")+"',N'"+lXeHeader.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno")+"')";
							lSqlcmd.ExecuteNonQuery();
						}
						break;
				}
				skiporiginalsave:

				#region 更新bat信息
				if(lbFlow){  //當為生效，更新bat信息
					lsResult=Commonbatlogic.BatAutoManage("gtget",lsGetmatno,lSqlcmd);
					if(lsResult!=""){
						SqlHelper.SqlRollback(lSqlcmd);
						lsRetCode=lsResult;
						goto  allreturn;
					}
				}
				#endregion

				// The commit happens before auto-store, because openautostore opens its own
				// transaction command on a new connection string lookup.
				SqlHelper.SqlCommit(lSqlcmd);
				//------自動入庫
				lXeHeader=(XmlElement)lDom.SelectSingleNode("//z:row/z:row[@editmode='1' or @editmode='3']",lXnm);
				if(lXeHeader!=null){
					if (lbFlow && VasyCompanyPara.ifautostore(DBStr) == "True")
						openautostore(lsGetmatno, DBStr);
				}
				// VasyDoFlow runs after the commit and receives the header editmode as text.
				VasyDoFlow loVasyDoFlow=new VasyDoFlow(Funcno,DBStr,"agtgetmath","getmatno",lsGetmatno,"m",lbType.ToString());
				loVasyDoFlow.DoWithFlow();
				lsRetCode="ok:"+lsGetmatno;
				goto allreturn;
			}
			catch (Exception e){
                // Any exception rolls back and is mapped to a short code by substring: "datetime"
                // gives 20, "column name" gives 30, "float" gives 40, and anything else returns
                // the message itself.
                SqlHelper.SqlRollback(lSqlcmd);
				string lsMessage=e.Message;

				if (lsMessage.IndexOf("datetime")!=-1){
					lsRetCode="20";
				}
				else if (lsMessage.IndexOf("column name")!=-1){
					lsRetCode="30";
				}
				else if (lsMessage.IndexOf("float")!=-1){
					lsRetCode="40";
				}
				else{
				lsRetCode=lsMessage;
				}
				goto allreturn;
			}
			// returnerr rolls back and then falls through into allreturn, which only returns
			// lsRetCode.
			returnerr:
                SqlHelper.SqlRollback(lSqlcmd);
				allreturn:
				return lsRetCode;
				}

        /// <summary>
        /// Runs agtgetmatflowconfirm_sp on the caller's transaction command and returns "" on
        /// success or an error text. With doType 1 and a non-empty tsetid it also builds an XML
        /// copy of the document for each transfer target and sends it; failed sends are logged to
        /// agmbadtran instead of failing the call.
        /// </summary>
        public static string FlowConfirm(string Getmatno, byte doType, SqlCommand command) {
            bool lbFlow = false;
            byte lnHaveFlow = 0;
            object loObj = null;
            try
            {
                VasyAlert loAlert = new VasyAlert();
                loAlert.setDBStr = command.Connection.ConnectionString;

                #region 判斷是否有流程
                // HaveFlow is sent to the procedure as a bit: 1 when the document is under a flow,
                // 0 otherwise.
                lbFlow = !DataTools.IsNoByFlow(Funcno, command.Connection.ConnectionString, "getmatno='" + Getmatno + "'", "agtgetmath", command);
                if (lbFlow)
                    lnHaveFlow = 1;
                else
                    lnHaveFlow = 0;
                #endregion

                #region 回寫或反審核
                // The shared command is switched to stored-procedure mode with its parameters
                // cleared, and put back to Text afterwards so the caller's next string SQL still
                // runs as text.
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "agtgetmatflowconfirm_sp";
                command.Parameters.Clear();
                command.Parameters.Add("@Getmatno", SqlDbType.NChar, 20).Value = Getmatno;
                command.Parameters.Add("@doType", SqlDbType.TinyInt).Value = doType;
                command.Parameters.Add("@HaveFlow", SqlDbType.Bit).Value = lnHaveFlow;
                loObj = command.ExecuteScalar();
                command.CommandType = CommandType.Text;
                // A null or blank scalar means the procedure accepted the document; any other text
                // is returned to SaveItem, which then rolls back.
                if (loObj != null && loObj.ToString().Trim() != "") {
                    return loObj.ToString().Trim();
                }
                #endregion

                #region 拋轉資料
                if (doType == 1) {
                    // Transfer happens only for doType 1 and only when the header has a non-empty
                    // tsetid.
                    command.CommandText = "select tsetid from agtgetmath where getmatno='" + Getmatno + "' and tsetid<>''";
                    loObj = command.ExecuteScalar();
                    if (loObj != null) {
                        // One send per distinct (webid, compid, rate) target of the header's
                        // transfer set.
                        command.CommandText = "select distinct b.webid,b.compid,b.rate from agtgetmath a inner join agtgettranseti b on a.tsetid=b.setid where a.Getmatno='" + Getmatno + "' and b.webid<>''";
                        SqlDataAdapter loSda = new SqlDataAdapter(command);
                        DataSet loDs = new DataSet();
                        loSda.Fill(loDs);
                        for (int i = 0; i < loDs.Tables[0].Rows.Count; i++) {
                            #region 組合拋轉 Xml
                            // rate is a percentage: 0.01 × rate, so a rate of 50 turns a detail
                            // qty of 10 into 5 in the copy sent to that target.
                            decimal ldrate = Convert.ToDecimal(0.01) * Convert.ToDecimal(loDs.Tables[0].Rows[i]["rate"].ToString());
                            string lsWebid = loDs.Tables[0].Rows[i]["webid"].ToString();
                            // webid must be "host:port"; without a colon IndexOf returns -1,
                            // Substring throws, and the call returns "er:" plus the message.
                            int lnIndex = lsWebid.IndexOf(":");
                            string lsHostaddress = lsWebid.Substring(0, lnIndex);
                            string lsPort = lsWebid.Substring(lnIndex + 1);
                            string lsWebaddress = "http://" + lsHostaddress + ":" + lsPort + "/alroto/gm";

                            // The header row gets extra columns naming its table, sequence name
                            // and key field, and the date formatted as yyyy-mm-dd (style 121 cut
                            // to 10 characters).
                            string lsSql = "select a.*,mytable='agtgetmath',myseqnoname='GETMATNO',myrefno='getmatno',mydodt=convert(varchar(10),dodt,121) from agtgetmath a inner join agtgettranseti b on a.tsetid=b.setid where a.getmatno='" + Getmatno + "' and b.webid='" + loDs.Tables[0].Rows[i]["webid"].ToString() + "' and b.compid='" + loDs.Tables[0].Rows[i]["compid"].ToString() + "'";
                            command.CommandText = lsSql;
                            SqlDataAdapter lSda = new SqlDataAdapter(command);
                            DataSet ldstmp = new DataSet();
                            lSda.Fill(ldstmp);
                            XmlDocument ldom = new XmlDocument();
                            ldom = ConvertXml.ConvertXmlDocument(ldstmp);
                            XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(ldom.NameTable);
                            XmlElement le = (XmlElement)ldom.SelectSingleNode("//z:row", ns);
                            // setid is blanked on the header copy.
                            le.SetAttribute("setid", "");
                            // Detail rows and batch rows are appended as siblings of the header
                            // row under rs:data, not nested inside it.
                            XmlNode lneroot = ldom.SelectSingleNode("//rs:data", ns);

                            ldstmp = new DataSet();
                            lsSql = "select *,mytable='agtgetmati' from agtgetmati where getmatno='" + Getmatno + "'";
                            command.CommandText = lsSql;
                            lSda = new SqlDataAdapter(command);
                            lSda.Fill(ldstmp);
                            XmlDocument ldom1 = new XmlDocument();
                            ldom1 = ConvertXml.ConvertXmlDocument(ldstmp);
                            ns = ConvertXml.getNamespaceManager_rsz(ldom1.NameTable);
                            XmlNodeList lXnl = ldom1.SelectNodes("//z:row", ns);
                            for (int j = 0; j < lXnl.Count; j++) {
                                le = (XmlElement)lXnl[j];
                                // Each detail quantity is scaled by the target's rate before being
                                // imported into the outgoing document.
                                le.SetAttribute("qty", (Convert.ToDecimal(le.GetAttribute("qty")) * ldrate).ToString());
                                XmlNode lneroot1 = ldom.ImportNode(le, true);
                                lneroot.AppendChild(lneroot1);
                            }

                            ldstmp = new DataSet();
                            // Adds batch rows from ainstoibatgtget whose oseqno belongs to any
                            // detail of this document, unscaled.
                            lsSql = "select *,mytable='ainstoibatgtget' from ainstoibatgtget where oseqno in (select seqno from agtgetmati where getmatno='" + Getmatno + "')";
                            command.CommandText = lsSql;
                            lSda = new SqlDataAdapter(command);
                            lSda.Fill(ldstmp);
                            ldom1 = ConvertXml.ConvertXmlDocument(ldstmp);
                            ns = ConvertXml.getNamespaceManager_rsz(ldom1.NameTable);
                            lXnl = ldom1.SelectNodes("//z:row", ns);
                            for (int j = 0; j < lXnl.Count; j++) {
                                le = (XmlElement)lXnl[j];
                                XmlNode lneroot1 = ldom.ImportNode(le, true);
                                lneroot.AppendChild(lneroot1);
                            }
                            #endregion
                            //發送 Xml
                            amcxlstoresearchservice WebReference = new amcxlstoresearchservice(lsWebaddress);
                            WebReference.Credentials = CredentialCache.DefaultCredentials;
                            // Sends the XML with operation "savetb" and the target company, host
                            // and port.
                            string lsResult = WebReference.SendXml(ldom.InnerXml, "savetb", loDs.Tables[0].Rows[i]["compid"].ToString(), lsHostaddress, lsPort);
                            // Any reply whose first two characters, lowercased, are not "ok"
                            // counts as a failure.
                            if (TypeCheck.SubString(lsResult.ToLower(), 0, 2) != "ok") {
                                XmlDocument ldomRes = new XmlDocument();
                                // The function name for the log comes from a per-language resource
                                // file chosen by the session's FONTTYPE. Outside an HTTP request
                                // HttpContext.Current is null, and the resulting exception makes
                                // the whole call return "er:".
                                string lsFilePath=  HttpContext.Current.Request.PhysicalApplicationPath + @"alroto\xmlRes\MenuResource_" + (string)HttpContext.Current.Session["FONTTYPE"] + ".xml";
                                ldomRes.Load(lsFilePath);
                                le = (XmlElement)ldomRes.SelectSingleNode("//root/data[@name='GT_MANAGE_AGTGETMAT']/value");
                                string lsGetmat = "";
                                if (le != null)
                                    lsGetmat = le.InnerText;

                                // The failed XML and reply are stored with quotes doubled on the
                                // same transaction, so the log row is rolled back if the caller
                                // rolls back.
                                command.CommandText = "insert agmbadtran(funcdesc,refno,compid,ipaddr,ipport,xml,errmsg,trantype)" +
                                    "values('" + lsGetmat + "','" + Getmatno + "','" + loDs.Tables[0].Rows[i]["compid"].ToString() + "','" + lsHostaddress + "','" + lsPort + "','" + ldom.InnerXml.Replace("'", "''") + "','" + lsResult.Replace("'", "''") + "','savetb')";
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
                #endregion
                return "";
            }
            catch (System.Exception ax) {
                return "er:" + ax.Message;
            }
        }

        #region 取得要料XML－來自配方
        /// <summary>
        /// Builds candidate detail rows from production material lines. lDom's rs:data carries
        /// optional filters (fvendno, tvendno, fpartno, tpartno, fpartdesc, fsizes) and a style
        /// flag, and its z:row elements with selected='1' are order lines carrying reqqty,
        /// nosendqty, ppartno, batno, seqno, sortno and pdno. Returns rowset XML, or the exception
        /// message on failure.
        /// </summary>
        public static string GetMatReXML(XmlDocument lDom, string Vendno, string DBStr) {
            XmlDocument lDom1 = new XmlDocument();
            XmlDocument lDomOut = new XmlDocument();
            XmlElement le, le2, le1;
            double lnProdQty = 0;
            string lsSql;
            string lsWhere = "";
            double lndrate = 0;
            string lsCondition = "";
            bool lbnopric, lbIfgetvendauto;
			string lsMethodname="";
            try {
                // When ifplanmater is on, only parts with planmater=0 are offered.
                lbnopric = Convert.ToBoolean(SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select ifplanmater from asycomppara2"));
                XmlNamespaceManager lXnm = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                XmlNodeList lXml = lDom.SelectNodes("//z:row[@selected='1']", lXnm);
                // Output starts as an empty rowset whose rs:data receives the rows built below;
                // the rs and z prefixes match those used by getNamespaceManager_rsz.
                lDomOut.LoadXml(@"<xml xmlns:s=""uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882"" xmlns:dt=""uuid:C2F41010-65B3-11d1-A29F-00AA00C14882"" xmlns:rs=""urn:schemas-microsoft-com:rowset"" xmlns:z=""#RowsetSchema""><rs:data /></xml>");
                le2 = (XmlElement)lDom.SelectSingleNode("//rs:data", lXnm);
                string lsFvendno = le2.GetAttribute("fvendno");
                string lsTvendno = le2.GetAttribute("tvendno");
                string lsFpartno = le2.GetAttribute("fpartno");
                string lsTpartno = le2.GetAttribute("tpartno");
                string lsFpartdesc = le2.GetAttribute("fpartdesc");
                string lsFsizes = le2.GetAttribute("fsizes");
                // Each non-empty filter adds a parameterized condition; every parameter is still
                // passed below even when its condition was not added.
                if (lsFvendno != "")
                    lsCondition += " and a.shiptono>=@fvendno";
                if (lsTvendno != "")
                    lsCondition += " and a.shiptono<=@tvendno";
                if (lsFpartno != "")
                    lsCondition += " and a.partno>=@fpartno";
                if (lsTpartno != "")
                    lsCondition += " and a.partno<=@tpartno";
                if (lsFpartdesc != "")
                    lsCondition += " and a.partdesc like N'%'+@fpartdesc+'%'";
                if (lsFsizes != "")
                    lsCondition += " and a.sizes like N'%'+@fsizes+'%'";
                if (lbnopric)
                    lsCondition += " and b.planmater=0";

                le1 = (XmlElement)lDomOut.SelectSingleNode("//rs:data", lXnm);
                for (int i = 0; i < lXml.Count; i++) {
                    le = (XmlElement)lXml[i];
                    // Share of the order line still to send: nosendqty/reqqty, or 1 when reqqty is
                    // 0. With reqqty 100 and nosendqty 40 the share is 0.4.
                    if (Double.Parse(le.GetAttribute("reqqty")) == 0)
                        lnProdQty = 1;
                    else
                        lnProdQty = Double.Parse(le.GetAttribute("nosendqty")) / Double.Parse(le.GetAttribute("reqqty"));
                    if (lsMethodname == "agtgetback" || lsMethodname == "agtgetbackchk") {
                        lsWhere = " and recqty>0 and a.routetype<>'$'";
                    }
                    else {
                        // Only materials with no ship-to, or whose ship-to vendor has store type 2
                        // or parent store type 2, are offered.
                        lsWhere = " and (a.shiptono='' or f.storetpno='2' or f.pstoretpno='2') ";
                    }
                    // Same ratio as lnProdQty; it scales recqty, which is capped at recqty itself
                    // so a ratio above 1 cannot raise it.
                    if (Double.Parse(le.GetAttribute("reqqty")) == 0)
                        lndrate = 1;
                    else
                        lndrate = Double.Parse(le.GetAttribute("nosendqty")) / Double.Parse(le.GetAttribute("reqqty"));

                    // Read on each selected line; when on, vendor and vendor name come from the
                    // material line's shiptono, otherwise from the product's shiptono and shipto.
                    lbIfgetvendauto = Convert.ToBoolean(SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select ifgetvendauto from asycomppara2"));
                    if (lbIfgetvendauto) {
                        // qty = reqqty × share, capped at the unreceived reqqty - recqty. Material
                        // reqqty 50 and recqty 30 with share 0.4 gives 20; with recqty 35 it is
                        // capped at 15.
                        lsSql = "select qty=case when a.reqqty*" + lnProdQty + ">(a.reqqty-a.recqty) then round(a.reqqty-a.recqty,6) else round(a.reqqty*" + lnProdQty + ",6) end," +
                            "recqty=case when a.recqty*" + lndrate + ">a.recqty then round(a.recqty,6) else round(a.recqty*" + lndrate + ",6) end,matseqno='{'+convert(varchar(38),a.seqno)+'}',matsortno=a.sortno," +
                            "a.partno,a.unit,a.unitrate,b.partdesc,b.sizes,vendno=a.shiptono,vendname=isnull(e.vendname,'')," +
                            "baunit=b.unit,baunitdesc=b.unitdesc," +
                            "d.goodqty,d.onpdqty,ppartno=@ppartno," +
                            "batno=@batno,routetype=b.mattype,prodmattype=rtrim(a.routetype),stppartno=d.ppartno,oseqno=@oseqno," +
                            "osortno=@osortno,pdno=@pdno,b.gooddays,b.stbat,g.sizeof  ,abaunit.unitdesc as unitdesc,b.shortdesc,g.barqty,g.peeqty from apdprodmat a inner join abaproddocu_v b on a.partno=b.partno " +
                            "inner join astinstore d on a.partno=d.partno  left outer join aacvend e on a.shiptono=e.vendno left outer join aststoretype f on e.storetype=f.storetpno " +
                            "left outer join apdprodi g on g.seqno=nullif(a.pdseqno,'') left join abaunit on a.unit=abaunit.unitno where a.pdseqno=@oseqno" + lsWhere + lsCondition + " order by a.sortno desc";
                    }
                    else {
                        lsSql = "select qty=case when a.reqqty*" + lnProdQty + ">(a.reqqty-a.recqty) then round(a.reqqty-a.recqty,6) else round(a.reqqty*" + lnProdQty + ",6) end," +
                            "recqty=case when a.recqty*" + lndrate + ">a.recqty then round(a.recqty,6) else round(a.recqty*" + lndrate + ",6) end,matseqno='{'+convert(varchar(38),a.seqno)+'}',matsortno=a.sortno," +
                            "a.partno,a.unit,a.unitrate,b.partdesc,b.sizes,vendno=b.shiptono,vendname=isnull(b.shipto,'')," +
                            "baunit=b.unit,baunitdesc=b.unitdesc," +
                            "d.goodqty,d.onpdqty,ppartno=@ppartno," +
                            "batno=@batno,routetype=b.mattype,prodmattype=rtrim(a.routetype),stppartno=d.ppartno,oseqno=@oseqno," +
                            "osortno=@osortno,pdno=@pdno,b.gooddays,b.stbat,g.sizeof  ,abaunit.unitdesc as unitdesc,b.shortdesc,g.barqty,g.peeqty from apdprodmat a inner join abaproddocu_v b on a.partno=b.partno " +
                            "inner join astinstore d on a.partno=d.partno  left outer join aacvend e on a.shiptono=e.vendno left outer join aststoretype f on e.storetype=f.storetpno " +
                            "left outer join apdprodi g on g.seqno=nullif(a.pdseqno,'') left join abaunit on a.unit=abaunit.unitno where a.pdseqno=@oseqno" + lsWhere + lsCondition + " order by a.sortno desc";
                    }
                    // @oseqno is the selected line's seqno passed through TypeCheck.ChkSeqno and
                    // is what matches apdprodmat.pdseqno.
                    DataSet lDs1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, lsSql, new SqlParameter[] {
                        new SqlParameter("@fvendno", lsFvendno),
                        new SqlParameter("@tvendno", lsTvendno),
                        new SqlParameter("@fpartno", lsFpartno),
                        new SqlParameter("@tpartno", lsTpartno),
                        new SqlParameter("@fpartdesc", lsFpartdesc),
                        new SqlParameter("@fsizes", lsFsizes),
                        new SqlParameter("@ppartno", le.GetAttribute("ppartno")),
                        new SqlParameter("@batno", le.GetAttribute("batno")),
                        new SqlParameter("@oseqno", TypeCheck.ChkSeqno(le.GetAttribute("seqno"))),
                        new SqlParameter("@osortno", le.GetAttribute("sortno")),
                        new SqlParameter("@pdno", le.GetAttribute("pdno")) });
                    // lDom1 is reloaded for each selected line, so it only ever holds the current
                    // line's rows.
                    lDom1.LoadXml(ConvertXml.NodesToAttributes2(lDs1));
                    XmlNamespaceManager lXnm1 = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
                    le2 = (XmlElement)lDom1.SelectSingleNode("//rs:data", lXnm1);

                    // Drops rows that have no production route type but do have a stock ppartno;
                    // removal runs backwards so removing does not disturb the rows still to visit.
                    XmlNodeList lXnl = lDom1.SelectNodes("//z:row[@prodmattype='' and @stppartno!='']", lXnm1);
                    for (int j = lXnl.Count - 1; j >= 0; j--) {
                        le = (XmlElement)lXnl[j];
                        le2.RemoveChild(le);
                    }
                    // le may now be the last removed row rather than the selected line, but every
                    // returned row carries ppartno=@ppartno, so the value is the selected line's
                    // ppartno either way. Rows with a route type whose stock ppartno differs from
                    // it are dropped.
                    lXnl = lDom1.SelectNodes("//z:row[@prodmattype!='' and @stppartno!='" + le.GetAttribute("ppartno") + "']", lXnm1);
                    for (int j = lXnl.Count - 1; j >= 0; j--) {
                        le = (XmlElement)lXnl[j];
                        le2.RemoveChild(le);
                    }
                    lXnl = lDom1.SelectNodes("//z:row", lXnm1);
                    // The query sorts sortno descending and this loop runs backwards, so each
                    // line's rows reach the output in ascending sortno, each with its unit rowset
                    // nested inside.
                    for (int j = lXnl.Count - 1; j >= 0; j--) {
                        le = (XmlElement)lXnl[j];
                        lsSql = "select * from abaprodunit_v where partno=@partno";
                        lDs1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, lsSql, new SqlParameter[] { new SqlParameter("@partno", le.GetAttribute("partno")) });

                        XmlDocument lDom2 = ConvertXml.NodesToAttributes(lDs1);
                        lXnm1 = ConvertXml.getNamespaceManager_rsz(lDom2.NameTable);
                        XmlElement le1a = (XmlElement)lDom2.SelectSingleNode("//rs:data", lXnm1);
                        XmlNode lXn = lDom1.ImportNode(le1a, true);
                        le.AppendChild(lXn);

                        lXn = lDomOut.ImportNode(le, true);
                        le1.AppendChild(lXn);
                    }
                }
                le2 = (XmlElement)lDom.SelectSingleNode("//rs:data", lXnm);
                le1 = (XmlElement)lDomOut.SelectSingleNode("//rs:data", lXnm);
                // With style 1, rows whose qty is 0.00001 or less are removed from the output.
                if (le2 != null && le2.GetAttribute("style") == "1") {
                    lXml = lDomOut.SelectNodes("//z:row[number(@qty)<=0.00001]", lXnm);
                    for (int j = lXml.Count - 1; j >= 0; j--) {
                        le1.RemoveChild(lXml[j]);
                    }
                }
                return lDomOut.InnerXml;
            }
            catch (Exception ex) {
                // Errors come back as plain message text in place of XML.
                return ex.Message;
            }
        }
        #endregion

		/// <summary>
		/// Returns the first-level bill-of-materials children of Partno (routetype '') with
		/// quantities for pdQty units, each child carrying its unit rows; any exception yields
		/// "error".
		/// </summary>
		public static string GetBOM(string Partno,double pdQty,string DBStr) {
			XmlDocument lDom=new XmlDocument();
			try {
				string sql="select partno=a.cpartno "+
                            ",b.partdesc "+
                            ",b.sizes "+
                            ",a.sortno "+
                            ",ppartno=a.partno "+
                            ",qty=case a.usage when '/' then (1/a.qty)*"+pdQty+" else a.qty*"+pdQty+" end "+
                            ",unit=b.linunit "+
                            ",unitrate=b.linunitrate"+
                            ",curcode=b.lincurcode "+
                            ", exrate=b.lincurrate "+
                            ",a.routetype "+
                            ",a.batproddays, "+
                            "a.leaddays "+
                            ",puprice=b.linprice "+
                            ",a.price "+
                            ",a.proddays "+
                            ",a.dayqty "+
                            ",vendno=b.vendno "+
                            ",shiptono=b.shiptono"+
                            ",shipto=b.shipto"+
                            ",a.remark, "+
                            "baunit=b.unit,"+
                            "baunitdesc=b.unitdesc,b.vendname,b.gooddays,b.stbat from ababomi a inner join abaproddocu_v b on a.cpartno=b.partno where a.partno=@partno and a.routetype='' order by a.sortno ";
				DataSet lDs=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,sql,new SqlParameter[]{new SqlParameter("@partno",Partno ?? "")});
				lDom.LoadXml(ConvertXml.NodesToAttributes2(lDs));
				lDs.Dispose();
				XmlNamespaceManager lXnm=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				XmlNodeList lXnl=lDom.SelectNodes("//z:row",lXnm);	
				// Attaches each child part's abaprodunit_v rows as a nested rs:data, as GetItem
				// does for details.
				for(int i=0;i<lXnl.Count;i++){
                    XmlElement le = (XmlElement)lXnl[i];
                    sql = "select * from abaprodunit_v where partno=@partno";
					lDs=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,sql,new SqlParameter[]{new SqlParameter("@partno",le.GetAttribute("partno"))});
					XmlDocument lDom1=ConvertXml.NodesToAttributes(lDs);
					lXnm=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
					XmlElement le1=(XmlElement)lDom1.SelectSingleNode("//rs:data",lXnm);
					XmlNode lXn=lDom.ImportNode(le1,true);
					le.AppendChild(lXn);
				}
				lDs.Dispose();			
				lDs=null;
				return lDom.InnerXml;
			} 
			catch {return "error";} 
		}
		private static SqlParameter[] BatParams(XmlElement Cond) {
			return new SqlParameter[]{new SqlParameter("@key",Cond.GetAttribute("KEYFIELDVALUE")),new SqlParameter("@seqno",Cond.GetAttribute("seqno"))};
		}
		/// <summary>
		/// Reads batch allocations for a SEARCH element holding KEYFIELDVALUE, KEYFIELD, seqno, qty
		/// and unitrate. With KEYFIELD "True" the key is a document number and all its allocations
		/// are returned. Otherwise the key is a part number, and the allocations of detail seqno
		/// are returned, or, if there are none, suggested batches filled oldest-expiry first.
		/// </summary>
		public static string GetbatItem(XmlDocument lDom1,string DBStr) {
			//lDom1先放查詢條件
			XmlDocument lDom=new XmlDocument();
			SqlCommand loCmd = null;
			try {
				XmlNamespaceManager ns=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
				XmlElement lXeCond=(XmlElement)lDom1.SelectSingleNode("//SEARCH",ns);
				// A blank key returns "nokey" without touching the database.
				if(lXeCond.GetAttribute("KEYFIELDVALUE").Trim().Length==0){
					return "nokey";
				}
                // This command only serves the flow check below and is released by
                // SqlHelper.EndCommand on both the normal and the error path.
                loCmd = SqlHelper.GetCommand1(DBStr);
                 VasyAlert loAlert = new VasyAlert();
                 loAlert.setDBStr = DBStr;
                 // The key is quote-doubled here by hand because it is pasted into the condition
                 // text.
                 bool lbFlow = !DataTools.IsNoByFlow(Funcno, DBStr, "getmatno='" + lXeCond.GetAttribute("KEYFIELDVALUE").Replace("'", "''") + "'", "agtgetmath", loCmd);
				if (lXeCond.GetAttribute("KEYFIELD")=="True"){
					DataSet lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select getmatno from agtgetmath where getmatno=@key",BatParams(lXeCond));
					lDom.LoadXml(ConvertXml.NodesToAttributes2(lDs1));
					ns=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
					// Batch rows are nested under this first z:row; if the key matched nothing it
					// is null, and appending rows then throws and returns the message.
					XmlElement lXeRoot=(XmlElement)lDom.SelectSingleNode("//z:row",ns);

					// Allocations whose stock batch came from ainstoi. Quantities are divided by
					// the detail's unitrate so they show in the detail's unit, and stqty comes
					// from the batch's retqty.
					lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,c.qty,bqty=a.sendqty/c.unitrate,stqty=b.retqty/c.unitrate,bunitrate=c.unitrate,d.orefno,inno=d.instono,instqty=d.sendqty/c.unitrate from agtgetmatibat a"+ 
							" inner join astxlbat b on a.stseqno=b.stseqno"+
							" inner join agtgetmati c on a.seqno=convert(varchar(38),c.seqno)"+
							" inner join ainstoi d on a.stseqno=convert(varchar(38),d.seqno)"+
							" where c.getmatno=@key"+
							" order by c.sortno,b.gooddt",BatParams(lXeCond));
					if (lDs1.Tables[0].Rows.Count>0){
						// The caller's lDom1 is reloaded here and used as scratch space, so its
						// search content is replaced.
						lDom1.LoadXml(ConvertXml.NodesToAttributes2(lDs1));
						ns=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						XmlNodeList lXnl=lDom1.SelectNodes("//z:row",ns);
						for(int i=0; i<lXnl.Count; i++){
							XmlElement le=(XmlElement)lXnl[i];
							XmlNode lneroot1=lDom.ImportNode(le,true);
							lXeRoot.AppendChild(lneroot1);
						}
					}

					// Same as above for batches that came from apiprodi, with inno taken from pdno
					// instead of instono.
					lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,c.qty,bqty=a.sendqty/c.unitrate,stqty=b.retqty/c.unitrate,bunitrate=c.unitrate,d.orefno,inno=d.pdno,instqty=d.sendqty/c.unitrate from agtgetmatibat a"+ 
						" inner join astxlbat b on a.stseqno=b.stseqno"+
						" inner join agtgetmati c on a.seqno=convert(varchar(38),c.seqno)"+
						" inner join apiprodi d on a.stseqno=convert(varchar(38),d.seqno)"+
						" where c.getmatno=@key"+
						" order by c.sortno,b.gooddt",BatParams(lXeCond));
					if (lDs1.Tables[0].Rows.Count>0){
						lDom1.LoadXml(ConvertXml.NodesToAttributes2(lDs1));
						ns=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						XmlNodeList lXnl=lDom1.SelectNodes("//z:row",ns);
						for(int i=0; i<lXnl.Count; i++){
							XmlElement le=(XmlElement)lXnl[i];
							XmlNode lneroot1=lDom.ImportNode(le,true);
							lXeRoot.AppendChild(lneroot1);
						}
					}

				}
				else{
					DataSet lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select partno from abaproddocu where partno=@key",BatParams(lXeCond));
					lDom.LoadXml(ConvertXml.NodesToAttributes2(lDs1));
					ns=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
					XmlElement lXeRoot=(XmlElement)lDom.SelectSingleNode("//z:row",ns);

					// Per-part query for one detail: qty and unitrate come from the search
					// element, so a unitrate of 0 makes the SQL fail with a division error.
					lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,qty="+Convert.ToDouble(lXeCond.GetAttribute("qty"))+
						",bqty=a.sendqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
						",stqty=case when '"+(lbFlow?"true":"false")+"'='true' then b.retqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
                        " else isnull((b.retqty+e.sendqty)/" + Convert.ToDouble(lXeCond.GetAttribute("unitrate")) + ",b.retqty/" + Convert.ToDouble(lXeCond.GetAttribute("unitrate")) + ") end,bunitrate=" + Convert.ToDouble(lXeCond.GetAttribute("unitrate")) + 
						",d.orefno,inno=d.pdno,instqty=d.sendqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
						"from agtgetmatibat a"+ 
						" inner join astxlbat b on a.stseqno=b.stseqno"+
						" inner join apiprodi d on a.stseqno=convert(varchar(38),d.seqno)"+
						" left outer join agtgetmatibattmp e on a.seqno=e.seqno"+
						" where b.partno=@key"+
						" and a.seqno=@seqno"+
						" order by b.gooddt",BatParams(lXeCond));
					if (lDs1.Tables[0].Rows.Count>0){
						lDom1.LoadXml(ConvertXml.NodesToAttributes2(lDs1));
						ns=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						XmlNodeList lXnl=lDom1.SelectNodes("//z:row",ns);
						for(int i=0; i<lXnl.Count; i++){
							XmlElement le=(XmlElement)lXnl[i];
							XmlNode lneroot1=lDom.ImportNode(le,true);
							lXeRoot.AppendChild(lneroot1);
						}
					}

					lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,qty="+Convert.ToDouble(lXeCond.GetAttribute("qty"))+
						",bqty=a.sendqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
						",stqty=case when '"+(lbFlow?"true":"false")+"'='true' then b.retqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
                        " else isnull((b.retqty+e.sendqty)/" + Convert.ToDouble(lXeCond.GetAttribute("unitrate")) + ",b.retqty/" + Convert.ToDouble(lXeCond.GetAttribute("unitrate")) + ") end,bunitrate=" + Convert.ToDouble(lXeCond.GetAttribute("unitrate")) + 
						",d.orefno,inno=d.instono,instqty=d.sendqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
						" from agtgetmatibat a"+ 
						" inner join astxlbat b on a.stseqno=b.stseqno"+
						" inner join ainstoi d on a.stseqno=convert(varchar(38),d.seqno)"+
						" left outer join agtgetmatibattmp e on a.seqno=e.seqno"+
						" where b.partno=@key"+
						" and a.seqno=@seqno"+
						" order by b.gooddt",BatParams(lXeCond));
					if (lDs1.Tables[0].Rows.Count>0){
						lDom1.LoadXml(ConvertXml.NodesToAttributes2(lDs1));
						ns=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						XmlNodeList lXnl=lDom1.SelectNodes("//z:row",ns);
						for(int i=0; i<lXnl.Count; i++){
							XmlElement le=(XmlElement)lXnl[i];
							XmlNode lneroot1=lDom.ImportNode(le,true);
							lXeRoot.AppendChild(lneroot1);
						}
					}

					ns=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
					XmlNodeList lXnl1=lDom.SelectNodes("//z:row/z:row",ns);
					// No allocation exists for this detail yet, so candidate batches are built
					// from stock instead.
					if(lXnl1.Count==0 && lXeCond.GetAttribute("KEYFIELD")!="True"){
						//創建庫存
						lDs1=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select partno,seqno=@seqno,qty="+Convert.ToDouble(lXeCond.GetAttribute("qty"))+
							",sendqty="+Convert.ToDouble(lXeCond.GetAttribute("qty"))*Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+",unitrate="+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
							" from abaproddocu where stbat=1 and partno=@key",BatParams(lXeCond));
						for(int j=0;j<lDs1.Tables[0].Rows.Count;j++){
							double lnsendqty=0;
							// Stock batches from apiprodi with quantity left, or already held in
							// the temp snapshot for this detail, in gooddt order so the
							// earliest-expiring batch is used first.
							DataSet lDscmd=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,stqty=case when '"+(lbFlow?"true":"false")+"'='true' then a.retqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
                                " else isnull((a.retqty+c.sendqty)/" + lDs1.Tables[0].Rows[j]["unitrate"] + ",a.retqty/" + lDs1.Tables[0].Rows[j]["unitrate"] + ") end," +
								"b.orefno,inno=b.pdno,instqty=b.sendqty,today=convert(varchar(10),getdate(),121) from astxlbat a inner join apiprodi b on a.stseqno=convert(varchar(38),b.seqno)"+
								" left outer join agtgetmatibattmp c on a.stseqno=c.stseqno and c.seqno=@seqno"+
								" where (a.qty>0 or c.sendqty is not null) and a.partno=@partno order by a.gooddt",
								new SqlParameter[]{new SqlParameter("@seqno",lXeCond.GetAttribute("seqno")),new SqlParameter("@partno",lDs1.Tables[0].Rows[j]["partno"].ToString())});
							lDom1.LoadXml(ConvertXml.NodesToAttributes2(lDscmd));
							ns=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
							lXnl1=lDom1.SelectNodes("//z:row",ns);
							// Quantity still to allocate; it is not reset before the ainstoi pass,
							// so that pass only takes what the apiprodi batches left over.
							lnsendqty=Convert.ToDouble(lDs1.Tables[0].Rows[j]["qty"]);
							for(int i=0; i<lXnl1.Count; i++){
								XmlElement le=(XmlElement)lXnl1[i];
								// getmatno is blanked and seqno set to the detail's seqno so a
								// later SavebatItem insert files the row under that detail.
								le.SetAttribute("getmatno","");	
								le.SetAttribute("qty",lDs1.Tables[0].Rows[j]["qty"].ToString());
								le.SetAttribute("instqty",Convert.ToString(Convert.ToDouble(le.GetAttribute("instqty"))/Convert.ToDouble(lDs1.Tables[0].Rows[j]["unitrate"])));
								le.SetAttribute("stqty",le.GetAttribute("stqty"));
								le.SetAttribute("bunitrate",lDs1.Tables[0].Rows[j]["unitrate"].ToString());
								le.SetAttribute("seqno",lDs1.Tables[0].Rows[j]["seqno"].ToString());

								// Batches whose gooddt is today or later are filled up to their
								// stqty, expired ones get bqty 0. With 10 needed and batches
								// holding 6 and 8, bqty becomes 6, then 4, then 0 for the rest.
								if(TypeCheck.SubString(le.GetAttribute("gooddt"),0,10).CompareTo(TypeCheck.SubString(le.GetAttribute("today"),0,10))>=0){
									if(Convert.ToDouble(le.GetAttribute("stqty"))>=lnsendqty){
										le.SetAttribute("bqty",lnsendqty.ToString());
										lnsendqty=0;
									}
									else{
										le.SetAttribute("bqty",le.GetAttribute("stqty"));
										lnsendqty-=Convert.ToDouble(le.GetAttribute("stqty"));
									}
								}
								else{
									le.SetAttribute("bqty","0");
								}
								XmlNode lneroot1=lDom.ImportNode(le,true);
								lXeRoot.AppendChild(lneroot1);
							}
							// Same allocation over ainstoi batches, continuing with the remaining
							// lnsendqty.
							lDscmd=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,stqty=case when '"+(lbFlow?"true":"false")+"'='true' then a.retqty/"+Convert.ToDouble(lXeCond.GetAttribute("unitrate"))+
                                " else isnull((a.retqty+c.sendqty)/" + lDs1.Tables[0].Rows[j]["unitrate"] + ",a.retqty/" + lDs1.Tables[0].Rows[j]["unitrate"] + ") end," +
								"b.orefno,inno=b.instono,instqty=b.sendqty,today=convert(varchar(10),getdate(),121) from astxlbat a inner join ainstoi b on a.stseqno=convert(varchar(38),b.seqno)"+
								" left outer join agtgetmatibattmp c on a.stseqno=c.stseqno and c.seqno=@seqno"+
								" where (a.qty>0 or c.sendqty is not null) and a.partno=@partno order by a.gooddt",
								new SqlParameter[]{new SqlParameter("@seqno",lXeCond.GetAttribute("seqno")),new SqlParameter("@partno",lDs1.Tables[0].Rows[j]["partno"].ToString())});
							lDom1.LoadXml(ConvertXml.NodesToAttributes2(lDscmd));
							ns=ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
							lXnl1=lDom1.SelectNodes("//z:row",ns);
							for(int i=0; i<lXnl1.Count; i++){
								XmlElement le=(XmlElement)lXnl1[i];
								le.SetAttribute("getmatno","");	
								le.SetAttribute("qty",lDs1.Tables[0].Rows[j]["qty"].ToString());
								le.SetAttribute("instqty",Convert.ToString(Convert.ToDouble(le.GetAttribute("instqty"))/Convert.ToDouble(lDs1.Tables[0].Rows[j]["unitrate"])));
								le.SetAttribute("stqty",le.GetAttribute("stqty"));
								le.SetAttribute("bunitrate",lDs1.Tables[0].Rows[j]["unitrate"].ToString());
								le.SetAttribute("seqno",lDs1.Tables[0].Rows[j]["seqno"].ToString());

								// Compares as DateTime here, while the apiprodi pass compared the
								// yyyy-mm-dd strings.
								if(Convert.ToDateTime(TypeCheck.SubString(le.GetAttribute("gooddt"),0,10))>=Convert.ToDateTime(TypeCheck.SubString(le.GetAttribute("today"),0,10))){
									if(Convert.ToDouble(le.GetAttribute("stqty"))>=lnsendqty){
										le.SetAttribute("bqty",lnsendqty.ToString());
										lnsendqty=0;
									}
									else{
										le.SetAttribute("bqty",le.GetAttribute("stqty"));
										lnsendqty-=Convert.ToDouble(le.GetAttribute("stqty"));
									}
								}
								else{
									le.SetAttribute("bqty","0");
								}
								XmlNode lneroot1=lDom.ImportNode(le,true);
								lXeRoot.AppendChild(lneroot1);
							}
						}
					}
				}
				SqlHelper.EndCommand(loCmd);
				return lDom.InnerXml;
			} 
			catch (Exception ex) {SqlHelper.EndCommand(loCmd);return ex.Message;} 
		}

		/// <summary>
		/// Applies batch allocation rows nested under the header row by editmode, all in one
		/// transaction; any exception rolls back every row and returns "False", success returns
		/// "True".
		/// </summary>
		public static string SavebatItem(XmlDocument lDom,string DBStr) {
			StringBuilder loSB=new StringBuilder(lDom.InnerXml);
			// Quotes are doubled across the whole document first, as in SaveItem, so values can be
			// pasted inside SQL literals.
			loSB=loSB.Replace("'","''");
			lDom.LoadXml(loSB.ToString());

			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			command.CommandType=CommandType.Text;
			XmlNamespaceManager lXnm=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			try{
				XmlNodeList lXnl=lDom.SelectNodes("//z:row/z:row",lXnm);
				for(int i=0;i<lXnl.Count;i++){
					XmlElement le=(XmlElement)lXnl[i];
					switch(le.GetAttribute("editmode")) {
						case "0":
							break;
						case "1":
							command.CommandText="insert agtgetmatibat(seqno,stseqno,vendno,sendqty,createby,lasteditby) "+
								"values(N'"+le.GetAttribute("seqno")+"',"+
								"N'"+le.GetAttribute("stseqno")+"',"+
								"N'"+le.GetAttribute("vendno")+"',"+
								Convert.ToDouble(le.GetAttribute("bqty"))*Convert.ToDouble(le.GetAttribute("bunitrate"))+","+
								"N'"+le.GetAttribute("createby")+"',N'"+le.GetAttribute("lasteditby")+"')";
							command.ExecuteNonQuery();
							break;
						case "2":
							// Rows are identified by the detail seqno, stock batch stseqno and
							// vendor together, both here and for deletes.
							command.CommandText="update agtgetmatibat set sendqty="+Convert.ToDouble(le.GetAttribute("bqty"))*Convert.ToDouble(le.GetAttribute("bunitrate"))+","+
								"lasteditby=N'"+le.GetAttribute("lasteditby")+"',lasteditdt=getdate() where seqno='"+le.GetAttribute("seqno")+"'"+
								" and stseqno='"+le.GetAttribute("stseqno")+"'"+
								" and vendno='"+le.GetAttribute("vendno")+"'";
							command.ExecuteNonQuery();
							break;
						case "3":
							command.CommandText="delete agtgetmatibat where seqno='"+le.GetAttribute("seqno")+"'"+
								" and stseqno='"+le.GetAttribute("stseqno")+"'"+
								" and vendno='"+le.GetAttribute("vendno")+"'";
							command.ExecuteNonQuery();
							break;
						default:
							break;
					}
				}
				SqlHelper.SqlCommit(command);
				return "True";
			}
			catch (Exception){
				SqlHelper.SqlRollback(command);
				return "False";
			}
		}

		/// <summary>
		/// Maintains batch allocations and their snapshot in agtgetmatibattmp according to typeno,
		/// with the three values bound as parameters. d1 drops the user's rows still keyed by a
		/// numeric sortno and retakes the document's snapshot. c1 drops those rows and the
		/// snapshot. d2 deletes one detail's allocations, and c2 restores them from the snapshot.
		/// Each returns "True" or "False" after commit or rollback.
		/// </summary>
		public static string checkBat(string seqno,string typeno,string Getmatno,string userno,string DBStr){
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			command.Parameters.AddWithValue("@getmatno",Getmatno ?? "");
			command.Parameters.AddWithValue("@seqno",seqno ?? "");
			command.Parameters.AddWithValue("@userno",userno ?? "");
			switch(typeno){
				case "d1":
					try{
                            command.CommandText = "delete agtgetmatibat where isnumeric(seqno)>0 and createby=@userno";
						command.ExecuteNonQuery();
						// The old snapshot rows are removed only where a matching agtgetmatibat
						// row still exists for a detail of this document.
						command.CommandText="delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetmatibat b on a.seqno=b.seqno inner join agtgetmati c on b.seqno=convert(varchar(38),c.seqno) where c.getmatno=@getmatno";
						command.ExecuteNonQuery();
						// select a.* copies whole rows, so agtgetmatibattmp must keep the same
						// column layout as agtgetmatibat; the same holds for the restore in c2.
						command.CommandText="insert agtgetmatibattmp select a.* from agtgetmatibat a inner join agtgetmati b on a.seqno=convert(varchar(38),b.seqno) where b.getmatno=@getmatno";
						command.ExecuteNonQuery();
						SqlHelper.SqlCommit(command);
						return "True";
					}
					catch{
						SqlHelper.SqlRollback(command);
						return "False";
					}
				case "c1":
					try{
						command.CommandText="delete agtgetmatibat where isnumeric(seqno)>0 and createby=@userno";
						command.ExecuteNonQuery();
						command.CommandText="delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetmatibat b on a.seqno=b.seqno inner join agtgetmati c on b.seqno=convert(varchar(38),c.seqno) where c.getmatno=@getmatno";
						command.ExecuteNonQuery();
						SqlHelper.SqlCommit(command);
						return "True";
					}
					catch{
						SqlHelper.SqlRollback(command);
						return "False";
					}
				case "d2":
					try{
						//直接刪除 刪agtgetmatibat
						command.CommandText="delete agtgetmatibat where seqno=@seqno";
						command.ExecuteNonQuery();
						SqlHelper.SqlCommit(command);
						return "True";
					}
					catch{
						SqlHelper.SqlRollback(command);
						return "False";
					}
				case "c2":
					try{
						command.CommandText="delete agtgetmatibat where seqno=@seqno";
						command.ExecuteNonQuery();
						// Restoring means deleting the detail's current allocations and copying
						// its snapshot rows back.
						command.CommandText="insert agtgetmatibat select * from agtgetmatibattmp where seqno=@seqno";
						command.ExecuteNonQuery();
						SqlHelper.SqlCommit(command);
						return "True";
					}
					catch{
						SqlHelper.SqlRollback(command);
						return "False";
					}
				// Unknown codes run no statement and just commit the empty transaction.
				default:
					try{
						SqlHelper.SqlCommit(command);
						return "True";
					}
					catch{
						SqlHelper.SqlRollback(command);
						return "False";
					}
			}
		}
		/// <summary>
		/// Runs agtgetmatautostore_sp in its own transaction after SaveItem has committed; returns
		/// "ok" or the exception message after rolling back.
		/// </summary>
		public static string openautostore(string getmatno,string dbstr){
			SqlCommand loCmd=SqlHelper.GetTranCommand1(dbstr);
			try{
				loCmd.CommandType=CommandType.StoredProcedure;
				loCmd.CommandText="agtgetmatautostore_sp";
				loCmd.Parameters.Add("@getmatno",SqlDbType.NChar,20).Value=getmatno;
				loCmd.ExecuteNonQuery();
				loCmd.Parameters.Clear();
				loCmd.CommandType=CommandType.Text;
				SqlHelper.SqlCommit(loCmd);
				return "ok";
			}
			catch (Exception ex){
				SqlHelper.SqlRollback(loCmd);
				return ex.Message;
			}
		}

		/// <summary>
		/// Returns the agtgetmatauto_v rows of one document ordered by sortno as rowset XML, or the
		/// exception message.
		/// </summary>
		public static string GetautoItem(string DBStr,string getmatno) {
			XmlDocument lDom=new XmlDocument();
			DataSet ds=new DataSet();
			string lsSql="";
			try {
				lsSql="select * from agtgetmatauto_v where getmatno=@getmatno order by sortno";
				ds=SqlHelper.ExecuteDataset(DBStr,CommandType.Text,lsSql,new SqlParameter[]{new SqlParameter("@getmatno",getmatno ?? "")});
				return ConvertXml.NodesToAttributes2(ds);
			} 
			catch(Exception ex) {return ex.Message;} 
		}
		/// <summary>
		/// Takes the auto rows as an XML string, doubles quotes, and applies every z:row by
		/// editmode (0 sortno only, 1 insert, 2 update, 3 delete) in one transaction. Rows with any
		/// other editmode are skipped; any exception rolls back all rows and returns "False".
		/// </summary>
		public static string SaveautoItem(string DBStr,string strCON) {
			XmlDocument lDom=new XmlDocument();
			XmlElement lXe;
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try{
				strCON=strCON.Replace("'","''");
				lDom.LoadXml(strCON);
				XmlNamespaceManager lXnm=ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				XmlNodeList lXnl=lDom.SelectNodes("//z:row",lXnm);
				for(int i=0;i<lXnl.Count;i++){
					lXe=(XmlElement)lXnl[i];
					switch(lXe.GetAttribute("editmode")){
						case "0":
                            command.CommandText = "update agtgetmatauto set sortno=" + Convert.ToDouble(lXe.GetAttribute("sortno")) +
								" where seqno='"+TypeCheck.ChkSeqno(lXe.GetAttribute("seqno"))+"'";
							command.ExecuteNonQuery();
							break;
						case "1":
							command.CommandText="insert agtgetmatauto(getmatno,sortno,oseqno,partno,qty,vendno,posid,batno,dodt,caiji,weight,remark,stseqno,createby,lasteditby) "+ 
								" values( '"+lXe.GetAttribute("getmatno")+"',"+Convert.ToDouble(lXe.GetAttribute("sortno"))+",N'"+lXe.GetAttribute("oseqno")+"',"+
								"N'"+lXe.GetAttribute("partno")+"',"+Convert.ToDouble(lXe.GetAttribute("qty"))+",N'"+lXe.GetAttribute("vendno")+"',"+
								"N'"+lXe.GetAttribute("posid")+"',N'"+lXe.GetAttribute("batno")+"',N'"+TypeCheck.SubString(lXe.GetAttribute("dodt"),0,10)+"',"+
								Convert.ToDouble(lXe.GetAttribute("caiji"))+","+Convert.ToDouble(lXe.GetAttribute("weight"))+",N'"+lXe.GetAttribute("remark")+"',N'"+TypeCheck.ChkSeqno(lXe.GetAttribute("stseqno"))+"',N'"+lXe.GetAttribute("createby")+"',N'"+lXe.GetAttribute("lasteditby")+"')";
							command.ExecuteNonQuery();
							break;
						case "2":
							command.CommandText="update agtgetmatauto set sortno="+Convert.ToDouble(lXe.GetAttribute("sortno"))+",oseqno=N'"+lXe.GetAttribute("oseqno")+"',"+
								"partno=N'"+lXe.GetAttribute("partno")+"',qty="+Convert.ToDouble(lXe.GetAttribute("qty"))+","+
								"vendno=N'"+lXe.GetAttribute("vendno")+"',posid=N'"+lXe.GetAttribute("posid")+"',batno=N'"+lXe.GetAttribute("batno")+"',"+
								"dodt=N'"+TypeCheck.SubString(lXe.GetAttribute("dodt"),0,10)+"',caiji="+Convert.ToDouble(lXe.GetAttribute("caiji"))+","+
								"weight="+Convert.ToDouble(lXe.GetAttribute("weight"))+",remark=N'"+lXe.GetAttribute("remark")+"',"+
								"lasteditby=N'"+lXe.GetAttribute("lasteditby")+"',"+
								"lasteditdt=getdate() where seqno='"+TypeCheck.ChkSeqno(lXe.GetAttribute("seqno"))+"'";
							command.ExecuteNonQuery();
							break;
						case "3":
							command.CommandText="delete agtgetmatauto where seqno='"+TypeCheck.ChkSeqno(lXe.GetAttribute("seqno"))+"'";
							command.ExecuteNonQuery();
							break;
					}
				}
				SqlHelper.SqlCommit(command);
				return "True";
			}
			catch{
                SqlHelper.SqlRollback(command);
				return "False";
			}
        }
 }
}
