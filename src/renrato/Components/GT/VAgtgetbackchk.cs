/*
 * Reads, saves, inspects and splits a return-check document. Its header lives in agtgetbackchkh,
 * its detail lines in agtgetbackchki and its batch allocations in agtgetbackchkibat. Data travels
 * as rowset XML: the header is the first z:row, and the detail lines are z:row children nested
 * under it. GetItem builds that XML, and SaveItem writes edited XML back in one transaction, then
 * runs DoCheck and the workflow step. DoZhuan splits inspected lines into up to four documents
 * saved through VAgtgetback.SaveItem. GetbatItem, SavebatItem and checkBat read, write, snapshot
 * and restore batch rows.
 */
using DataAccessLayer = com.midarex.elvavan.DataAccessLayer;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;
using System.Text;

using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.GT
{
	/// <summary>
	/// Every member is static and no state is kept between calls except the constant below; each
	/// method builds its own command from the connection string it is given and ends or commits it
	/// before returning.
	/// </summary>
	public class VAgtgetbackchk
	{
	
		/// <summary>
		/// Function code passed to the workflow helpers; several SQL strings in this class spell
		/// the same value as a literal, so the constant and those literals must change together.
		/// </summary>
		const String Funcno="GT_MANAGE_CHK";
		#region 取得单条数据
		/// <summary>
		/// Returns the document as rowset XML: the header joined with user, product and vendor
		/// names, the detail lines joined with stock and product data, and under each detail line a
		/// nested rs:data holding its product unit rows; any exception yields the literal string
		/// "error".
		/// </summary>
		public static string GetItem(string getbackchkno,string DBStr)
		{
				

			XmlDocument lDom = new XmlDocument();
			try
			{

				String tSql;
				
				//主表
				XmlDocument lDom1 = new XmlDocument();
				XmlNamespaceManager nsmgr1;
				XmlNodeList nodeLst;
				XmlElement root1;
				XmlElement root2;


				// Left joins keep the header row even when the user, part or vendor lookup finds
				// nothing; a null number is sent as an empty string, which returns no header row.
				tSql="select a.*,b.lname,d.vendname,c.partdesc from agtgetbackchkh a left outer join asyuser b on a.doby=b.userno left outer join abaproddocu c on a.partno=c.partno  left outer join aacvend d on a.vendno=d.vendno where getbackchkno=@getbackchkno";
				DataSet lDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,tSql,new SqlParameter("@getbackchkno",getbackchkno ?? ""));
				//子表
				
				tSql="select a.*,goodqty=isnull(b.goodqty,0),onpdqty=isnull(b.onpdqty,0),d.vendname,baunit=c.unit,baunitdesc=c.unitdesc,c.gooddays,c.stbat,c.daino from agtgetbackchki a left outer join astinstore b on a.partno=b.partno and (a.ppartno=b.ppartno or a.routetype='') inner join abaproddocu_v c on a.partno=c.partno left outer join aacvend d on a.vendno=d.vendno where Getbackchkno=@getbackchkno order by sortno";
				// The inner join to abaproddocu_v drops detail lines whose part is not in that
				// view. The stock join matches on ppartno, or on any stock row of the part when
				// routetype is empty, so a line can appear more than once. Missing stock shows as
				// 0 through isnull.
				DataSet csDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,tSql,new SqlParameter("@getbackchkno",getbackchkno ?? ""));

				// 串连数据集				
				lDom=renrato.Components.common.ConvertXml.AddChildNodes(lDs,csDs);
				// lDs is reused below for each per-line unit query once its header data has been
				// merged into lDom.
				lDs.Dispose();
				
				nsmgr1= common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				// Selects only detail rows, which AddChildNodes nests under the header row; the
				// header itself is not matched by this path.
				nodeLst=lDom.SelectNodes("//rs:data/z:row/z:row",nsmgr1);
				
				// Runs one extra unit query per detail line, so the number of round trips grows
				// with the line count.
				for(int i=0;i<nodeLst.Count;i++)
				{
					//子表主单位信息
					root1=(XmlElement)nodeLst[i];
                    tSql="select * from abaprodunit_v where partno=@partno";		
					lDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,tSql,new SqlParameter("@partno",root1.GetAttribute("partno")));
					// Each line's unit rowset is parsed into its own document, which carries its
					// own name table, so the namespace manager is rebuilt from it on the next
					// line.
					lDom1=common.ConvertXml.NodesToAttributes(lDs);
				
					nsmgr1= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
					root2=(XmlElement)lDom1.SelectSingleNode("//rs:data",nsmgr1);
				
					// The unit rows belong to lDom1, so they must be imported into lDom before
					// they can be appended; the deep import copies every unit row under rs:data.
					XmlNode x=lDom.ImportNode(root2,true);
					
					root1.AppendChild(x);
				}
				
				lDs=null;
				csDs=null;
				return lDom.InnerXml;
			
			}
			catch
			{
				// Callers must compare against "error", because no exception leaves this method.
				return "error";
			}
		}
		#endregion
		#region 保存数据
		/// <summary>
		/// Saves the header and its detail lines from rowset XML in one transaction. Header
		/// editmode is 1 for insert, 2 for update and 3 for delete; detail editmode is 0 for
		/// unchanged, 1 for new, 2 for edit and 3 for delete. Returns "ok:" plus the number on
		/// success. A failed line check returns a code with the line sortno, for example "70:3". A
		/// caught exception returns "20", "30" or "40", or else the raw message. The exception code
		/// "40" differs from the check code "40:n" only by the colon and sortno.
		/// </summary>
		public static string SaveItem(XmlDocument lDom,string DBStr)
		{
			XmlElement objRoot;
			DataSet lDs;

			string refno="";
			bool hasFlow = false;
			Byte editmode;
			DateTime doDate;
			int sortno;
			
			string returnstr="ERROR";

			bool iscombsel;
			bool isdeleted = false;
			bool ischkfail = false;
			
			SqlDataAdapter ldApt = new SqlDataAdapter();

			//过滤单引号
			StringBuilder stb = new StringBuilder(lDom.InnerXml);
			// Every apostrophe in the whole XML is doubled before any value is concatenated into
			// SQL text. For example, O'B becomes O''B, which SQL reads back as O'B. Any exception
			// from this reload or from the command setup occurs before the try and reaches the
			// caller.
			stb = stb.Replace("\'","\'\'");
			lDom.LoadXml(stb.ToString());
			// Transactional command shared by every statement below, including number generation
			// and workflow checks, so all of them commit or roll back together.
			SqlCommand myCommand=DataAccessLayer.SqlHelper.GetTranCommand1(DBStr);
			myCommand.CommandType=CommandType.Text;
			
			XmlNamespaceManager nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			// The first z:row in document order is the header; the later loop reassigns objRoot,
			// so it is selected again before the workflow and DoCheck steps.
			objRoot=(XmlElement)lDom.SelectSingleNode("//z:row",nsmgr);
			
			try
			{
				//检查是否允许累加生产单上称有的物料
				myCommand.CommandText = "select getpdmatsel from asycomppara2";
				// Company switch. When it is true, the material checks that return codes 50, 60
				// and 61 are skipped. An empty parameter table makes ExecuteScalar return null,
				// which converts to false.
				iscombsel = Convert.ToBoolean(myCommand.ExecuteScalar());
				
				//检查物料、供应商是否为空
				if (objRoot.GetAttribute("vendno").Trim()=="")
				{
					// A blank vendor is replaced by a fixed code, so the header vendno is never
					// empty; detail lines get the same treatment below.
					objRoot.SetAttribute("vendno","ZZZZ");
				}
		

				//自动取得新单号
				renrato.Components.SY.VasySeqNo numbers = new renrato.Components.SY.VasySeqNo();
				numbers.setDBStr = DBStr;

				//验证
				renrato.Components.common.VasyAlert vAlert = new renrato.Components.common.VasyAlert();
				vAlert.setDBStr=DBStr;

				// A blank number means a new document. The number is drawn for the first ten
				// characters of dodt when that attribute parses as a date, and for today
				// otherwise. It uses the transactional command, so a rollback also covers the
				// allocation.
				if (objRoot.GetAttribute("getbackchkno").Trim().Length==0)
				{
					if (!common.TypeCheck.IsDate(objRoot.GetAttribute("dodt")))
					{
						doDate=DateTime.Today;  
					}
					else
					{
						doDate=Convert.ToDateTime(renrato.Components.common.TypeCheck.SubString(objRoot.GetAttribute("dodt"),0,10));
					}
					
					refno=numbers.NextSeqno("getbackchkno",doDate,myCommand);
				
				}
				else 
				{
					refno=objRoot.GetAttribute("getbackchkno");
				}
				
				string cno=objRoot.GetAttribute("vendno");
				
				// A missing or non-numeric editmode throws here and comes back as the exception
				// message, because it matches none of the mapped substrings.
				editmode=Convert.ToByte(objRoot.GetAttribute("editmode"));

				//检查是否已经流程审核
				if (editmode != 1)  
				{
					hasFlow = !renrato.Components.common.DataTools.IsNoByFlow(Funcno,DBStr,"getbackchkno='"+refno+"'","agtgetbackchkh",myCommand);
				}

				// Header editmode values other than 1, 2 and 3 write nothing to the header, but
				// the detail lines are still processed.
				switch (objRoot.GetAttribute("editmode"))
				{
					case "1"://新增
						myCommand.CommandText = "insert agtgetbackchkh (Getbackchkno,refno,dodt,doby,vendno,partno,pdqty,remark,note1,createby,lasteditby,togetbackno) values ('"
							+ refno+"',N'"
							+ objRoot.GetAttribute("refno")+"',N'"
							+ renrato.Components.common.TypeCheck.SubString(objRoot.GetAttribute("dodt"),0,10)+"',N'"
                            + objRoot.GetAttribute("doby") + "',N'"
							+ objRoot.GetAttribute("vendno")+"',N'"
							+ objRoot.GetAttribute("partno")+"',"
							+ Convert.ToDouble(objRoot.GetAttribute("pdqty"))+",N'"
							+ objRoot.GetAttribute("remark")+"',N'"
							+ objRoot.GetAttribute("note1")+"',N'"
							+ objRoot.GetAttribute("createby")+"',N'"
							+ objRoot.GetAttribute("lasteditby")+"',N'"
							+ objRoot.GetAttribute("togetbackno")+"')";
						myCommand.ExecuteNonQuery();
						break;
					case "2"://修改
						// The update matches the getbackchkno attribute, so editmode 2 expects a
						// non-blank number; with a blank one, a fresh number is still drawn above
						// and no header row is updated.
						myCommand.CommandText = "update agtgetbackchkh set refno=N'"
							+ objRoot.GetAttribute("refno")+"',dodt=N'"
							+ renrato.Components.common.TypeCheck.SubString(objRoot.GetAttribute("dodt"),0,10)+"',doby=N'"
										+ objRoot.GetAttribute("doby")+ "',vendno=N'"
										+objRoot.GetAttribute("vendno")+"',partno=N'"
										+objRoot.GetAttribute("partno")+"',pdqty="
										+Convert.ToDouble(objRoot.GetAttribute("pdqty"))+",remark=N'"
										+objRoot.GetAttribute("remark")+"',note1=N'"
										+objRoot.GetAttribute("note1")+"',lasteditby=N'"
										+objRoot.GetAttribute("lasteditby")+"',lasteditdt=getdate(),togetbackno=N'"
                                        + objRoot.GetAttribute("togetbackno")+"' where Getbackchkno='"+objRoot.GetAttribute("getbackchkno")+"'";
						myCommand.ExecuteNonQuery();
						break;
					case "3"://删除
						// The deletes run as one batch and the order matters. The first two
						// statements find batch and holding rows through a join on agtgetbackchki,
						// so they must run while the detail lines still exist. Alerts, check
						// records, details, history and finally the header follow.
						myCommand.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbackchki b on a.seqno=convert(varchar(38),b.seqno) where b.getbackchkno='"
							+refno+"';delete agtgetbackchkibat from agtgetbackchkibat a inner join agtgetbackchki b on a.seqno=convert(varchar(38),b.seqno) where b.getbackchkno='"
							+refno+"';delete asyalert where refno='"
							+refno+"' and funcno='GT_MANAGE_CHK';delete agtgetbackchkchk where backchkno='"
							+refno+"';delete agtgetbackchki where Getbackchkno='"
							+refno+"';delete agtgetbackchkhist where Getbackchkno='"
                            + refno+"';delete agtgetbackchkh where Getbackchkno='"
							+refno+"'";
						myCommand.ExecuteNonQuery();
						// Setting this flag stops the detail loop before its first pass, so no
						// line of a deleted document is processed.
						isdeleted = true;

						break;

				}
				//子表
				
				XmlNodeList nodeLst=lDom.SelectNodes("//z:row/z:row",nsmgr);
				
				// The loop stops at the first line that fails a check; ischkfail then triggers the
				// rollback after the loop.
				for(int i=0;!isdeleted && i<nodeLst.Count;i++)
				{
					objRoot=(XmlElement)nodeLst[i];
					
				
					// sortno is parsed before any check because every line error code carries it,
					// for example "60:4" for the line with sortno 4.
					sortno=Convert.ToInt32(objRoot.GetAttribute("sortno"));

					// dyrate starts at 1 on every line; only the substitute-material path below
					// replaces it with a looked-up rate.
					objRoot.SetAttribute("dyrate","1");

					//检查物料、供应商是否为空
					if (objRoot.GetAttribute("vendno").Trim()=="")
					{
						objRoot.SetAttribute("vendno","ZZZZ");
					}
					
					
					// Lines are checked only when they reference a production order through orefno
					// and are not being deleted; the order line is found by pdno and osortno.
					if(objRoot.GetAttribute("orefno")!="" && objRoot.GetAttribute("editmode") !="3") //编辑状态时检查单据是否正确
					{
						// The result columns are used by position: 0 is the order line seqno, 1 is
						// ppartno and 2 is batno.
						myCommand.CommandText = "select seqno,ppartno,batno from apdprodi where pdno='" + objRoot.GetAttribute("orefno") + "' and sortno=" + Convert.ToInt32(objRoot.GetAttribute("osortno")) ;
						lDs = new DataSet();
						ldApt.SelectCommand  = myCommand;
						ldApt.Fill(lDs);
						if (lDs.Tables[0].Rows.Count>0)
						{
							// A finished-part mismatch returns code 70, and a batch mismatch
							// returns code 80; both checks run before any material check.
							if(lDs.Tables[0].Rows[0][1].ToString()!=objRoot.GetAttribute("ppartno"))
							{
								returnstr="70:"+sortno; //产成品货号不符合
								ischkfail = true;
								break;
							}
							if (lDs.Tables[0].Rows[0][2].ToString()!=objRoot.GetAttribute("batno"))
							{
								returnstr="80:"+sortno; //产成品货号、批号不符合
								ischkfail = true;
								break;
							}
							
							
							//检查单据物料是否合法
							myCommand.CommandText = "select seqno,partno from apdprodmat where pdseqno='{" + lDs.Tables[0].Rows[0][0] + "}' and sortno=" + Convert.ToInt32(objRoot.GetAttribute("matsortno")) ;
							lDs = new DataSet();
							ldApt.SelectCommand  = myCommand;
							ldApt.Fill(lDs);
							if (lDs.Tables[0].Rows.Count>0)
							{
								// Code 60 applies when the required material equals neither the
								// line's partno nor its pdpartno and the company switch is off.
								if ((lDs.Tables[0].Rows[0][1].ToString()!=objRoot.GetAttribute("partno")) && (lDs.Tables[0].Rows[0][1].ToString()!=objRoot.GetAttribute("pdpartno")))
								{
									if (!iscombsel)
									{
										returnstr="60:"+sortno; //物料货号不符合
										ischkfail = true;
										break;
									}
								}
								// The required material equals pdpartno but the line uses another
								// part, so the line is a substitute. Its rate comes from
								// abaproddy_v as qty/baseqty, or as qty when baseqty is 0. For
								// example, qty 2 and baseqty 4 give 0.5. Without a rate row, the
								// result is code 61 when the switch is off and a rate of "1" when
								// it is on.
								if ((lDs.Tables[0].Rows[0][1].ToString()!=objRoot.GetAttribute("partno")) && lDs.Tables[0].Rows[0][1].ToString()==objRoot.GetAttribute("pdpartno"))
								{
									myCommand.CommandText = "select top 1 dyrate=case when baseqty=0 then qty else qty/baseqty end from abaproddy_v where (partno='"+objRoot.GetAttribute("pdpartno")+"' and dypartno='"+objRoot.GetAttribute("partno")+"')";
									object dyrate = myCommand.ExecuteScalar();
									if(dyrate==null && !iscombsel) 
									{
										returnstr="61:"+sortno; //物料货号替代关系不符合
										ischkfail = true;
										break;
									}
									objRoot.SetAttribute("dyrate",(dyrate ?? "1").ToString());
								}
							}
							else
							{
								// No material row for matsortno gives code 50 unless the company
								// switch allows it.
								if (!iscombsel)
								{
									returnstr="50:"+sortno; //物料货号不符合
									ischkfail = true;
									break;
								}
							}
						}
						else
						{
							// The referenced production order line does not exist.
							returnstr="40:"+sortno; //生产单不存在
							ischkfail = true;
							break;
						}
					}


					if (objRoot.GetAttribute("barqty")==null)
					{
						objRoot.SetAttribute("barqty","0");
					}
					if (objRoot.GetAttribute("peeqty")==null)
					{
						objRoot.SetAttribute("peeqty","0");
					}
					switch (objRoot.GetAttribute("editmode"))
					{
						// An unchanged line only has its sortno rewritten, so a client reordering
						// is still stored.
						case "0"://没有改变
							myCommand.CommandText = "update agtgetbackchki set sortno="
								+sortno+" where seqno='"
								+objRoot.GetAttribute("seqno")+"'";
							myCommand.ExecuteNonQuery();
							
							break;
						case "1"://新增
							myCommand.CommandText = "insert agtgetbackchki (getbackchkno,partno,partdesc,sizes,sortno,osortno,qty,unit,unitrate,orefno,oseqno,batno,vendno,matseqno,matsortno,remark,createby,lasteditby,ppartno,routetype,pdpartno,dyrate,isochk,sizeof,barqty,peeqty) values ('"
								+ refno+"',N'"
								+ objRoot.GetAttribute("partno")+"',N'"
								+ objRoot.GetAttribute("partdesc")+"',N'"
								+ objRoot.GetAttribute("sizes")+"',"
								+ sortno+",N'"
								+ objRoot.GetAttribute("osortno")+"',"
								+ Convert.ToDouble(objRoot.GetAttribute("qty")) + ",N'"
								+ objRoot.GetAttribute("unit")+"',"
								+ Convert.ToDouble(objRoot.GetAttribute("unitrate"))+",N'"
								+ objRoot.GetAttribute("orefno")+"',N'"
								+ objRoot.GetAttribute("oseqno")+"',N'"
								+ objRoot.GetAttribute("batno")+"',N'"
								+ objRoot.GetAttribute("vendno")+"',N'"
								+ objRoot.GetAttribute("matseqno")+"',N'"
								+ objRoot.GetAttribute("matsortno")+"',N'"
								+ objRoot.GetAttribute("remark")+"',N'"
								+ objRoot.GetAttribute("createby")+"',N'"
								+ objRoot.GetAttribute("lasteditby")+"',N'"
								+ objRoot.GetAttribute("ppartno")+"',N'"
								+ objRoot.GetAttribute("routetype")+"',N'"
								+ objRoot.GetAttribute("pdpartno")+"',"
                                + Convert.ToDouble(objRoot.GetAttribute("dyrate"))+",0,'"
								+ objRoot.GetAttribute("sizeof")+"',"
								+ common.TypeCheck.ToDouble(objRoot.GetAttribute("barqty"))+","
								+ common.TypeCheck.ToDouble(objRoot.GetAttribute("peeqty"))+")";
							
							myCommand.ExecuteNonQuery();

                            //提取物料批次
                            myCommand.CommandText = "update agtgetbackchkibat set seqno=convert(varchar(38),b.seqno) from agtgetbackchkibat a inner join agtgetbackchki b on a.seqno=convert(varchar(10),b.sortno) where b.getbackchkno='" + refno + "'";
                            myCommand.ExecuteNonQuery();
							
							break;
						case "2"://编辑
							// The edit is keyed by the line's own seqno, and every column is
							// rewritten from the XML, not just the changed ones.
							myCommand.CommandText = "update agtgetbackchki set partno=N'"
								+objRoot.GetAttribute("partno")+"',partdesc=N'"
								+objRoot.GetAttribute("partdesc")+"',sizes=N'"
								+objRoot.GetAttribute("sizes")+"',sortno="
								+sortno+",osortno=N'"
								+objRoot.GetAttribute("osortno")+"',qty="
								+Convert.ToDouble(objRoot.GetAttribute("qty")) + ",unit=N'"
								+objRoot.GetAttribute("unit")+"',unitrate="
								+Convert.ToDouble(objRoot.GetAttribute("unitrate"))+",orefno=N'"
								+objRoot.GetAttribute("orefno")+"',oseqno=N'"
								+objRoot.GetAttribute("oseqno")+"',batno=N'"
								+objRoot.GetAttribute("batno")+"',vendno=N'"
								+objRoot.GetAttribute("vendno")+"',matseqno=N'"
								+objRoot.GetAttribute("matseqno")+"',matsortno=N'"
								+objRoot.GetAttribute("matsortno")+"',remark=N'"
								+objRoot.GetAttribute("remark")+"',createby=N'"
								+objRoot.GetAttribute("createby")+"',lasteditby=N'"
								+objRoot.GetAttribute("lasteditby")+"',ppartno=N'"
								+objRoot.GetAttribute("ppartno")+"',routetype=N'"
								+objRoot.GetAttribute("routetype")+"',pdpartno=N'"
								+objRoot.GetAttribute("pdpartno")+"',dyrate="
                                + Convert.ToDouble(objRoot.GetAttribute("dyrate"))+",sizeof=N'"
								+ objRoot.GetAttribute("sizeof")+"',barqty="
								+ common.TypeCheck.ToDouble(objRoot.GetAttribute("barqty"))+",peeqty="
								+ common.TypeCheck.ToDouble(objRoot.GetAttribute("peeqty"))+" where seqno='"
								+objRoot.GetAttribute("seqno")+"'";
							myCommand.ExecuteNonQuery();
							
							break;
						case "3"://删除
                            // Batch and holding rows match only when ChkSeqno returns the line
                            // seqno in the braced form that '{'+a.seqno+'}' produces; the line
                            // itself is deleted last because the first two statements join on it.
                            myCommand.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbackchki b on a.seqno=convert(varchar(38),b.seqno) where '{'+a.seqno+'}'='" + renrato.Components.common.TypeCheck.ChkSeqno(objRoot.GetAttribute("seqno")) + "';delete agtgetbackchkibat from agtgetbackchkibat a inner join agtgetbackchki b on a.seqno=convert(varchar(38),b.seqno) where '{'+a.seqno+'}'='" + renrato.Components.common.TypeCheck.ChkSeqno(objRoot.GetAttribute("seqno")) + "';delete agtgetbackchki where seqno='"
								+objRoot.GetAttribute("seqno")+"'";
							myCommand.ExecuteNonQuery();
							break;

					}
				}

				// A failed check undoes every header and line write made so far, including a newly
				// drawn number, and returns the code.
				if (ischkfail)
				{
					DataAccessLayer.SqlHelper.SqlRollback(myCommand);
					return returnstr;
				}

				//流程
				objRoot=(XmlElement)lDom.SelectSingleNode("//z:row",nsmgr);
				
				// Workflow runs only for header insert (1) and update (2); a delete has already
				// removed the alerts.
				switch (editmode)
				{
					case 1://保存
						// Flow is checked again after the writes, so the flow rules see the saved
						// data inside the same transaction.
						hasFlow = !renrato.Components.common.DataTools.IsNoByFlow(Funcno,DBStr,"getbackchkno='"+refno+"'","agtgetbackchkh",myCommand);
						if (!hasFlow)
						{
							// Without a flow, the document is marked done directly.
							myCommand.CommandText = "update agtgetbackchkh set dook=1 where getbackchkno='"+refno+"'"; 
							myCommand.ExecuteNonQuery();
						}
						else
						{
							// With a flow, any old alert is removed, then one alert is inserted
							// for the next step returned by GetNextFlow, with a remark text taken
							// from configuration.
							myCommand.CommandText = "delete asyalert where funcno='GT_MANAGE_CHK' and refno='" + refno + "'"; 
							myCommand.ExecuteNonQuery();
							myCommand.CommandText = "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"
								+ refno + "','GT_MANAGE_CHK','getbackchkno','"		
								+ vAlert.GetNextFlow(myCommand,Funcno,"m") + "',N'"
								+ objRoot.GetAttribute("createby") + "',N'"
								+ objRoot.GetAttribute("createby") + "',N'"
								+ renrato.Components.common.ERPConfig.GetString("addno")+"')";
							myCommand.ExecuteNonQuery();
						}
						break;
					case 2://修改
						hasFlow = !renrato.Components.common.DataTools.IsNoByFlow(Funcno,DBStr,"getbackchkno='"+refno+"'","agtgetbackchkh",myCommand);
						if (!hasFlow)
						{
							// Without a flow, the stale alerts are cleared and dook is set in a
							// single batch.
							myCommand.CommandText = "delete asyalert where funcno='GT_MANAGE_CHK' and refno='"+refno+"';"; 
							myCommand.CommandText = myCommand.CommandText + "update agtgetbackchkh set dook=1 where getbackchkno='"+refno+"'"; 
							myCommand.ExecuteNonQuery();
							
						}
						else
						{
							myCommand.CommandText = "delete asyalert where funcno='GT_MANAGE_CHK' and refno='"+refno+"'"; 
							myCommand.ExecuteNonQuery();
							// The remark joins lasteditby directly to the configured modify text,
							// with no separator.
							myCommand.CommandText = "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"
								+ refno + "','GT_MANAGE_CHK','getbackchkno','"	
								+ vAlert.GetNextFlow(myCommand,Funcno,"m") + "',N'"
								+ objRoot.GetAttribute("createby") + "',N'"
								+ objRoot.GetAttribute("createby") + "',N'"
								+ objRoot.GetAttribute("lasteditby")
								+ renrato.Components.common.ERPConfig.GetString("modifyno")+"')";
							myCommand.ExecuteNonQuery();
						}
						break;

				}
				// The commit comes before DoCheck and the flow step. Those run on their own
				// commands, so an exception in either is reported through the catch even though
				// the document is already stored.
				DataAccessLayer.SqlHelper.SqlCommit(myCommand);
				
				objRoot=(XmlElement)lDom.SelectSingleNode("//z:row",nsmgr);
				// Only newly inserted documents get DoCheck, with OpenChk 1, which calls the
				// stored procedure.
				if (objRoot.GetAttribute("editmode")=="1")
				{
					DoCheck(refno,objRoot.GetAttribute("lasteditby"),1,DBStr);
				}

				// The flow step receives editmode as text ("1", "2" or "3"), together with the
				// table, key field and number.
				renrato.Components.SY.VasyDoFlow dof = new renrato.Components.SY.VasyDoFlow(Funcno,DBStr,"agtgetbackchkh","getbackchkno",refno,"m",editmode.ToString());
				dof.DoWithFlow();

								
				returnstr="ok:"+refno;

			}
			
			catch(Exception ex)
			{
				DataAccessLayer.SqlHelper.SqlRollback(myCommand);
				String err;
				err=ex.Message;
				// Exception messages map to codes by substring: "datetime" gives "20", "column
				// name" gives "30" and "float" gives "40"; any other message is returned as it
				// stands.
				if (err.IndexOf("datetime")!=-1)
				{
					returnstr="20";
				}
				else if (err.IndexOf("column name")!=-1)
				{
					returnstr="30";
				}
				else if (err.IndexOf("float")!=-1)
				{
					returnstr="40";
				}
				else
				{
					returnstr=err;
				}

				
			}
			

			return returnstr;

		}
		#endregion

		#region 隔天客供退料验收
		/// <summary>
		/// With OpenChk 1, runs agtbackchkopenchk_sp for the number and user. Otherwise it removes
		/// the document's check records and resets isochk to 0 on its lines in one batch, without a
		/// transaction. Returns "ok" or the exception message and ends the command on both paths.
		/// </summary>
		public static string DoCheck(string Backchkno,string UserNo,byte OpenChk,string DBStr)
		{
			SqlCommand myCommand = DataAccessLayer.SqlHelper.GetCommand1(DBStr);
			try
			{
				if(OpenChk==1)
				{
					// This overload opens its own connection from DBStr, so myCommand is unused in
					// this branch but is still ended below.
					DataAccessLayer.SqlHelper.ExecuteNonQuery(DBStr,"agtbackchkopenchk_sp",Backchkno,UserNo);
				}
				else
				{
					myCommand.CommandText = "delete agtgetbackchkchk where backchkno=@backchkno;update agtgetbackchki set isochk=0 where getbackchkno=@backchkno";
					myCommand.Parameters.AddWithValue("@backchkno",Backchkno ?? "");
					myCommand.ExecuteNonQuery();
				}
				DataAccessLayer.SqlHelper.EndCommand(myCommand);
				return "ok";
			}
			catch(Exception ex)
			{
				DataAccessLayer.SqlHelper.EndCommand(myCommand);
				return ex.Message;
			}
		}

		#endregion

		#region 转入库单
		/// <summary>
		/// Turns an inspected document into new documents, one per treatment. Bad quantities with
		/// dealno 0 go to xmlDoc1, dealno 1 to xmlDoc3 and dealno 2 to xmlDoc4, each as new lines.
		/// Any remaining good quantity is written into xmlDoc2 as dealno 3. Each non-empty result
		/// is saved through VAgtgetback.SaveItem, and the resulting numbers are written back to the
		/// header's togetbackno.
		/// </summary>
		public static string DoZhuan(XmlDocument lDom, string DBStr)
		{

			XmlDocument xmlDoc1 = new XmlDocument();
			XmlDocument xmlDoc2 = new XmlDocument();
			XmlDocument xmlDoc3 = new XmlDocument();
			XmlDocument xmlDoc4 = new XmlDocument();

			XmlNamespaceManager nsmgr;
			XmlNodeList nl;

			XmlElement objRootA;
			XmlElement objRootB;
			XmlElement objRootC;
			XmlElement objRootD;
			XmlElement objRootC1;
			XmlNode objNode1;
			
			
			
			string returnok1 = "";
			string returnok2 = "";
			string returnok3 = "";
			string returnok4 = "";
			string returnok = "";
			string togetbackno = "";
			string seqno;
			int sortno=0;
			double tmpInqty=0;
			// Fixed divisor used in every peeqty calculation below, together with barqty.
			double roguediv = 15.5;  //通常是15.5
			double instqty=0;
			bool canrd=false;
			bool canyh=false;
			bool caner=false;
			Hashtable objPara=null;


			bool doyhpass = false; //不合格放行->进存储

			
			DataRow objrow;

			// This command has no transaction. Each VAgtgetback.SaveItem call stands alone, so a
			// document saved earlier in this method stays saved if a later one fails.
			SqlCommand myCommand=DataAccessLayer.SqlHelper.GetCommand1(DBStr);

			try
			{
				
				nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);

				// Four deep copies keep the header attributes. The input lDom is not modified and
				// is only read for its original lines.
				xmlDoc1=(XmlDocument)lDom.CloneNode(true);
				xmlDoc2=(XmlDocument)lDom.CloneNode(true);
				xmlDoc3=(XmlDocument)lDom.CloneNode(true);
				xmlDoc4=(XmlDocument)lDom.CloneNode(true);

				objRootA=(XmlElement)xmlDoc1.SelectSingleNode("//z:row", nsmgr);
                // Detail rows are removed from three of the copies, so each starts with the header
                // only and gets just the split lines appended later.
                nl = xmlDoc1.SelectNodes("//z:row/z:row", nsmgr);
				for(int i=0;i<nl.Count;i++)
				{
					objRootA.RemoveChild((XmlElement)nl[i]);
				}

				objRootC=(XmlElement)xmlDoc3.SelectSingleNode("//z:row", nsmgr);
				nl = xmlDoc3.SelectNodes("//z:row/z:row", nsmgr);
				for(int i=0;i<nl.Count;i++)
				{
					objRootC.RemoveChild((XmlElement)nl[i]);
				}

				objRootD=(XmlElement)xmlDoc4.SelectSingleNode("//z:row", nsmgr);
				nl = xmlDoc4.SelectNodes("//z:row/z:row", nsmgr);
				for(int i=0;i<nl.Count;i++)
				{
					objRootD.RemoveChild((XmlElement)nl[i]);
				}


				// xmlDoc2 keeps every original line. Lines not rewritten as a remainder stay
				// exactly as received and are still saved when any line sets doyhpass.
				objRootB=(XmlElement)xmlDoc2.SelectSingleNode("//z:row", nsmgr);


				// Clearing getbackno and setting editmode 1 on every header makes
				// VAgtgetback.SaveItem treat each one as a new document.
				objRootA.SetAttribute("getbackno","");
				objRootA.SetAttribute("editmode","1");
				objRootC.SetAttribute("getbackno","");
				objRootC.SetAttribute("editmode","1");
				objRootD.SetAttribute("getbackno","");
				objRootD.SetAttribute("editmode","1");
				objRootB.SetAttribute("getbackno","");
				objRootB.SetAttribute("editmode","1");

				nl = lDom.SelectNodes("//z:row/z:row", nsmgr);

				//重新调整新的入库单序号
				sortno = 1;

				//取得公司配置文件数量小数位数
				objPara = renrato.Components.SY.VasyCompanyPara.GetDotLength(myCommand);

				// sortno counts across all three split documents, so line numbers are unique
				// overall but can have gaps within one document. For example, records for one line
				// with dealno 0 then 2 get sortno 1 in xmlDoc1 and 2 in xmlDoc4.
				for(int i=0;i<nl.Count;i++)
				{
					objRootC1=(XmlElement)nl[i];

					//取得检验记录
					seqno = renrato.Components.common.TypeCheck.ChkSeqno(objRootC1.GetAttribute("seqno"));
					// Lines without a usable seqno have no inspection records; they are skipped
					// and never set doyhpass.
					if (seqno != "")
					{
                        // Only check records with a nonzero bad quantity split a line; dealno
                        // values other than 0, 1 and 2 are read but ignored.
                        myCommand.CommandText =  "select dealno,badqty,badno from agtgetbackchkchk where seqno=@seqno and badqty<>0";
						myCommand.Parameters.Clear();
						myCommand.Parameters.AddWithValue("@seqno",seqno);
						DataSet ds = new DataSet();
						SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
						myAdapter.Fill(ds);

						for (int j=0;j<ds.Tables[0].Rows.Count;j++)
						{
							objrow = ds.Tables[0].Rows[j];

							switch (objrow[0].ToString())
							{
								case "0": //让步采纳
									objRootC1=(XmlElement)nl[i].CloneNode(true);

									objRootC1.SetAttribute("editmode","1");
									objRootC1.SetAttribute("getbackno","");
									objRootC1.SetAttribute("sortno",sortno.ToString());
									objRootC1.SetAttribute("dealno","0");
									// The split quantity is badqty in the base unit divided by the
									// line unitrate, rounded to the company quantity decimals. For
									// example, badqty 30, unitrate 12 and two decimals give 2.5.
									objRootC1.SetAttribute("qty",System.Convert.ToString(System.Math.Round(System.Convert.ToDouble(objrow[1]) / double.Parse(objRootC1.GetAttribute("unitrate")),System.Convert.ToByte(objPara["inqtydotlen"]))));
									objRootC1.SetAttribute("badno",objrow[2].ToString());

									if (common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty"))!=0)
									{
										// When barqty is nonzero, peeqty is recomputed as
										// qty*unitrate/15.5/barqty. For example, 2.5*12/15.5/2
										// gives about 0.97 at two decimals; otherwise the copied
										// peeqty is kept.
										objRootC1.SetAttribute("peeqty",System.Convert.ToString(System.Math.Round(common.TypeCheck.ToDouble(objRootC1.GetAttribute("qty")) * common.TypeCheck.ToDouble(objRootC1.GetAttribute("unitrate")) / roguediv / common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty")),System.Convert.ToByte(objPara["inqtydotlen"]))));
									}

									sortno++;

									objNode1=xmlDoc1.ImportNode(objRootC1, true); 
									objRootA.AppendChild(objNode1);
									// instqty sums every split quantity of the current line; it is
									// subtracted from the line quantity below, then reset.
									instqty = instqty + double.Parse(objRootC1.GetAttribute("qty")); //累计转入库数量
									canrd = true;

									break;

								case "1": //评审让步
									// Same handling as dealno 0, but the clone goes to xmlDoc3 and
									// sets canyh.
									objRootC1=(XmlElement)nl[i].CloneNode(true);

									objRootC1.SetAttribute("editmode","1");
									objRootC1.SetAttribute("getbackno","");
									objRootC1.SetAttribute("sortno",sortno.ToString());
									objRootC1.SetAttribute("dealno","1");
									objRootC1.SetAttribute("qty",System.Convert.ToString(System.Math.Round(System.Convert.ToDouble(objrow[1]) / double.Parse(objRootC1.GetAttribute("unitrate")),System.Convert.ToByte(objPara["inqtydotlen"]))));
									objRootC1.SetAttribute("badno",objrow[2].ToString());

									if (common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty"))!=0)
									{
										objRootC1.SetAttribute("peeqty",System.Convert.ToString(System.Math.Round(common.TypeCheck.ToDouble(objRootC1.GetAttribute("qty")) * common.TypeCheck.ToDouble(objRootC1.GetAttribute("unitrate")) / roguediv / common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty")),System.Convert.ToByte(objPara["inqtydotlen"]))));
									}

									sortno++;

									objNode1=xmlDoc3.ImportNode(objRootC1, true); 
									objRootC.AppendChild(objNode1);
									instqty = instqty + double.Parse(objRootC1.GetAttribute("qty")); //累计转入库数量
									canyh = true;

									break;

								case "2":  //拒收
									// Same handling, but the clone goes to xmlDoc4 and sets caner.
									objRootC1=(XmlElement)nl[i].CloneNode(true);

									objRootC1.SetAttribute("editmode","1");
									objRootC1.SetAttribute("getbackno","");
									objRootC1.SetAttribute("sortno",sortno.ToString());
									objRootC1.SetAttribute("dealno","2");
									objRootC1.SetAttribute("qty",System.Convert.ToString(System.Math.Round(System.Convert.ToDouble(objrow[1]) / double.Parse(objRootC1.GetAttribute("unitrate")),System.Convert.ToByte(objPara["inqtydotlen"]))));
									objRootC1.SetAttribute("badno",objrow[2].ToString());


									if (common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty"))!=0)
									{
										objRootC1.SetAttribute("peeqty",System.Convert.ToString(System.Math.Round(common.TypeCheck.ToDouble(objRootC1.GetAttribute("qty")) * common.TypeCheck.ToDouble(objRootC1.GetAttribute("unitrate")) / roguediv / common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty")),System.Convert.ToByte(objPara["inqtydotlen"]))));
									}

									sortno++;

									objNode1=xmlDoc4.ImportNode(objRootC1, true); 
									objRootD.AppendChild(objNode1);
									instqty = instqty + double.Parse(objRootC1.GetAttribute("qty")); //累计转入库数量
									caner = true;


									break;

							}
						}

						

						// The remainder is written onto the copy of the same line in xmlDoc2,
						// found by its raw seqno attribute.
						objRootC1 = (XmlElement)xmlDoc2.SelectSingleNode("//z:row/z:row[@seqno='" + ((XmlElement)nl[i]).GetAttribute("seqno") +"']",nsmgr);

						// For example, a line qty of 10 split into 2.5 and 3 leaves 4.5 to store
						// as dealno 3.
						tmpInqty = double.Parse(objRootC1.GetAttribute("qty")) - instqty;

						instqty = 0;

						// Only a remainder above the precision-based threshold for the quantity
						// decimals is kept. A smaller remainder leaves that line unchanged in
						// xmlDoc2 and does not set doyhpass.
						if (tmpInqty > System.Math.Abs(common.TypeCheck.PrecisionFormat("1", System.Convert.ToByte(objPara["inqtydotlen"]))))
						{
							// The remainder keeps the line's original sortno, while the split
							// lines use the counter above.
							objRootC1.SetAttribute("editmode","1");
							objRootC1.SetAttribute("getbackno","");
							
							objRootC1.SetAttribute("dealno","3");
							objRootC1.SetAttribute("qty",tmpInqty.ToString());
							objRootC1.SetAttribute("badno","");

							if (common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty"))!=0)
							{
								objRootC1.SetAttribute("peeqty",System.Convert.ToString(System.Math.Round(common.TypeCheck.ToDouble(objRootC1.GetAttribute("qty")) * common.TypeCheck.ToDouble(objRootC1.GetAttribute("unitrate")) / roguediv / common.TypeCheck.ToDouble(objRootC1.GetAttribute("barqty")),System.Convert.ToByte(objPara["inqtydotlen"]))));
							}

							doyhpass = true;
						}

					}

				}

				//生成入库单
				if (canrd)
				{
					// xmlDoc1 is saved first. If that save fails, its result is returned at once
					// and none of the other documents are saved.
					returnok1 = VAgtgetback.SaveItem(xmlDoc1,DBStr);
					if (common.TypeCheck.SubString(returnok1,0,2) == "ok")
					{
						returnok = "ok";
					}
					else
					{
						returnok =returnok1;
						DataAccessLayer.SqlHelper.EndCommand(myCommand);
						return returnok;
					}
				}

				if (canyh)
				{
					// Failures of the later saves do not stop the method; each one adds "er" to
					// the status instead of "ok".
					returnok3 = VAgtgetback.SaveItem(xmlDoc3,DBStr);
					if (common.TypeCheck.SubString(returnok3,0,2) == "ok")
					{
						returnok = returnok + "ok";
					}
					else
					{
						returnok = returnok + "er";
					}
				}

				if (caner)
				{
					returnok4 = VAgtgetback.SaveItem(xmlDoc4,DBStr);
					if (common.TypeCheck.SubString(returnok4,0,2) == "ok")
					{
						returnok = returnok + "ok";
					}
					else
					{
						returnok = returnok + "er";
					}
				}

				if (doyhpass)
				{
					returnok2 = VAgtgetback.SaveItem(xmlDoc2,DBStr);
					if (common.TypeCheck.SubString(returnok2,0,2) == "ok")
					{
						returnok = returnok + "ok";
					}
					else
					{
						returnok = returnok + "er";
					}
				}

				// The result is the status pairs, then ":", then the new numbers joined by ";" in
				// the order xmlDoc2, xmlDoc1, xmlDoc3, xmlDoc4. Substring(3) drops the "ok:"
				// prefix. For example, "ok:A" from xmlDoc1 and "ok:B" from xmlDoc2 give
				// "okok:B;A".
				returnok = returnok + ":";
				if (returnok2!="")
				{
					returnok = returnok +returnok2.Substring(3);
					togetbackno = returnok2.Substring(3); //记录转物料退货单信息
				}
				if (returnok1 != "")
				{
					if (returnok2 != "")
					{
						returnok = returnok + ";" + returnok1.Substring(3);
					}
					else
					{
						returnok = returnok + returnok1.Substring(3);
					}

					//记录转物料退货单信息
					if (togetbackno != "")
					{
						togetbackno = togetbackno  + ";" + returnok1.Substring(3);
					}
					else
					{
						togetbackno =returnok1.Substring(3);
					}
				
				}

				if (returnok3!="")
				{
					if ((returnok2!="") || (returnok1 != ""))
					{
						returnok = returnok + ";" + returnok3.Substring(3);
					}
					else
					{
						returnok = returnok + returnok3.Substring(3);
					}
					//记录转物料退货单信息
					if (togetbackno != "")
					{
						togetbackno = togetbackno  + ";" + returnok3.Substring(3);
					}
					else
					{
						togetbackno =returnok3.Substring(3);
					}
				}

				if (returnok4!="")
				{
					if ((returnok2!="") || (returnok3!="") || (returnok1 != ""))
					{
						returnok = returnok + ";" + returnok4.Substring(3);
					}
					else
					{
						returnok = returnok + returnok4.Substring(3);
					}
					//记录转物料退货单信息
					if (togetbackno != "")
					{
						togetbackno = togetbackno  + ";" + returnok4.Substring(3);
					}
					else
					{
						togetbackno =returnok4.Substring(3);
					}
				}


				// The numbers are written back only when the status starts with "ok". When nothing
				// was split and no remainder was found, the status is ":" alone and nothing is
				// written.
				if (common.TypeCheck.SubString(returnok,0,2)=="ok")
				{
					//回写原退货单的退货入库单信息
					myCommand.CommandText = "update agtgetbackchkh set togetbackno = @togetbackno where getbackchkno = @getbackchkno";
					myCommand.Parameters.Clear();
					myCommand.Parameters.AddWithValue("@togetbackno",togetbackno);
					// The header key comes from the xmlDoc1 header copy, which still carries the
					// original getbackchkno.
					myCommand.Parameters.AddWithValue("@getbackchkno",objRootA.GetAttribute("getbackchkno"));
					myCommand.ExecuteNonQuery();
				}

				DataAccessLayer.SqlHelper.EndCommand(myCommand);

			}
			
			catch(Exception ex)
			{
				DataAccessLayer.SqlHelper.EndCommand(myCommand);
				return ex.Message;
			}
			
			return returnok;
		}
		#endregion

		#region 取得供应商批次信息
		/// <summary>
		/// Reads batch allocations from the SEARCH element. When KEYFIELD is "True", KEYFIELDVALUE
		/// is a document number and the saved batches of all its lines are returned. Otherwise
		/// KEYFIELDVALUE is a part number and seqno a detail line, and that line's saved batches
		/// are returned. If it has none, the method proposes an allocation over the stock batches.
		/// The result is an XML row with batch rows nested under it; failures return the exception
		/// message, and a blank key returns "nokey".
		/// </summary>
		public static string GetbatItem(XmlDocument lDom1,string DBStr)
		{
			XmlDocument lDom = new XmlDocument();
			String tSql;

			XmlNamespaceManager  nsmgr;
			XmlNodeList  nodeLst;
			XmlElement   objRoot, objRoot1, objRoot2;

			XmlNode objNode;
			
			DataSet lDs,csDs;

			double tmpqty=0;

			//是否有流程

			bool hasFlow = false;
			SqlCommand myCommand = null;

			try
			{
				//过滤单引号
				StringBuilder stb = new StringBuilder(lDom1.InnerXml);
				// Apostrophes are doubled before any SEARCH attribute is concatenated into the SQL
				// below.
				stb = stb.Replace("\'","\'\'");
				lDom1.LoadXml(stb.ToString());

				nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);

				objRoot=(XmlElement)lDom1.SelectSingleNode("//SEARCH", nsmgr);
				if (objRoot.GetAttribute("KEYFIELDVALUE").Trim().Length==0)
				{    
					return "nokey";
				}
				myCommand=DataAccessLayer.SqlHelper.GetCommand1(DBStr);
				renrato.Components.common.VasyAlert vAlert = new renrato.Components.common.VasyAlert();
				vAlert.setDBStr=DBStr;

				// hasFlow enters the SQL as the text 'True' or 'False'. With a flow, the available
				// quantity is the full retqty; without one, it is retqty minus what
				// agtgetmatibattmp holds for this line. For example, retqty 100, 30 held and
				// unitrate 10 give 7, and isnull falls back to retqty when nothing is held.
				hasFlow = !renrato.Components.common.DataTools.IsNoByFlow(Funcno,DBStr,"getbackchkno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "'","agtgetbackchkh",myCommand);

				if (objRoot.GetAttribute("KEYFIELD")=="True")
				{
					//提取单头信息
					tSql="select getbackchkno from agtgetbackchkh where getbackchkno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "'";
					lDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,tSql);
					lDom.LoadXml(common.ConvertXml.NodesToAttributes2(lDs));
		
					nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
					objRoot1=(XmlElement)lDom.SelectSingleNode("//z:row",nsmgr);

					//提取细表
					tSql="select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,c.qty,bqty=a.sendqty/c.unitrate,stqty=b.retqty/c.unitrate,bunitrate=c.unitrate,d.orefno,inno=d.instono,instqty=d.sendqty/c.unitrate from agtgetbackchkibat a inner join astxlbat b on a.stseqno=b.stseqno inner join agtgetbackchki c on a.seqno=convert(varchar(38),c.seqno)inner join ainstoi d on a.stseqno=convert(varchar(38),d.seqno) where c.getbackchkno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "' order by c.sortno, b.gooddt";
					// Batches whose stock came from ainstoi; inno is taken from instono, and every
					// quantity is divided by the detail line's unitrate.
					csDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,tSql);

					if (csDs.Tables[0].Rows.Count>0)
					{
						// lDom1 is reused as a parse buffer. objRoot was detached by this reload
						// but keeps its attributes, so the search values stay readable.
						lDom1.LoadXml(common.ConvertXml.NodesToAttributes2(csDs));

						nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						nodeLst=lDom1.SelectNodes("//z:row",nsmgr);
			
						for(int i=0;i<nodeLst.Count;i++)
						{
							objRoot2=(XmlElement)nodeLst[i];
							objNode=lDom.ImportNode(objRoot2,true);
							//添加子节点
							objRoot1.AppendChild(objNode);
						}
						// 将子节点添加到Root节点
					}

					// The same query against apiprodi, where inno is taken from pdno; rows from
					// both sources end up under the same parent.
					tSql="select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,c.qty,bqty=a.sendqty/c.unitrate,stqty=b.retqty/c.unitrate,bunitrate=c.unitrate,d.orefno,inno=d.pdno,instqty=d.sendqty/c.unitrate from agtgetbackchkibat a inner join astxlbat b on a.stseqno=b.stseqno inner join agtgetbackchki c on a.seqno=convert(varchar(38),c.seqno)inner join apiprodi d on a.stseqno=convert(varchar(38),d.seqno) where c.getbackchkno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "' order by c.sortno, b.gooddt";
					csDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,tSql);

					if (csDs.Tables[0].Rows.Count>0)
					{
						lDom1.LoadXml(common.ConvertXml.NodesToAttributes2(csDs));

						nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						nodeLst=lDom1.SelectNodes("//z:row",nsmgr);
			
						for(int i=0;i<nodeLst.Count;i++)
						{
							objRoot2=(XmlElement)nodeLst[i];
							objNode=lDom.ImportNode(objRoot2,true);
							//添加子节点
							objRoot1.AppendChild(objNode);
						}
						// 将子节点添加到Root节点
					}

				}
				else
				{
					// In part mode the parent row is the product row of the searched part.
					tSql="select partno from abaproddocu where partno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "'";
					lDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,tSql);
					lDom.LoadXml(common.ConvertXml.NodesToAttributes2(lDs));
		
					nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
					objRoot1=(XmlElement)lDom.SelectSingleNode("//z:row",nsmgr);

					//提取未选中批次 
					csDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,qty=" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("qty")) +",bqty=a.sendqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ",stqty=case when '" + hasFlow + "'='True' then b.retqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + " else isnull((b.retqty-e.sendqty)/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ",b.retqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ") end,bunitrate=" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ",d.orefno,inno=d.pdno,instqty=d.sendqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) +"from agtgetbackchkibat a inner join astxlbat b on a.stseqno=b.stseqno inner join apiprodi d on a.stseqno=convert(varchar(38),d.seqno) left outer join agtgetmatibattmp e on b.stseqno=e.stseqno and e.seqno='" + objRoot.GetAttribute("seqno") + "'"+
                        "where b.partno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "' and a.seqno='" + objRoot.GetAttribute("seqno") + "' order by b.gooddt");

					// Both saved-batch queries here use the SEARCH qty and unitrate instead of
					// detail-line values, filtered to the searched part and line seqno.
					if (csDs.Tables[0].Rows.Count>0)
					{
						lDom1.LoadXml(common.ConvertXml.NodesToAttributes2(csDs));

						nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						nodeLst=lDom1.SelectNodes("//z:row",nsmgr);
			
						for(int i=0;i<nodeLst.Count;i++)
						{
							objRoot2=(XmlElement)nodeLst[i];
							objNode=lDom.ImportNode(objRoot2,true);
							//添加子节点
							objRoot1.AppendChild(objNode);
						}
						// 将子节点添加到Root节点
					}

					//库存物料退货单
					csDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,qty=" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("qty")) +",bqty=a.sendqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ",stqty=case when '" + hasFlow + "'='True' then b.retqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + " else isnull((b.retqty-e.sendqty)/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ",b.retqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ") end,bunitrate=" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + ",d.orefno,inno=d.instono,instqty=d.sendqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) +" from agtgetbackchkibat a inner join astxlbat b on a.stseqno=b.stseqno inner join ainstoi d on a.stseqno=convert(varchar(38),d.seqno) left outer join agtgetmatibattmp e on b.stseqno=e.stseqno and e.seqno='" + objRoot.GetAttribute("seqno") + "'"+
                        " where b.partno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "' and a.seqno='" + objRoot.GetAttribute("seqno") + "' order by b.gooddt");

					if (csDs.Tables[0].Rows.Count>0)
					{
						lDom1.LoadXml(common.ConvertXml.NodesToAttributes2(csDs));

						nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						nodeLst=lDom1.SelectNodes("//z:row",nsmgr);
			
						for(int i=0;i<nodeLst.Count;i++)
						{
							objRoot2=(XmlElement)nodeLst[i];
							objNode=lDom.ImportNode(objRoot2,true);
							//添加子节点
							objRoot1.AppendChild(objNode);
						}
						// 将子节点添加到Root节点
					}
					
					
					//获得所有节点
					nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
					// If no saved batch rows were appended, the code below builds a suggested
					// allocation instead.
					nodeLst=lDom.SelectNodes("//z:row/z:row",nsmgr);
					//判断此货号是否已经有了批次信息
					if (nodeLst.Count==0 && objRoot.GetAttribute("KEYFIELD") !="True")
					{
						//判断此货号是领用计价还是库存计价
						
						csDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select partno,seqno='" + objRoot.GetAttribute("seqno") +"',qty=" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("qty")) +",sendqty=" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("qty"))*renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) +",unitrate=" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + " from abaproddocu where stbat=1 and partno='" + objRoot.GetAttribute("KEYFIELDVALUE") + "'");

						// A suggestion is made only for parts with stbat=1; that query returns one
						// row carrying the SEARCH seqno, qty, sendqty (qty*unitrate) and unitrate.
						if (csDs.Tables[0].Rows.Count>0)
						{
							for(int i=0;i<csDs.Tables[0].Rows.Count;i++)
							{
								tmpqty = 0;
								// Candidate batches come from astxlbat for the part, oldest gooddt
								// first. Each empty range bound in SEARCH disables its filter
								// through the "or ''=''" test, and today is the server date in
								// yyyy-MM-dd form.
								lDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,stqty=case when '" + hasFlow + "'='True' then a.retqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + " else isnull((a.retqty-c.sendqty)/" + csDs.Tables[0].Rows[i]["unitrate"] + ",a.retqty/" + csDs.Tables[0].Rows[i]["unitrate"] +") end,b.orefno,inno=b.pdno,instqty=b.sendqty,today=convert(varchar(10),getdate(),121) from astxlbat a inner join apiprodi b on a.stseqno=convert(varchar(38),b.seqno) left outer join agtgetmatibattmp c on a.stseqno=c.stseqno and c.seqno='" + objRoot.GetAttribute("seqno") + "' where a.partno=@partno and (a.stbatno>='" + objRoot.GetAttribute("fstbatno") + "' or '" + objRoot.GetAttribute("fstbatno") +"'='')  and (a.stbatno<='" + objRoot.GetAttribute("tstbatno") + "' or '" + objRoot.GetAttribute("tstbatno") +"'='')  and (a.gooddt>='" + objRoot.GetAttribute("fgooddt") + "' or '" + objRoot.GetAttribute("fgooddt") +"'='') and (a.gooddt<='" + objRoot.GetAttribute("tgooddt") + "' or '" + objRoot.GetAttribute("tgooddt") +"'='') order by a.gooddt",new SqlParameter("@partno",csDs.Tables[0].Rows[i]["partno"]));
                                //当做最近单位计算需求数量没用  暂时使用原先的头单位计算
								nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);

								lDom1.LoadXml(common.ConvertXml.NodesToAttributes2(lDs));

								nodeLst=lDom1.SelectNodes("//z:row",nsmgr);

								// tmpqty is the demand still open. It is shared by the apiprodi
								// batches and the ainstoi batches below, so the second source only
								// covers what the first did not.
								tmpqty = System.Convert.ToDouble(csDs.Tables[0].Rows[i]["qty"]);

								for(int j=0;j<nodeLst.Count;j++)
								{
									objRoot2=(XmlElement)nodeLst[j];
									objRoot2.SetAttribute("getbackchkno","");
									objRoot2.SetAttribute("qty",csDs.Tables[0].Rows[i]["qty"].ToString());//将头单位数据赋给子单位  因为单位可选问题导致子单位的头单位取最近单位 所以还原使用头单位

									// instqty is converted from the base unit to the line unit by
									// dividing by unitrate.
									objRoot2.SetAttribute("instqty",System.Convert.ToString(System.Convert.ToDouble(objRoot2.GetAttribute("instqty"))/System.Convert.ToDouble(csDs.Tables[0].Rows[i]["unitrate"])));

									objRoot2.SetAttribute("stqty",objRoot2.GetAttribute("stqty"));
									objRoot2.SetAttribute("bunitrate",csDs.Tables[0].Rows[i]["unitrate"].ToString());
									
									// Each suggested row takes the detail line's seqno, so
									// SavebatItem stores it against that line.
									objRoot2.SetAttribute("seqno",csDs.Tables[0].Rows[i]["seqno"].ToString());

									// Batches dated before today get bqty 0. Others are filled in
									// order: with demand 10, stqty 6 gives bqty 6 and leaves 4,
									// the next batch with stqty 8 gives bqty 4, and later batches
									// get 0. The comparison here is on yyyy-MM-dd text.
									if (renrato.Components.common.TypeCheck.SubString(objRoot2.GetAttribute("gooddt"),0,10).CompareTo(renrato.Components.common.TypeCheck.SubString(objRoot2.GetAttribute("today"),0,10))>=0)
									{
										if (System.Convert.ToDouble(objRoot2.GetAttribute("stqty")) >= tmpqty)  //库存大于需求量
										{
											objRoot2.SetAttribute("bqty",tmpqty.ToString());
											tmpqty = 0;
										}
										else
										{
											objRoot2.SetAttribute("bqty",objRoot2.GetAttribute("stqty"));
											tmpqty = tmpqty-System.Convert.ToDouble(objRoot2.GetAttribute("stqty"));  //还缺的
										}
									}
									else
									{
										objRoot2.SetAttribute("bqty","0");
									}

									objNode=lDom.ImportNode(objRoot2,true);
									objRoot1.AppendChild(objNode);
								}

								//提取半成品
								lDs=DataAccessLayer.SqlHelper.ExecuteDataset(DBStr,CommandType.Text,"select a.*,stqty=case when '" + hasFlow + "'='True' then a.retqty/" + renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("unitrate")) + " else isnull((a.retqty-c.sendqty)/" + csDs.Tables[0].Rows[i]["unitrate"] + ",a.retqty/" + csDs.Tables[0].Rows[i]["unitrate"] + ") end,b.orefno,inno=b.instono,instqty=b.sendqty,today=convert(varchar(10),getdate(),121) from astxlbat a inner join ainstoi b on a.stseqno=convert(varchar(38),b.seqno) left outer join agtgetmatibattmp c on a.stseqno=c.stseqno and c.seqno='" + objRoot.GetAttribute("seqno") + "' where a.partno=@partno and (a.stbatno>='" + objRoot.GetAttribute("fstbatno") + "' or '" + objRoot.GetAttribute("fstbatno") +"'='')  and (a.stbatno<='" + objRoot.GetAttribute("tstbatno") + "' or '" + objRoot.GetAttribute("tstbatno") +"'='')  and (a.gooddt>='" + objRoot.GetAttribute("fgooddt") + "' or '" + objRoot.GetAttribute("fgooddt") +"'='') and (a.gooddt<='" + objRoot.GetAttribute("tgooddt") + "' or '" + objRoot.GetAttribute("tgooddt") +"'='')  order by a.gooddt",new SqlParameter("@partno",csDs.Tables[0].Rows[i]["partno"]));

								// The same allocation is applied to ainstoi-based batches,
								// continuing from whatever demand the first source left.
								nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);

								lDom1.LoadXml(common.ConvertXml.NodesToAttributes2(lDs));


								nodeLst=lDom1.SelectNodes("//z:row",nsmgr);
			
								for(int j=0;j<nodeLst.Count;j++)
								{
									objRoot2=(XmlElement)nodeLst[j];
									objRoot2.SetAttribute("getbackchkno","");
									objRoot2.SetAttribute("qty",csDs.Tables[0].Rows[i]["qty"].ToString());

									objRoot2.SetAttribute("instqty",System.Convert.ToString(System.Convert.ToDouble(objRoot2.GetAttribute("instqty"))/System.Convert.ToDouble(csDs.Tables[0].Rows[i]["unitrate"])));

									objRoot2.SetAttribute("stqty",objRoot2.GetAttribute("stqty"));
									objRoot2.SetAttribute("bunitrate",csDs.Tables[0].Rows[i]["unitrate"].ToString());
									
									objRoot2.SetAttribute("seqno",csDs.Tables[0].Rows[i]["seqno"].ToString());

									// This comparison parses both dates as DateTime, so a gooddt
									// that is not a date throws and the method returns the
									// message.
									if (System.Convert.ToDateTime(renrato.Components.common.TypeCheck.SubString(objRoot2.GetAttribute("gooddt"),0,10)) >= System.Convert.ToDateTime(renrato.Components.common.TypeCheck.SubString(objRoot2.GetAttribute("today"),0,10)))
									{
										if (System.Convert.ToDouble(objRoot2.GetAttribute("stqty")) >= tmpqty)  //库存大于需求量
										{
											objRoot2.SetAttribute("bqty",tmpqty.ToString());
											tmpqty = 0;
										}
										else
										{
											objRoot2.SetAttribute("bqty",objRoot2.GetAttribute("stqty"));
											tmpqty = tmpqty-System.Convert.ToDouble(objRoot2.GetAttribute("stqty"));  //还缺的
										}
									}
									else
									{
										objRoot2.SetAttribute("bqty","0");
									}

									objNode=lDom.ImportNode(objRoot2,true);
									objRoot1.AppendChild(objNode);
								}
							}

						}
						
					}
				}

				// The command is ended before returning, whichever mode ran.
				DataAccessLayer.SqlHelper.EndCommand(myCommand);


				// 返回新数据集
				return lDom.InnerXml;

			
			}
			catch(Exception ex)
			{
				DataAccessLayer.SqlHelper.EndCommand(myCommand);
				return ex.Message;
			}
		}
		#endregion

		#region 保存供应商批次信息
		/// <summary>
		/// Writes the nested batch rows in one transaction. Editmode 1 inserts a row with sendqty =
		/// bqty*bunitrate; for example, 4*10 stores 40. Editmode 2 updates, and editmode 3 deletes,
		/// both keyed by seqno, stseqno and vendno; other values are skipped. Returns "True" after
		/// commit or "False" after rollback, and an exception from the XML reload before the try
		/// reaches the caller.
		/// </summary>
		public static string SavebatItem(XmlDocument lDom,string DBStr)
		{
			XmlElement objRoot;

			//过滤单引号
			StringBuilder stb = new StringBuilder(lDom.InnerXml);
			stb = stb.Replace("\'","\'\'");
			lDom.LoadXml(stb.ToString());

			SqlCommand myCommand=DataAccessLayer.SqlHelper.GetTranCommand1(DBStr);
			myCommand.CommandType=CommandType.Text;
			
			
			
			XmlNamespaceManager nsmgr= common.ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			// Only rows nested under a z:row are saved; the parent row itself is never written.
			XmlNodeList nodeLst=lDom.SelectNodes("//z:row/z:row",nsmgr);
			
			try
			{

				for(int i=0;i<nodeLst.Count;i++)
				{
					objRoot=(XmlElement)nodeLst[i];
					switch (objRoot.GetAttribute("editmode"))
					{
						case "1":
							
							myCommand.CommandText = "insert agtgetbackchkibat(seqno,stseqno,vendno,sendqty,createby,lasteditby) values('"
								+ objRoot.GetAttribute("seqno")+"','"
								+ objRoot.GetAttribute("stseqno")+"','"
								+ objRoot.GetAttribute("vendno")+"',"
								+ renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("bqty")) * renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("bunitrate")) +",'"
								+ objRoot.GetAttribute("createby")+"','"
								+ objRoot.GetAttribute("lasteditby")+"')";
							
							myCommand.ExecuteNonQuery();

							break;

						case "2":
							myCommand.CommandText = "update agtgetbackchkibat set sendqty="
								+ renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("bqty")) * renrato.Components.common.TypeCheck.ToDouble(objRoot.GetAttribute("bunitrate")) +",lasteditby='"
								+ objRoot.GetAttribute("lasteditby")+"',lasteditdt=getdate() where seqno='"
								+ objRoot.GetAttribute("seqno")+"' and stseqno='"
								+ objRoot.GetAttribute("stseqno")+"' and vendno='"
								+ objRoot.GetAttribute("vendno")+"'";
							
							myCommand.ExecuteNonQuery();

							break;

						case "3":
							myCommand.CommandText = "delete agtgetbackchkibat where seqno='"
								+ objRoot.GetAttribute("seqno")+"' and stseqno='"
								+ objRoot.GetAttribute("stseqno")+"' and vendno='"
								+ objRoot.GetAttribute("vendno")+"'";
							
							myCommand.ExecuteNonQuery();

							break;
					}
				}

				DataAccessLayer.SqlHelper.SqlCommit(myCommand);
				return "True";
			}
			catch(Exception)
			{
				DataAccessLayer.SqlHelper.SqlRollback(myCommand);
				return "False";
			}
		}

		#endregion
		
		#region 供应商批次的随时录入或保存到物料退料批次库
		/// <summary>
		/// Maintains batch rows around the holding table agtgetmatibattmp inside one transaction.
		/// Every typeno shares the three parameters. An unknown typeno runs no statement and still
		/// returns "True"; any failure rolls back and returns "False".
		/// </summary>
		public static string checkBat (string seqno,string typeno,string getbackno,string userno,string DBStr)
		{
			SqlCommand myCommand=DataAccessLayer.SqlHelper.GetTranCommand1(DBStr);
			try
			{
				myCommand.Parameters.AddWithValue("@seqno",seqno ?? "");
				myCommand.Parameters.AddWithValue("@getbackno",getbackno ?? "");
				myCommand.Parameters.AddWithValue("@userno",userno ?? "");

				switch (typeno)
				{
					case "d1": //删除供应商退货批次
						// Removes this user's batch rows still keyed by a numeric sortno, which
						// are the temporary keys that SaveItem later moves to a line seqno.
						myCommand.CommandText = "delete agtgetbackchkibat where isnumeric(seqno)>0 and createby=@userno";
						myCommand.ExecuteNonQuery();

						//清除物料退料批次口袋表
						myCommand.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbackchkibat b on a.seqno=b.seqno inner join agtgetbackchki c on b.seqno=convert(varchar(38),c.seqno) where c.getbackchkno=@getbackno";
						myCommand.ExecuteNonQuery();

						//复原入厂点退单批次
						myCommand.CommandText = "insert agtgetmatibattmp select a.* from agtgetbackchkibat a inner join agtgetbackchki b on a.seqno=convert(varchar(38),b.seqno) where b.getbackchkno=@getbackno";
						myCommand.ExecuteNonQuery();

						break;

					// Same cleanup as d1, but with no new snapshot, so the holding table is left
					// empty for this document.
					case "c1": //删除物料退料批次
						myCommand.CommandText = "delete agtgetbackchkibat where isnumeric(seqno)>0 and createby=@userno";
						myCommand.ExecuteNonQuery();

						//清除物料退料批次口袋表
						myCommand.CommandText = "delete agtgetmatibattmp from agtgetmatibattmp a inner join agtgetbackchkibat b on a.seqno=b.seqno inner join agtgetbackchki c on b.seqno=convert(varchar(38),c.seqno) where c.getbackchkno=@getbackno";
						myCommand.ExecuteNonQuery();

						break;

					case "d2": //删除单条供应商退货批次
						// Deletes every batch row of one line and leaves the holding table
						// untouched.
						myCommand.CommandText = "delete agtgetbackchkibat where seqno=@seqno";
						myCommand.ExecuteNonQuery();
						break;

					case "c2": //删除单条物料退料批次
						myCommand.CommandText = "delete agtgetbackchkibat where seqno=@seqno";
						myCommand.ExecuteNonQuery();

						//复原物料退料单批次
						myCommand.CommandText = "insert agtgetbackchkibat select * from agtgetmatibattmp where seqno=@seqno";
						myCommand.ExecuteNonQuery();

						break;
				}


				// Committing makes all statements of the chosen case take effect together.
				DataAccessLayer.SqlHelper.SqlCommit(myCommand);
				return "True";
			}
			catch
			{
				DataAccessLayer.SqlHelper.SqlRollback(myCommand);
				return "False";
			}

		}

		#endregion

	}
}
