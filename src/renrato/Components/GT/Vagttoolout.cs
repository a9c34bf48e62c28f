/*
 * Loads, saves and posts tool issue documents: a header in agttoolouth with lines in agttoolouti,
 * plus alerts in asyalert and stock in astxlstore/astinstore. GetItem returns the header with
 * nested lines, and each line's unit rows under it, as XML. SaveItem applies the posted header and
 * line edit modes in one transaction from SqlHelper.GetTranCommand1. When DataTools.IsNoByFlow
 * holds, it marks dook=1 and calls FlowConfirm to move stock; otherwise it queues an asyalert
 * entry. HeadParams, LineParams, FlowConfirm and AddStore share one SqlCommand, so each resets or
 * removes the parameters it uses.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;
namespace renrato.Components.GT
{
	/// <summary>
	/// 工具发出单 (agttoolouth/agttoolouti/agttoolouthist): 报工单登 (Vagttoolin) 的反向, 生效时库存由单身供应商移到单头库位
	/// </summary>
	public class Vagttoolout
	{
		#region  变量
		/// <summary>
		/// Passed to IsNoByFlow, GetNextFlow and VasyDoFlow; the SQL strings below repeat it as the
		/// literal 'GT_MANAGE_TOOLOUT', so the two must change together.
		/// </summary>
		private const string Funcno="GT_MANAGE_TOOLOUT";
		#endregion

		#region 工具发出单取项次
		/// <summary>
		///  工具发出单取项次
		/// </summary>
		/// <param name="tooloutno">发出单号</param>
		/// <param name="DBStr">DBStr是数据库连接字符</param>
		/// <returns>agttoolout.aspx适用</returns>
		public static string GetItem(string tooloutno,string DBStr)
		{
			//建立空白XML文档对象
			XmlDocument XmlResult = new XmlDocument();
			// Any failure in the queries or XML steps below makes GetItem return the plain string
			// "error" instead of XML.
			try
			{
				string strsql="";

				// Header query: adds the user name of doby, the vendor name and the part
				// description; outer joins keep the header when any of these has no match, leaving
				// that column null.
				strsql = "select a.*,b.lname,d.vendname,c.partdesc from agttoolouth a left outer join asyuser b on a.doby=b.userno left outer join abaproddocu c on a.partno=c.partno  left outer join aacvend d on a.vendno=d.vendno where tooloutno=@tooloutno";
				//执行SQL指令，返回DataSet对象
				DataSet Resultds = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,strsql,new SqlParameter("@tooloutno",tooloutno ?? ""));
				// Line query: goodqty and onpdqty come from astinstore, matched on ppartno or on
				// any ppartno when routetype is blank, and default to 0 without a match; the inner
				// join to abaproddocu_v drops lines whose part has no row there.
				strsql="select a.*,goodqty=isnull(b.goodqty,0),onpdqty=isnull(b.onpdqty,0),d.vendname,baunit=c.unit,baunitdesc=c.unitdesc,c.gooddays,c.stbat,e.badreason,c.shortdesc,c.daino from agttoolouti a left outer join astinstore b on a.partno=b.partno  and (a.ppartno=b.ppartno or a.routetype='') inner join abaproddocu_v c on a.partno=c.partno left outer join aacvend d on a.vendno=d.vendno left outer join ababadreason e on a.badno=e.badno where tooloutno=@tooloutno order by sortno";

				DataSet Resultds_detail =  SqlHelper.ExecuteDataset(DBStr,CommandType.Text ,strsql,new SqlParameter("@tooloutno",tooloutno ?? ""));
				// ConvertXml.AddChildNodes merges both result sets into one document, which is why
				// the lines are found nested under the header row at //rs:data/z:row/z:row.
				XmlResult=ConvertXml.AddChildNodes(Resultds,Resultds_detail);

				Resultds.Dispose();
				//1.建立NamespaceManager对象，2.赋予默认命名空间的名字
				XmlNamespaceManager ns1 = ConvertXml.getNamespaceManager_rsz(XmlResult.NameTable);

				// Each nested line gets its own abaprodunit_v query by its partno attribute, so
				// the number of queries grows with the number of lines.
				XmlNodeList rowList = XmlResult.SelectNodes("//rs:data/z:row/z:row",ns1);
				XmlElement rowlist;
				for(int k=0;k<rowList.Count;k++)
				{
					rowlist = (XmlElement)rowList[k];
					strsql="select * from abaprodunit_v where partno=@partno";
					Resultds=SqlHelper.ExecuteDataset(DBStr,CommandType.Text ,strsql,new SqlParameter("@partno",rowlist.GetAttribute("partno")));

					XmlDocument xmltmp = ConvertXml.NodesToAttributes(Resultds);

					//加命名空间
					XmlNamespaceManager ns2 = ConvertXml.getNamespaceManager_rsz(xmltmp.NameTable);
					//创建节点到指定路径，取节点
					XmlElement xemp = (XmlElement)xmltmp.SelectSingleNode("//rs:data", ns2);

					//把需要添加的XMl节点做为节点添加到某节点的未尾
					XmlNode impNode = XmlResult.ImportNode(xemp, true);
					// The units' rs:data element was imported into XmlResult first, because a node
					// owned by another XmlDocument cannot be appended directly; it becomes the
					// line row's last child.
					rowlist.AppendChild(impNode);
				}

				return XmlResult.InnerXml;
			}
			catch
			{
				return "error";
			}
		}
		#endregion

		#region 保存工具发出单
		/// <summary>
		/// 保存工具发出单
		/// </summary>
		/// <param name="lDom">XMLDOCUMENT</param>
		/// <param name="DBStr">DBStr是数据库连接字符</param>
		/// <returns>"ok:" + 发出单号 或者是错误原因</returns>
		public static string SaveItem(System.Xml.XmlDocument lDom,string DBStr)
		{
			string tooloutno="";
			string returnmsg = "ERROR";
			bool isflow=false;
			bool isdelete=false;
			// The connection and transaction are opened before the try, so a connection failure
			// reaches the caller as an exception; every later exit must pass through SqlCommit or
			// SqlRollback, which also close the connection.
			SqlCommand myCommand = SqlHelper.GetTranCommand1(DBStr);
			System.Xml.XmlNamespaceManager ns1 = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);

			// The first z:row in document order is taken as the header; its own z:row children are
			// the lines read further down.
			XmlElement rowhead = (XmlElement)lDom.SelectSingleNode("//z:row",ns1);
			XmlElement rowlist;
			try
			{
				myCommand.CommandType = CommandType.Text;
				// A blank header vendno is stored as "ZZZZ"; the attribute is changed in lDom
				// itself, so HeadParams later sends the substituted value.
				if(rowhead.GetAttribute("vendno").Trim() == "")
				{
					rowhead.SetAttribute("vendno","ZZZZ");
				}

				// Adds and edits only, deletes skip it: if asttotstofh holds any dodt on or after
				// the document's date, the save stops with "er:01"; a row dated the document's own
				// day gives datediff 0 and already blocks.
				if(rowhead.GetAttribute("editmode") != "3")
				{
					//发出单日期与料帐日期比较
					myCommand.CommandText = "select top 1 dodt from asttotstofh where datediff(day,dodt,@dodt)<=0 order by dodt desc";
					myCommand.Parameters.AddWithValue("@dodt", TypeCheck.SubString(rowhead.GetAttribute("dodt"),0,10));
					if(myCommand.ExecuteScalar() != null)
					{
						returnmsg = "er:01";
						SqlHelper.SqlRollback(myCommand);
						return returnmsg;
					}
				}

				// Both helpers get the same connection string; the sequence call below also
				// receives myCommand.
				VasySeqNo GeneralSeqNo=new VasySeqNo();
				GeneralSeqNo.setDBStr=DBStr;
				//alert
				VasyAlert GeneralAlert=new VasyAlert();
				GeneralAlert.setDBStr=DBStr;

				//tooloutno流水号
				if (rowhead.GetAttribute("tooloutno").Trim().Length==0)
				{
					DateTime dodt;
					// A missing or invalid dodt falls back to today for numbering only; HeadParams
					// still sends the posted dodt text.
					if (!TypeCheck.IsDate(rowhead.GetAttribute("dodt")))
					{
						dodt=System.DateTime.Today;
					}
					else
					{
						dodt=System.Convert.ToDateTime(TypeCheck.SubString(rowhead.GetAttribute("dodt"),0,10));
					}
					tooloutno=GeneralSeqNo.NextSeqno("agttoolout",dodt,myCommand);
				}
				else
				{
					tooloutno = rowhead.GetAttribute("tooloutno");
				}
				//记录类型 1新增 2修改 3删除
				byte recordNoType = System.Convert.ToByte(rowhead.GetAttribute("editmode"));
				// @tooloutno must be on the command before IsNoByFlow runs, since its condition
				// "tooloutno=@tooloutno" is evaluated with this command; a non-numeric editmode
				// has already thrown into the catch through Convert.ToByte.
				HeadParams(myCommand, tooloutno, rowhead);
				if(recordNoType!=1)
				{
					// isflow is the negation of IsNoByFlow; false means the stored document meets
					// the same no-flow test under which saves post stock, so edits and deletes
					// reverse that posting first.
					isflow=!DataTools.IsNoByFlow(Funcno,DBStr,"tooloutno=@tooloutno","agttoolouth",myCommand);
					//修改或删除已生效的单据先反扣
					if(!isflow && (recordNoType==2 || recordNoType==3))
					{
						// doType 0 makes FlowConfirm read the stored header and lines, not the
						// posted ones, and move their quantities back; any non-empty result aborts
						// the whole save.
						returnmsg=FlowConfirm(tooloutno,0,myCommand);
						if(returnmsg != "")
						{
							SqlHelper.SqlRollback(myCommand);
							return returnmsg;
						}
						// FlowConfirm cleared the parameters, so the header set is rebuilt before
						// the header statements.
						HeadParams(myCommand, tooloutno, rowhead);
					}
				}

				switch(rowhead.GetAttribute("editmode"))
				{
					case "1":
						// @pdqty is added after HeadParams because HeadParams clears the
						// collection; an empty or non-numeric pdqty throws here and ends in the
						// catch.
						myCommand.Parameters.AddWithValue("@pdqty", Convert.ToDouble(rowhead.GetAttribute("pdqty")));
						myCommand.CommandText="insert agttoolouth (tooloutno,refno,dodt,doby,vendno,partno,pdqty,remark,note1,createby,lasteditby) values (@tooloutno,@refno,@dodt,@doby,@vendno,@partno,@pdqty,@remark,@note1,@createby,@lasteditby)";
						myCommand.ExecuteNonQuery();
						break;

					case "2":
						myCommand.Parameters.AddWithValue("@pdqty", Convert.ToDouble(rowhead.GetAttribute("pdqty")));
						myCommand.CommandText="update agttoolouth set refno=@refno,dodt=@dodt,doby=@doby,vendno=@vendno,partno=@partno,pdqty=@pdqty,remark=@remark,note1=@note1,lasteditby=@lasteditby,lasteditdt=getdate() where tooloutno=@tooloutno";
						myCommand.ExecuteNonQuery();
						break;

					case "3":
						// One batch removes alerts, lines, history and header, then asydellog
						// records the deleter and the header vendno; isdelete then skips all line
						// handling and the alert or posting step below.
						myCommand.CommandText="delete asyalert where refno=@tooloutno and funcno='GT_MANAGE_TOOLOUT';delete agttoolouti where tooloutno=@tooloutno;delete agttoolouthist where tooloutno=@tooloutno;delete agttoolouth where tooloutno=@tooloutno";
						myCommand.ExecuteNonQuery();
						myCommand.Parameters.AddWithValue("@deldoby", rowhead.GetAttribute("deldoby"));
						myCommand.Parameters.AddWithValue("@delremark", "单身供应商:" + rowhead.GetAttribute("vendno"));
						myCommand.CommandText="insert into asydellog (refno,funcno,userno,remark) values(@tooloutno,'GT_MANAGE_TOOLOUT',@deldoby,@delremark)";
						myCommand.ExecuteNonQuery();
						isdelete=true;
						break;
				}


				if(!isdelete)
				{
					// Lines are the z:row elements nested in a z:row; each carries its own
					// editmode, and a value other than 0 to 3 leaves that line untouched.
					XmlNodeList rowList = lDom.SelectNodes("//z:row/z:row",ns1);

					int sortno;
					for(int i=0;i<rowList.Count;i++)
					{
						rowlist = (XmlElement)rowList[i];
						// sortno is converted for every line, deletes included, so a line without
						// a numeric sortno aborts the save.
						sortno=Convert.ToInt32(rowlist.GetAttribute("sortno"));
						// dyrate is forced to "1" before LineParams reads it, so every inserted or
						// updated line stores a dyrate of 1.
						rowlist.SetAttribute("dyrate","1");
						// Lines with a blank vendno get the same "ZZZZ" substitution as the
						// header.
						if(rowlist.GetAttribute("vendno").Trim() == "")
						{
							rowlist.SetAttribute("vendno","ZZZZ");
						}

						switch(rowlist.GetAttribute("editmode"))
						{
							// Mode 0 only renumbers an existing line, found by its seqno.
							case "0"://重排项次
								myCommand.Parameters.Clear();
								myCommand.Parameters.AddWithValue("@sortno", sortno);
								myCommand.Parameters.AddWithValue("@seqno", rowlist.GetAttribute("seqno"));
								myCommand.CommandText="update agttoolouti set sortno=@sortno where seqno=@seqno";
								myCommand.ExecuteNonQuery();
								break;

							case "1":
								LineParams(myCommand, tooloutno, sortno, rowlist);
								myCommand.CommandText="insert agttoolouti (tooloutno,partno,sortno,osortno,qty,unit,unitrate,orefno,oseqno,batno,vendno,matseqno,matsortno,remark,createby,lasteditby,partdesc,sizes,ppartno,routetype,pdpartno,dyrate,sizeof,dealno,badno) values (@tooloutno,@partno,@sortno,@osortno,@qty,@unit,@unitrate,@orefno,@oseqno,@batno,@vendno,@matseqno,@matsortno,@remark,@createby,@lasteditby,@partdesc,@sizes,@ppartno,@routetype,@pdpartno,@dyrate,@sizeof,@dealno,@badno)";
								myCommand.ExecuteNonQuery();
								break;

							case "2":
								LineParams(myCommand, tooloutno, sortno, rowlist);
								// LineParams binds osortno as text; updates replace it with a
								// double, so a blank osortno fails here on updates.
								myCommand.Parameters["@osortno"].Value = Convert.ToDouble(rowlist.GetAttribute("osortno"));
								myCommand.CommandText="update agttoolouti set partno=@partno,sortno=@sortno,osortno=@osortno,qty=@qty,unit=@unit,unitrate=@unitrate,orefno=@orefno,oseqno=@oseqno,batno=@batno,vendno=@vendno,matseqno=@matseqno,matsortno=@matsortno,remark=@remark,createby=@createby,lasteditby=@lasteditby,partdesc=@partdesc,sizes=@sizes,ppartno=@ppartno,routetype=@routetype,pdpartno=@pdpartno,dyrate=@dyrate,sizeof=@sizeof,dealno=@dealno,badno=@badno where seqno=@seqno";
								myCommand.ExecuteNonQuery();
								break;

							case "3":
								myCommand.Parameters.Clear();
								myCommand.Parameters.AddWithValue("@seqno", rowlist.GetAttribute("seqno"));
								myCommand.CommandText="delete agttoolouti where seqno=@seqno";
								myCommand.ExecuteNonQuery();
								break;
						}
					}

					// The line cases cleared the collection, so the header parameters are restored
					// for the alert and dook statements.
					HeadParams(myCommand, tooloutno, rowhead);
					switch (recordNoType)
					{
						case 1://新增
						case 2://修改
							// The flow test is repeated after the lines are saved, so it sees the
							// new header and line data.
							isflow=!DataTools.IsNoByFlow(Funcno,DBStr,"tooloutno=@tooloutno","agttoolouth",myCommand);
							if(!isflow)//自动签核条件符合
							{
								// Auto approval: the pending alert is dropped, dook is set to 1
								// and FlowConfirm with doType 1 posts the saved quantities; for an
								// edit the old posting was reversed earlier, so only the new
								// quantities remain posted.
								myCommand.CommandText="delete asyalert where funcno='GT_MANAGE_TOOLOUT' and refno=@tooloutno;update agttoolouth set dook=1 where tooloutno=@tooloutno";
								myCommand.ExecuteNonQuery();
								returnmsg=FlowConfirm(tooloutno,1,myCommand);
								if(returnmsg != "")
								{
									SqlHelper.SqlRollback(myCommand);
									return returnmsg;
								}
							}
							else
							{
								myCommand.CommandText="delete asyalert where funcno='GT_MANAGE_TOOLOUT' and refno=@tooloutno";
								myCommand.ExecuteNonQuery();

								// Otherwise the old alert is replaced by one for the next "m" flow
								// step from GetNextFlow; its remark is ERPConfig's "addno" text
								// for adds, or lasteditby followed by the "modifyno" text for
								// edits.
								myCommand.Parameters.AddWithValue("@dotype", GeneralAlert.GetNextFlow(myCommand,Funcno,"m"));
								myCommand.Parameters.AddWithValue("@alertremark", recordNoType == 1 ? ERPConfig.GetString("addno") : rowhead.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno"));
								myCommand.CommandText="insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values(@tooloutno,'GT_MANAGE_TOOLOUT','tooloutno',@dotype,@createby,@createby,@alertremark)";
								myCommand.ExecuteNonQuery();
							}
							break;
					}
				}

				// SqlCommit closes the connection; VasyDoFlow then runs with DBStr on its own,
				// outside this transaction, and "ok:" plus the number is returned only after it
				// finishes.
				SqlHelper.SqlCommit(myCommand);
				VasyDoFlow GeneralDo=new VasyDoFlow(Funcno,DBStr,"agttoolouth","tooloutno",tooloutno,"m",recordNoType.ToString());
				GeneralDo.DoWithFlow();
				returnmsg = "ok:" + tooloutno;
			}
			catch (Exception ErrMsg)
			{
				// If the exception came after the commit, the rollback has nothing left to undo
				// and the caller still receives an error text.
				SqlHelper.SqlRollback(myCommand);

				string msg=ErrMsg.Message;
				// Messages are reduced to codes by substring in this order: "datetime" gives "20",
				// "column name" gives "30", "float" gives "40"; a message with both "datetime" and
				// "float" gives "20", and any other message is returned unchanged.
				if (msg.IndexOf("datetime")!=-1)
				{
					returnmsg="20";
				}
				else if (msg.IndexOf("column name")!=-1)
				{
					returnmsg="30";
				}
				else if (msg.IndexOf("float")!=-1)
				{
					returnmsg="40";
				}
				else
				{
					returnmsg=msg;
				}
			}
			return returnmsg;
		}

		//单头的参数
		private static void HeadParams(SqlCommand command, string tooloutno, XmlElement rowhead)
		{
			// Clears the collection first, so anything added before a call, such as @pdqty, is
			// lost; @dodt is bound as the text returned by TypeCheck.SubString, not as a DateTime.
			command.Parameters.Clear();
			command.Parameters.AddWithValue("@tooloutno", tooloutno);
			command.Parameters.AddWithValue("@refno", rowhead.GetAttribute("refno"));
			command.Parameters.AddWithValue("@dodt", TypeCheck.SubString(rowhead.GetAttribute("dodt"),0,10));
			command.Parameters.AddWithValue("@doby", rowhead.GetAttribute("doby"));
			command.Parameters.AddWithValue("@vendno", rowhead.GetAttribute("vendno"));
			command.Parameters.AddWithValue("@partno", rowhead.GetAttribute("partno"));
			command.Parameters.AddWithValue("@remark", rowhead.GetAttribute("remark"));
			command.Parameters.AddWithValue("@note1", rowhead.GetAttribute("note1"));
			command.Parameters.AddWithValue("@createby", rowhead.GetAttribute("createby"));
			command.Parameters.AddWithValue("@lasteditby", rowhead.GetAttribute("lasteditby"));
		}

		//单身的参数: 数量按报工单的方式转换
		private static void LineParams(SqlCommand command, string tooloutno, int sortno, XmlElement rowlist)
		{
			command.Parameters.Clear();
			command.Parameters.AddWithValue("@tooloutno", tooloutno);
			command.Parameters.AddWithValue("@seqno", rowlist.GetAttribute("seqno"));
			command.Parameters.AddWithValue("@partno", rowlist.GetAttribute("partno"));
			command.Parameters.AddWithValue("@sortno", sortno);
			command.Parameters.AddWithValue("@osortno", rowlist.GetAttribute("osortno"));
			command.Parameters.AddWithValue("@qty", Convert.ToDouble(rowlist.GetAttribute("qty")));
			command.Parameters.AddWithValue("@unit", rowlist.GetAttribute("unit"));
			command.Parameters.AddWithValue("@unitrate", Convert.ToDouble(rowlist.GetAttribute("unitrate")));
			command.Parameters.AddWithValue("@orefno", rowlist.GetAttribute("orefno"));
			command.Parameters.AddWithValue("@oseqno", rowlist.GetAttribute("oseqno"));
			command.Parameters.AddWithValue("@batno", rowlist.GetAttribute("batno"));
			command.Parameters.AddWithValue("@vendno", rowlist.GetAttribute("vendno"));
			command.Parameters.AddWithValue("@matseqno", rowlist.GetAttribute("matseqno"));
			command.Parameters.AddWithValue("@matsortno", rowlist.GetAttribute("matsortno"));
			command.Parameters.AddWithValue("@remark", rowlist.GetAttribute("remark"));
			command.Parameters.AddWithValue("@createby", rowlist.GetAttribute("createby"));
			command.Parameters.AddWithValue("@lasteditby", rowlist.GetAttribute("lasteditby"));
			command.Parameters.AddWithValue("@partdesc", rowlist.GetAttribute("partdesc"));
			command.Parameters.AddWithValue("@sizes", rowlist.GetAttribute("sizes"));
			command.Parameters.AddWithValue("@ppartno", rowlist.GetAttribute("ppartno"));
			command.Parameters.AddWithValue("@routetype", rowlist.GetAttribute("routetype"));
			command.Parameters.AddWithValue("@pdpartno", rowlist.GetAttribute("pdpartno"));
			command.Parameters.AddWithValue("@dyrate", Convert.ToDouble(rowlist.GetAttribute("dyrate")));
			command.Parameters.AddWithValue("@sizeof", rowlist.GetAttribute("sizeof"));
			command.Parameters.AddWithValue("@dealno", Convert.ToDouble(rowlist.GetAttribute("dealno")));
			command.Parameters.AddWithValue("@badno", rowlist.GetAttribute("badno"));
		}
		#endregion


		#region 根据工具发出单更新库存
		/// <summary>
		/// 根据工具发出单更新库存
		/// </summary>
		/// <param name="tooloutno">发出单号</param>
		/// <param name="doType">0反扣 其它扣减</param>
		/// <param name="command">事务中的SqlCommand</param>
		/// <returns>空字符串表示成功，否则为错误代码</returns>
		public static string FlowConfirm(string tooloutno, byte doType, SqlCommand command)
		{
			XmlDocument lDom = new XmlDocument();
			XmlNamespaceManager ns;
			XmlNodeList rowList;
			DataSet ds = null;
			string sql, Strvendno = "", Strstoretpno = "", Strpstoretpno = "";
			object getqty = null;
			string strret;
			double getdoqty = 0, outqty;
			//扣减: 单身供应商减, 单头库位加; 反扣相反
			double sign = doType == 0 ? -1 : 1;

			Hashtable htDotLength;

			SqlDataReader Sdr;
			SqlDataAdapter dataAdapter;

			// Errors come back as strings rather than exceptions and nothing here rolls back, so
			// callers must roll back on any non-empty result, since lines handled earlier are
			// already written in the transaction.
			try
			{
				// The decimal settings are read through the same command before its parameters are
				// reset; only stqtydotlen is used below.
				htDotLength = VasyCompanyPara.GetDotLength(command);
				command.Parameters.Clear();
				command.Parameters.AddWithValue("@tooloutno", tooloutno);
				//找库位
				command.CommandText = "select a.vendno,b.storetype,c.pstoretpno from agttoolouth a left outer join aacvend b on a.vendno=b.vendno left outer join aststoretype c on b.storetype=c.storetpno where a.tooloutno=@tooloutno";
				// Reads the header's vendno and that vendor's storetype and parent type; a missing
				// header leaves all three empty, and a null vendno makes GetString throw, which
				// ends as "err".
				Sdr = command.ExecuteReader();
				if (Sdr.Read())
				{
					Strvendno = Sdr.GetString(0);
					if (!Sdr.IsDBNull(1))
					{
						Strstoretpno = Sdr.GetString(1).Trim();
					}
					if (!Sdr.IsDBNull(2))
					{
						Strpstoretpno = Sdr.GetString(2).Trim();
					}
				}
				// The reader must be closed before the command runs anything else on the same
				// connection.
				Sdr.Close();
				Sdr = null;

				// Quantities are converted to base units here, so the stock check and the moves
				// below all use them; e.g. 3 at unitrate 12 gives 36.
				sql = "select qty=a.qty*a.unitrate,a.partno,a.ppartno,a.sortno,a.vendno,a.routetype,b.storetype,c.pstoretpno as pstoretype,a.pdpartno,a.dyrate from agttoolouti a left outer join aacvend b on a.vendno=b.vendno left outer join aststoretype c on b.storetype=c.storetpno where a.tooloutno=@tooloutno";
				command.CommandText = sql;

				ds = new DataSet();
				dataAdapter = new SqlDataAdapter(command);
				dataAdapter.Fill(ds);
				// The rows pass through ConvertXml.NodesToAttributes2 and are read back as
				// attributes, so qty arrives as text and is parsed again below.
				lDom.LoadXml(ConvertXml.NodesToAttributes2(ds));
				ds.Dispose();
				ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				rowList = lDom.SelectNodes("//z:row", ns);

				//更新  astxlstore
				for (int i = 0; i < rowList.Count; i++)
				{
					XmlElement xeroute = (XmlElement)rowList[i];
					// Parameters are rebuilt per line: @partno and @vendno first, then @ppartno,
					// then @outqty, which the astinstore updates use together with @partno.
					command.Parameters.Clear();
					command.Parameters.AddWithValue("@partno", xeroute.GetAttribute("partno"));
					command.Parameters.AddWithValue("@vendno", xeroute.GetAttribute("vendno"));
					if (doType != 0)
					{
						//单身供应商的库存须够发出
						command.Parameters.AddWithValue("@ppartno", xeroute.GetAttribute("ppartno"));
						// The check keys on ppartno only when routetype is non-blank, otherwise on
						// ppartno=''; a missing row counts as 0 in stock.
						command.CommandText = "select qty  from astxlstore where partno=@partno and vendno=@vendno" + (xeroute.GetAttribute("routetype").Trim() != "" ? " and ppartno=@ppartno" : " and ppartno=''");
						getqty = command.ExecuteScalar();
						if (getqty == null)
						{
							getdoqty = 0;
						}
						else
						{
							getdoqty = Convert.ToDouble(getqty);
						}
						// The line fails with "er:21" plus its sortno when the stock left after it
						// would fall below the value PrecisionFormat returns for "1" at
						// stqtydotlen; with 10 in stock, a line of 10 leaves 0 and fails whenever
						// that value is above 0.
						if (getdoqty - Convert.ToDouble(xeroute.GetAttribute("qty")) < TypeCheck.PrecisionFormat("1", Convert.ToByte(htDotLength["stqtydotlen"])))
						{
							strret = "er:21" + xeroute.GetAttribute("sortno");
							return strret;
						}
						// @ppartno is removed because it is added again below under a different
						// rule.
						command.Parameters.RemoveAt("@ppartno");
					}

					//如果是线路类型,按成品记库存
					if ((xeroute.GetAttribute("routetype").Trim() == "$") || (xeroute.GetAttribute("routetype").Trim() == "#"))
					{
						// Only routetypes "$" and "#" keep stock per ppartno; every other line,
						// other non-blank routetypes included, uses ppartno ''.
						command.Parameters.AddWithValue("@ppartno", xeroute.GetAttribute("ppartno"));
					}
					else
					{
						command.Parameters.AddWithValue("@ppartno", "");
					}
					// outqty carries the sign: posting 5 gives AddStore(line vendno, -5) and then
					// AddStore(header vendno, 5); reversing the same line gives 5 and -5.
					outqty = sign * Double.Parse(xeroute.GetAttribute("qty"));
					AddStore(command, xeroute.GetAttribute("vendno"), -outqty);
					AddStore(command, Strvendno, outqty);

					//更新料帐用料量
					//只有一方是外仓时才考量
					command.Parameters.AddWithValue("@outqty", outqty);
					// astinstore changes only when exactly one side has store type "2": here the
					// header side is "2" and the line side is not, so goodqty and netqty rise by
					// outqty and onpdqty falls; both or neither "2" leaves astinstore unchanged.
					if (Strstoretpno == "2" || Strpstoretpno == "2")
						if ((xeroute.GetAttribute("storetype").Trim() != "2") && (xeroute.GetAttribute("pstoretype").Trim() != "2"))
						{
							command.CommandText = "update astinstore set goodqty=goodqty+@outqty,onpdqty=onpdqty-@outqty,netqty=netqty+@outqty,lasteditdt=getdate() where partno=@partno";
							command.ExecuteNonQuery();
						}

					//是否外仓OUT
					if ((Strstoretpno != "2") && (Strpstoretpno != "2"))
						if ((xeroute.GetAttribute("storetype").Trim() == "2") || (xeroute.GetAttribute("pstoretype").Trim() == "2"))
						{
							// Here the line side is "2" and the header side is not, so goodqty and
							// netqty fall by outqty and onpdqty rises; with doType 0 the negative
							// outqty turns both blocks around.
							command.CommandText = "update astinstore set goodqty=goodqty-@outqty,onpdqty=onpdqty+@outqty,netqty=netqty-@outqty,lasteditdt=getdate() where partno=@partno";
							command.ExecuteNonQuery();
						}
				}
			}
			catch (Exception)
			{
				// Every exception is flattened to "err"; stock changes already made stay in the
				// transaction for the caller to roll back.
				strret = "err";
				return strret;
			}
			return "";
		}

		//库位 vendno 的库存加 qty (没有记录时先建)
		private static void AddStore(SqlCommand command, string vendno, double qty)
		{
			// Needs @partno and @ppartno already on the command. It creates the astxlstore row
			// when missing, so the update always has a target, and removes its two parameters
			// afterwards so the next call can add them again.
			command.Parameters.AddWithValue("@stvendno", vendno);
			command.Parameters.AddWithValue("@addqty", qty);
			command.CommandText = "select partno from astxlstore where partno=@partno and ppartno=@ppartno and vendno=@stvendno";
			if (command.ExecuteScalar() == null)
			{
				command.CommandText = "insert astxlstore (vendno,partno,ppartno) values(@stvendno,@partno,@ppartno)";
				command.ExecuteNonQuery();
			}
			command.CommandText = "update astxlstore set qty=qty+@addqty where partno=@partno and ppartno=@ppartno and vendno=@stvendno";
			command.ExecuteNonQuery();
			command.Parameters.RemoveAt("@stvendno");
			command.Parameters.RemoveAt("@addqty");
		}
		#endregion

		/// <summary>
		/// 取工具: 与报工单相同
		/// </summary>
		/// <param name="lDom"></param>
		/// <param name="DBStr"></param>
		/// <returns></returns>
		public static string GetToolXML(XmlDocument lDom, string DBStr)
		{
			// Delegates unchanged to Vagttoolin.GetToolXML.
			return Vagttoolin.GetToolXML(lDom, DBStr);
		}
	}
}
