/*
 * Reads, saves and posts a work-report document that has one header row in agttoolinh and detail
 * rows in agttoolini, and passes data to and from callers as rowset XML with rs:data and z:row
 * nodes. GetItem builds the read XML by nesting detail rows under the header and attaching each
 * part's unit rows. SaveItem takes that same shape back and writes the header and then the details
 * on one transactional SqlCommand. On that same command it calls FlowConfirm to move quantities in
 * astxlstore and astinstore, and it commits only when FlowConfirm returns an empty string.
 * GetToolXML stands apart and collects abaprodtool rows for each selected input row into a new
 * rowset.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;
namespace renrato.Components.GT
{
	
	/// <summary>
	/// Holds no instance state: every member is static and works only through the connection string
	/// or command passed in.
	/// </summary>
	public class Vagttoolin
	{
		#region  变量
		/// <summary>
		/// Function code passed to IsNoByFlow, GetNextFlow and VasyDoFlow. The same text also
		/// appears as a literal inside several SQL strings below, so a change here must be repeated
		/// there.
		/// </summary>
		private const string Funcno="GT_MANAGE_TOOLIN";
		#endregion

      #region 报工单登购备料取项次转出所需物料
      /// <summary>
      ///  报工单登购备料取项次转出所需物料
       /// </summary>
       /// <param name="toolinno">报工单号</param>
       /// <param name="DBStr">DBStr是数据库连接字符</param>
       /// <returns>agttoolin.aspx适用</returns>
      public static string GetItem(string toolinno,string DBStr)
      {
         //建立空白XML文档对象

         XmlDocument XmlResult = new XmlDocument();
         // Every exception, from SQL or from XML handling, is caught below and turned into the
         // plain string "error", so the caller never sees the cause.
         try
         {
            string strsql="";

            // The left joins keep the header row even when the user, product or vendor lookup
            // finds nothing, and those display columns then come back null. A null toolinno is
            // sent as an empty string.
            strsql = "select a.*,b.lname,d.vendname,c.partdesc from agttoolinh a left outer join asyuser b on a.doby=b.userno left outer join abaproddocu c on a.partno=c.partno  left outer join aacvend d on a.vendno=d.vendno where toolinno=@toolinno";
           //执行SQL指令，返回DataSet对象
           DataSet Resultds = SqlHelper.ExecuteDataset(DBStr,CommandType.Text,strsql,new SqlParameter("@toolinno",toolinno ?? ""));
	         // Stock columns default to 0 through isnull. The astinstore join matches on ppartno,
	         // or on any ppartno when routetype is empty, so a line with empty routetype can
	         // appear once per matching astinstore row. The inner join to abaproddocu_v drops
	         // lines whose partno has no entry there.
	         strsql="select a.*,goodqty=isnull(b.goodqty,0),onpdqty=isnull(b.onpdqty,0),d.vendname,baunit=c.unit,baunitdesc=c.unitdesc,c.gooddays,c.stbat,e.badreason,c.shortdesc,c.daino from agttoolini a left outer join astinstore b on a.partno=b.partno  and (a.ppartno=b.ppartno or a.routetype='') inner join abaproddocu_v c on a.partno=c.partno left outer join aacvend d on a.vendno=d.vendno left outer join ababadreason e on a.badno=e.badno where toolinno=@toolinno order by sortno";

           DataSet Resultds_detail =  SqlHelper.ExecuteDataset(DBStr,CommandType.Text ,strsql,new SqlParameter("@toolinno",toolinno ?? ""));
           // The XPath below expects AddChildNodes to nest the detail z:row elements inside the
           // header z:row.
           XmlResult=ConvertXml.AddChildNodes(Resultds,Resultds_detail); 

            Resultds.Dispose();
            //1.建立NamespaceManager对象，2.赋予默认命名空间的名字
            XmlNamespaceManager ns1 = ConvertXml.getNamespaceManager_rsz(XmlResult.NameTable);
					
            // If no header matches toolinno, this list is empty and only the header-level XML is
            // returned.
            XmlNodeList rowList = XmlResult.SelectNodes("//rs:data/z:row/z:row",ns1);
            XmlElement rowlist;
            // Issues one extra query per detail line. For example, three lines run three
            // abaprodunit_v queries, and each line gets its own rs:data child that holds that
            // part's unit rows.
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
               // The rs:data node belongs to xmltmp, so it is imported into XmlResult first; a
               // node from another document cannot be appended directly.
               rowlist.AppendChild(impNode);					 
            }

            return 	XmlResult.InnerXml;          
         }
         catch
         {
            return 	"error";
         }
      }
      #endregion

      #region 保存报工单登
		/// <summary>
		/// 保存报工单登
		/// </summary>
        /// <param name="lDom">XMLDOCUMENT</param>
        /// <param name="DBStr">DBStr是数据库连接字符</param>
		/// <returns>"ok:" + 报工单号 或者是错误原因</returns>
		public static string SaveItem(System.Xml.XmlDocument lDom,string DBStr)
		{ 
			string toolinno="",vendno="";
			// Every return path overwrites this value with "ok:" plus the number, an error code,
			// or an exception message.
			string returnmsg = "ERROR";
			// isflow is set to the negation of IsNoByFlow. For edits and deletes, a false value
			// means the earlier posting is reversed first. After the writes, it chooses between
			// auto-confirming the document and raising an alert.
			bool isflow=false;
			bool isdelete=false;
		    // Doubles every single quote in the whole document and reloads it. Each attribute read
		    // afterwards can then sit inside the quoted SQL literals built below; for example, a'b
		    // is read as a''b.
		    System.Text.StringBuilder xmlBuilder = new System.Text.StringBuilder(lDom.InnerXml);
		    xmlBuilder=xmlBuilder.Replace("'", "''"); 
		    lDom.LoadXml(xmlBuilder.ToString());
  	        // Every write below, and the FlowConfirm calls, run on this command. Each early return
  	        // calls SqlRollback on it, and the success path calls SqlCommit on it.
  	        SqlCommand myCommand = SqlHelper.GetTranCommand1(DBStr);
			System.Xml.XmlNamespaceManager ns1 = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);

           	
           // The first z:row in document order is the header; detail rows are nested inside it.
           XmlElement rowlist = (XmlElement)lDom.SelectSingleNode("//z:row",ns1);
			try
			{
			  myCommand.CommandType = CommandType.Text;
        myCommand.CommandText = "select getQtyOverSto from asycomppara2";
        bool getQtyOverSto=Convert.ToBoolean(myCommand.ExecuteScalar());
        //是否启用调度货到配料检料
        myCommand.CommandText = "select getpdmatsel from asycomppara2";
        bool getpdmatsel=Convert.ToBoolean(myCommand.ExecuteScalar());
         // An empty vendor is replaced with the literal "ZZZZ" before any SQL runs. Detail rows
         // get the same treatment inside the loop.
         if(rowlist.GetAttribute("vendno").Trim() == "")
         {
            rowlist.SetAttribute("vendno","ZZZZ");
         }

         // Runs for every editmode except delete. The datediff test is <=0, so any asttotstofh row
         // dated on or after the document's day, compared on the first 10 characters of dodt,
         // blocks the save with "er:01" after a rollback.
         if(rowlist.GetAttribute("editmode") != "3")
		 {
             //报工单日期与料帐日期比较
             myCommand.CommandText = "select top 1 dodt from asttotstofh where datediff(day,dodt,'" + TypeCheck.SubString(rowlist.GetAttribute("dodt"),0,10) + "')<=0 order by dodt desc";
             if(myCommand.ExecuteScalar() != null)
             {
                 returnmsg = "er:01";
                 SqlHelper.SqlRollback(myCommand);
                 return returnmsg;
             }
         }

			 VasySeqNo GeneralSeqNo=new VasySeqNo();
             GeneralSeqNo.setDBStr=DBStr;
		 //alert
		 VasyAlert GeneralAlert=new VasyAlert();
             GeneralAlert.setDBStr=DBStr;

				//toolinno流水号
				if (rowlist.GetAttribute("toolinno").Trim().Length==0)
				{
					DateTime dodt;
					// An unparseable or empty dodt falls back to today, and the new number is
					// generated for that date.
					if (!TypeCheck.IsDate(rowlist.GetAttribute("dodt"))) 
					{
						dodt=System.DateTime.Today;
					}
					else 
					{
						dodt=System.Convert.ToDateTime(TypeCheck.SubString(rowlist.GetAttribute("dodt"),0,10));
					}
					// The number is generated on myCommand, so it belongs to the same transaction
					// as the inserts.
					toolinno=GeneralSeqNo.NextSeqno("agttoolin",dodt,myCommand);
				}
				else
				{
             toolinno = rowlist.GetAttribute("toolinno");
				}
				vendno = rowlist.GetAttribute("vendno");
				//记录类型 1新增 2修改 3删除
            byte recordNoType = System.Convert.ToByte(rowlist.GetAttribute("editmode"));
				// A new document has no earlier posting, so the flow check runs only for edit and
				// delete.
				if(recordNoType!=1)
				{
					isflow=!DataTools.IsNoByFlow(Funcno,DBStr,"toolinno='"+toolinno+"'","agttoolinh",myCommand);
            
            }
				
				 // Any editmode other than 1, 2 or 3 writes no header but still falls through to
				 // the detail processing below.
				 switch(rowlist.GetAttribute("editmode")) 
				{
					case "1":
						myCommand.CommandText="insert agttoolinh (toolinno,refno,dodt,doby,vendno,partno,pdqty,remark,note1,createby,lasteditby) values (N'"+toolinno+"',N'"+rowlist.GetAttribute("refno")+"',N'"+TypeCheck.SubString(rowlist.GetAttribute("dodt"),0,10)+"',N'"+rowlist.GetAttribute("doby")+"',N'"+rowlist.GetAttribute("vendno")+"',N'"+rowlist.GetAttribute("partno")+"',"+Convert.ToDouble(rowlist.GetAttribute("pdqty"))+",N'"+rowlist.GetAttribute("remark")+"',N'"+rowlist.GetAttribute("note1")+"',N'"+rowlist.GetAttribute("createby")+"',N'"+rowlist.GetAttribute("lasteditby")+"')";
						myCommand.ExecuteNonQuery();
					    break;					
					
					case "2":
             // For an edit with isflow false, the earlier posting is undone with doType 0 before
             // the header changes. The re-post after the detail writes then reflects the new
             // lines.
             if(!isflow)
             {	
                returnmsg=FlowConfirm( toolinno,0,myCommand);
                if(returnmsg != "")
                {
                   SqlHelper.SqlRollback(myCommand);
                   return returnmsg;
                }
             }
						
						myCommand.CommandText="update agttoolinh set refno=N'"+rowlist.GetAttribute("refno")+"',dodt=N'"+TypeCheck.SubString(rowlist.GetAttribute("dodt"),0,10)+"',doby=N'"+rowlist.GetAttribute("doby")+"',vendno=N'"+rowlist.GetAttribute("vendno")+"',partno=N'"+rowlist.GetAttribute("partno")+"',pdqty="+Convert.ToDouble(rowlist.GetAttribute("pdqty"))+",remark=N'"+rowlist.GetAttribute("remark")+"',note1=N'"+rowlist.GetAttribute("note1")+"',lasteditby=N'"+rowlist.GetAttribute("lasteditby")+"',lasteditdt=getdate() where toolinno='"+rowlist.GetAttribute("toolinno")+"'";
						myCommand.ExecuteNonQuery();
						break;
					
					case "3":
						
             if(!isflow)
             {	
                returnmsg=FlowConfirm( toolinno,0,myCommand);
                if(returnmsg != "")
                {
                   SqlHelper.SqlRollback(myCommand);
                   return returnmsg;
                }
             }
						// Clears alerts, lines, history and then the header in one batch, so no
						// child rows are left pointing at a missing header.
						myCommand.CommandText="delete asyalert where refno='"+rowlist.GetAttribute("toolinno")+"' and funcno='GT_MANAGE_TOOLIN';delete agttoolini where toolinno='"+toolinno+"';delete agttoolinhist where toolinno='"+toolinno+"';delete agttoolinh where toolinno='"+toolinno+"'";
						myCommand.ExecuteNonQuery();
						// Logs the deleting user and the header vendor in asydellog.
						myCommand.CommandText="insert into asydellog (refno,funcno,userno,remark) values(N'"+toolinno+"','GT_MANAGE_TOOLIN',N'"+rowlist.GetAttribute("deldoby")+"',N'单身供应商:"+rowlist.GetAttribute("vendno")+"')";
						myCommand.ExecuteNonQuery();
						// Marks the delete so that detail processing and the flow step below are
						// skipped.
						isdelete=true;
						break;						 
				}	


				if(!isdelete)
				{
				// Selects the detail rows nested under the header row.
				XmlNodeList rowList = lDom.SelectNodes("//z:row/z:row",ns1);

				int sortno;
				for(int i=0;i<rowList.Count;i++)
				{
					rowlist = (XmlElement)rowList[i];
					// sortno must parse as an integer for every line, including reorder-only and
					// delete lines.
					sortno=Convert.ToInt32(rowlist.GetAttribute("sortno"));
             // dyrate is forced to "1" on every line, so any value the client sent is ignored by
             // the insert and update.
             rowlist.SetAttribute("dyrate","1");
             if(rowlist.GetAttribute("vendno").Trim() == "")
             {
                rowlist.SetAttribute("vendno","ZZZZ");
             }
					
               switch(rowlist.GetAttribute("editmode")) 
               {
                  // Editmode "0" only renumbers the line; no other column changes.
                  case "0"://重排项次
                     // Existing lines are addressed by seqno. The insert below never supplies
                     // seqno, so its value comes from the database.
                     myCommand.CommandText="update agttoolini set sortno="+sortno+" where seqno='"+rowlist.GetAttribute("seqno")+"'";
                     myCommand.ExecuteNonQuery();
                     break;
						
                  case "1":
                     myCommand.CommandText="insert agttoolini (toolinno,partno,sortno,osortno,qty,unit,unitrate,orefno,oseqno,batno,vendno,matseqno,matsortno,remark,createby,lasteditby,partdesc,sizes,ppartno,routetype,pdpartno,dyrate,sizeof,dealno,badno) values (N'"+toolinno+"',N'"+rowlist.GetAttribute("partno")+"',"+sortno+",N'"+rowlist.GetAttribute("osortno")+"',"+Convert.ToDouble(rowlist.GetAttribute("qty"))+",N'"+rowlist.GetAttribute("unit")+"',"+Convert.ToDouble(rowlist.GetAttribute("unitrate"))+",N'"+rowlist.GetAttribute("orefno")+"',N'"+rowlist.GetAttribute("oseqno")+"',N'"+rowlist.GetAttribute("batno")+"',N'"+rowlist.GetAttribute("vendno")+"',N'"+rowlist.GetAttribute("matseqno")+"',N'"+rowlist.GetAttribute("matsortno")+"',N'"+rowlist.GetAttribute("remark")+"',N'"+rowlist.GetAttribute("createby")+"',N'"+rowlist.GetAttribute("lasteditby")+"',N'"+rowlist.GetAttribute("partdesc")+"',N'"+rowlist.GetAttribute("sizes")+"',N'"+rowlist.GetAttribute("ppartno")+"',N'"+rowlist.GetAttribute("routetype")+"',N'"+rowlist.GetAttribute("pdpartno")+"',"+Convert.ToDouble(rowlist.GetAttribute("dyrate"))+",N'"+rowlist.GetAttribute("sizeof")+"',"+Convert.ToDouble(rowlist.GetAttribute("dealno"))+",N'"+rowlist.GetAttribute("badno")+"')";
						         myCommand.ExecuteNonQuery();
						         break;
						
					   case "2":
						        myCommand.CommandText="update agttoolini set partno=N'"+rowlist.GetAttribute("partno")+"',sortno="+sortno+",osortno="+Convert.ToDouble(rowlist.GetAttribute("osortno"))+",qty="+Convert.ToDouble(rowlist.GetAttribute("qty"))+",unit=N'"+rowlist.GetAttribute("unit")+"',unitrate="+Convert.ToDouble(rowlist.GetAttribute("unitrate"))+",orefno=N'"+rowlist.GetAttribute("orefno")+"',oseqno=N'"+rowlist.GetAttribute("oseqno")+"',batno=N'"+rowlist.GetAttribute("batno")+"',vendno=N'"+rowlist.GetAttribute("vendno")+"',matseqno=N'"+rowlist.GetAttribute("matseqno")+"',matsortno=N'"+rowlist.GetAttribute("matsortno")+"',remark=N'"+rowlist.GetAttribute("remark")+"',createby=N'"+rowlist.GetAttribute("createby")+"',lasteditby=N'"+rowlist.GetAttribute("lasteditby")+"',partdesc=N'"+rowlist.GetAttribute("partdesc")+"',sizes=N'"+rowlist.GetAttribute("sizes")+"',ppartno=N'"+rowlist.GetAttribute("ppartno")+"',routetype=N'"+rowlist.GetAttribute("routetype")+"',pdpartno=N'"+rowlist.GetAttribute("pdpartno")+"',dyrate="+Convert.ToDouble(rowlist.GetAttribute("dyrate"))+",sizeof=N'"+rowlist.GetAttribute("sizeof")+"',dealno="+Convert.ToDouble(rowlist.GetAttribute("dealno"))+",badno=N'"+rowlist.GetAttribute("badno")+"' where seqno='"+rowlist.GetAttribute("seqno")+"'";
						        myCommand.ExecuteNonQuery();
						        break;
						
					  case "3":
						        myCommand.CommandText="delete agttoolini where seqno='"+rowlist.GetAttribute("seqno")+"'";
						        myCommand.ExecuteNonQuery();
						        break;
			       }
				}
				// The loop reused rowlist, so it is pointed back at the header. The alert inserts
				// read createby and lasteditby from the header.
				rowlist = (XmlElement)lDom.SelectSingleNode("//z:row",ns1);

				// Only new (1) and edited (2) documents reach the confirm-or-alert step. A delete
				// never gets here, and other values do nothing.
				switch (recordNoType) 
				{
					case 1://新增
						// IsNoByFlow is evaluated again after the writes, so it sees the new
						// header and lines.
						isflow=!DataTools.IsNoByFlow( Funcno,DBStr,"toolinno='"+toolinno+"'","agttoolinh",myCommand);
						if(!isflow)//自动签核条件符合
						{
							// dook is set before FlowConfirm runs with doType 1. If FlowConfirm
							// returns an error, both the flag and any quantity changes roll back
							// together.
							myCommand.CommandText="update agttoolinh set dook=1 where toolinno='"+toolinno+"'";
							myCommand.ExecuteNonQuery();
							returnmsg=FlowConfirm(toolinno,1,myCommand);
							if(returnmsg != "")
							{
								SqlHelper.SqlRollback(myCommand);
								return returnmsg;
							}
						}
						else
						{
						// Deleting first and then inserting leaves this path with at most one
						// alert row for this function code and document.
						myCommand.CommandText="delete asyalert where funcno='GT_MANAGE_TOOLIN' and refno='"+toolinno+"'";						
						myCommand.ExecuteNonQuery();
						
						// dotype comes from GeneralAlert.GetNextFlow, called on the same command.
						myCommand.CommandText="insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"+toolinno+"','GT_MANAGE_TOOLIN','toolinno','"+GeneralAlert.GetNextFlow(myCommand,Funcno,"m")+"',N'"+rowlist.GetAttribute("createby")+"',N'"+rowlist.GetAttribute("createby")+"',N'"+ERPConfig.GetString("addno")+"')";
						myCommand.ExecuteNonQuery();	
						}
						break;
					

					case 2:
						isflow=!DataTools.IsNoByFlow( Funcno,DBStr,"toolinno='"+toolinno+"'","agttoolinh",myCommand);
						if(!isflow)//自动签核条件符合
						{
							// An edit that now auto-confirms also drops any pending alert, in the
							// same batch that sets dook.
							myCommand.CommandText="delete asyalert where funcno='GT_MANAGE_TOOLIN' and refno='"+toolinno+"';update agttoolinh set dook=1 where toolinno='"+toolinno+"'";
							myCommand.ExecuteNonQuery();
							returnmsg=FlowConfirm(toolinno,1,myCommand);
							if(returnmsg != "")
							{
								SqlHelper.SqlRollback(myCommand);
								return returnmsg;
							}
						}
						else
						{
						myCommand.CommandText="delete asyalert where funcno='GT_MANAGE_TOOLIN' and refno='"+toolinno+"'";						
						myCommand.ExecuteNonQuery();
						
						// The remark joins the editor's user number with the configured "modifyno"
						// text.
						myCommand.CommandText="insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"+toolinno+"','GT_MANAGE_TOOLIN','toolinno','"+GeneralAlert.GetNextFlow(myCommand,Funcno,"m")+"',N'"+rowlist.GetAttribute("createby")+"',N'"+rowlist.GetAttribute("createby")+"',N'"+rowlist.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno")+"')";
						myCommand.ExecuteNonQuery();	
						}
						break;
				}
				}

				// The commit happens before VasyDoFlow. DoWithFlow is given DBStr rather than
				// myCommand, so it does not run inside this transaction.
				SqlHelper.SqlCommit(myCommand);	
				VasyDoFlow GeneralDo=new VasyDoFlow(Funcno,DBStr,"agttoolinh","toolinno",toolinno,"m",recordNoType.ToString());
				GeneralDo.DoWithFlow();
				returnmsg = "ok:" + toolinno;
					}
					 catch (Exception ErrMsg)
					{
						// Error messages are mapped by case-sensitive substring, checked in order:
						// "datetime" gives "20", then "column name" gives "30", then "float" gives
						// "40". Any other message is returned as is.
						SqlHelper.SqlRollback(myCommand);
						
						string msg=ErrMsg.Message;
						if (msg.IndexOf("datetime")!=-1) 
						{
							returnmsg="20";
						}
						else 
						{
							if (msg.IndexOf("column name")!=-1) 
							{
								returnmsg="30";
							}
							else 
							{
								if (msg.IndexOf("float")!=-1) 
								{
									returnmsg="40";
								}
								else 
								{
									returnmsg=msg;
								}
							}
							 
						}

					}
				  return returnmsg;
			
			
		}
		#endregion


        #region 根据报工单更新库存
        /// <summary>
        /// 根据报工单更新库存
        /// </summary>
        /// <param name="toolinno">报工单号</param>
        /// <param name="doType">0扣减 其它反扣</param>
        /// <param name="command">事务中的SqlCommand</param>
        /// <returns>空字符串表示成功，否则为错误代码</returns>
        public static string FlowConfirm(string toolinno, byte doType, SqlCommand command)
        {
            // Moves quantities for every line of a document in astxlstore, keyed by partno,
            // ppartno and vendor, and adjusts astinstore totals. Direction depends on doType: 0
            // adds qty at the header vendor and subtracts it at the line vendor, after a stock
            // check. Any other value does the opposite with no check. It works on the caller's
            // command, inside the caller's transaction, and returns "" on success.
            XmlDocument lDom = new XmlDocument();
            XmlNamespaceManager ns;
            XmlNodeList rowList;
            DataSet ds = null;
            string sql, Strvendno = "", Strstoretpno = "", Strpstoretpno = "";
            object getqty = null;
            string strret;
            double getdoqty = 0;

            Hashtable htDotLength;

            SqlDataReader Sdr;
            SqlDataAdapter dataAdapter;

            try
            {
                // The stqtydotlen entry sets the precision of the stock-shortfall threshold below.
                htDotLength = VasyCompanyPara.GetDotLength(command);
                //找库位
                command.CommandText = "select a.vendno,b.storetype,c.pstoretpno from agttoolinh a left outer join aacvend b on a.vendno=b.vendno left outer join aststoretype c on b.storetype=c.storetpno where a.toolinno='" + toolinno + "'";
                // Reads the header vendor together with its store type and parent store type. Null
                // types stay "". If no header exists, Strvendno stays "".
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
                // The reader must be closed before the same command runs anything else.
                Sdr.Close();
                Sdr = null;

                // Quantities are converted to base units here. For example, qty 2 with unitrate 12
                // gives 24, and every later update uses that figure.
                sql = "select qty=a.qty*a.unitrate,a.partno,a.ppartno,a.sortno,a.vendno,a.routetype,b.storetype,c.pstoretpno as pstoretype,a.pdpartno,a.dyrate from agttoolini a left outer join aacvend b on a.vendno=b.vendno left outer join aststoretype c on b.storetype=c.storetpno where a.toolinno='" + toolinno + "'";
                command.CommandText = sql;
               
                ds = new DataSet();
                dataAdapter = new SqlDataAdapter(command);
                dataAdapter.Fill(ds);
                lDom.LoadXml(ConvertXml.NodesToAttributes2(ds));
                ds.Dispose();
                ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                rowList = lDom.SelectNodes("//z:row", ns);

                //更新  astxlstore
                if (doType == 0)
                {
                    for (int i = 0; i < rowList.Count; i++)
                    {

                        XmlElement xeroute = (XmlElement)rowList[i];
                        // The command is reused for each line, so its parameters are rebuilt every
                        // time. @hvendno is always the header vendor and @vendno is the line's
                        // vendor.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@partno", xeroute.GetAttribute("partno"));
                        command.Parameters.AddWithValue("@ppartno", xeroute.GetAttribute("ppartno"));
                        command.Parameters.AddWithValue("@vendno", xeroute.GetAttribute("vendno"));
                        command.Parameters.AddWithValue("@hvendno", Strvendno);
                        // A line with a non-empty routetype checks stock under its own ppartno; an
                        // empty routetype checks the ppartno '' bucket.
                        if (xeroute.GetAttribute("routetype").Trim() != "")
                        {
                            command.CommandText = "select qty  from astxlstore where partno=@partno and ppartno=@ppartno and vendno=@vendno";
                        
                        }
                        else
                        {
                            command.CommandText = "select qty  from astxlstore where partno=@partno and ppartno='' and vendno=@vendno";
                        }
                        getqty = command.ExecuteScalar();
                        // A missing stock row counts as 0, so any positive line quantity fails the
                        // check that follows.
                        if (getqty == null)
                        {
                            getdoqty = 0;
                        }
                        else
                        {
                            getdoqty = Convert.ToDouble(getqty);

                        }
                        // Fails when the line vendor's stock minus the line qty falls below the
                        // PrecisionFormat threshold.
                        if (getdoqty - Convert.ToDouble(xeroute.GetAttribute("qty")) < TypeCheck.PrecisionFormat("1", Convert.ToByte(htDotLength["stqtydotlen"])))
                        {
                            // The line's sortno is appended to the code, so sortno 3 gives
                            // "er:213". Updates already made for earlier lines stay until the
                            // caller rolls back.
                            strret = "er:21" + xeroute.GetAttribute("sortno");
                            return strret;
                        }

                        //如果是线路类型,扣原材料,加半成品
                        if ((xeroute.GetAttribute("routetype").Trim() == "$") || (xeroute.GetAttribute("routetype").Trim() == "#"))
                        {


                            //扣原材料
                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno=@ppartno and vendno=@hvendno";
                            // The key row is inserted when absent so that the update always has a
                            // target. The insert sets only key columns and leaves qty to the
                            // column default.
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno,ppartno) values(@hvendno,@partno,@ppartno)";
                                command.ExecuteNonQuery();
                            }

                            //如果是型态线路.扣半成品库存，加成品库存
                            command.CommandText = "update astxlstore set qty=qty+(" + Double.Parse(xeroute.GetAttribute("qty")) + ") where partno=@partno and ppartno=@ppartno and vendno=@hvendno";
                            command.ExecuteNonQuery();


                            //加半成品库存
                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno=@ppartno and vendno=@vendno";
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno,ppartno)values(@vendno,@partno,@ppartno)";
                                command.ExecuteNonQuery();
                            }
                            command.CommandText = "update astxlstore set qty=qty-(" + Double.Parse(xeroute.GetAttribute("qty")) + ") where partno=@partno and ppartno=@ppartno and vendno=@vendno";
                            command.ExecuteNonQuery();


                        }
                        else
                        {
                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno='' and vendno=@hvendno";
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno)values(@hvendno,@partno)";

                                command.ExecuteNonQuery();
                            }
                            command.CommandText = "update astxlstore set qty=qty+(" + Double.Parse(xeroute.GetAttribute("qty")) + ") where partno=@partno and ppartno='' and vendno=@hvendno";
                            command.ExecuteNonQuery();

                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno='' and vendno=@vendno";
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno,ppartno)values(@vendno,@partno,'')";
                                command.ExecuteNonQuery();
                            }
                            command.CommandText = "update astxlstore set qty=qty-(" + Double.Parse(xeroute.GetAttribute("qty")) + ") where partno=@partno and ppartno='' and vendno=@vendno";
                            command.ExecuteNonQuery();

                        }
                        //更新料帐用料量
                        //修正 进仓单 考量时 如果是本仓则不考量

                        if (Strstoretpno == "2" || Strpstoretpno == "2")
                            if ((xeroute.GetAttribute("storetype").Trim() != "2") && (xeroute.GetAttribute("pstoretype").Trim() != "2"))
                            {
                                command.CommandText = "update astinstore set goodqty=goodqty+(" + Double.Parse(xeroute.GetAttribute("qty")) + "),onpdqty=onpdqty-(" + Double.Parse(xeroute.GetAttribute("qty")) + "),netqty=netqty+(" + Double.Parse(xeroute.GetAttribute("qty")) + "),lasteditdt=getdate() where partno=@partno";

                                command.ExecuteNonQuery();
                            }

                        //是否外仓OUT
                        if ((Strstoretpno != "2") && (Strpstoretpno != "2"))
                            if ((xeroute.GetAttribute("storetype").Trim() == "2") || (xeroute.GetAttribute("pstoretype").Trim() == "2"))
                            {
                                command.CommandText = "update astinstore set goodqty=goodqty-(" + Double.Parse(xeroute.GetAttribute("qty")) + "),onpdqty=onpdqty+(" + Double.Parse(xeroute.GetAttribute("qty")) + "),netqty=netqty-(" + Double.Parse(xeroute.GetAttribute("qty")) + "),lasteditdt=getdate() where partno=@partno";
                                command.ExecuteNonQuery();
                            }
                    }
                }
                //反扣
                else
                {


                    // Same steps as the loop above with every sign swapped and no stock check, so
                    // a doType 0 call undoes the effect of this branch.
                    for (int i = 0; i < rowList.Count; i++)
                    {
                        XmlElement xemo = (XmlElement)rowList[i];
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@partno", xemo.GetAttribute("partno"));
                        command.Parameters.AddWithValue("@ppartno", xemo.GetAttribute("ppartno"));
                        command.Parameters.AddWithValue("@vendno", xemo.GetAttribute("vendno"));
                        command.Parameters.AddWithValue("@hvendno", Strvendno);

                        if ((xemo.GetAttribute("routetype").Trim() == "$") || (xemo.GetAttribute("routetype").Trim() == "#"))
                        {
                            //扣原材料
                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno=@ppartno and vendno=@hvendno";
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno,ppartno) values(@hvendno,@partno,@ppartno)";
                                command.ExecuteNonQuery();
                            }

                            command.CommandText = "update astxlstore set qty=qty-(" + Double.Parse(xemo.GetAttribute("qty")) + ") where partno=@partno and ppartno=@ppartno and vendno=@hvendno";
                            command.ExecuteNonQuery();

                            //如果是型态线路.加半成品库存，扣成品库存

                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno=@ppartno and vendno=@vendno";
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno,ppartno)values(@vendno,@partno,@ppartno)";
                                command.ExecuteNonQuery();
                            }

                            command.CommandText = "update astxlstore set qty=qty+(" + Double.Parse(xemo.GetAttribute("qty")) + ") where partno=@partno and ppartno=@ppartno and vendno=@vendno";
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno='' and vendno=@hvendno";
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno)values(@hvendno,@partno)";

                                command.ExecuteNonQuery();
                            }
                            command.CommandText = "update astxlstore set qty=qty-(" + Double.Parse(xemo.GetAttribute("qty")) + ") where partno=@partno and ppartno='' and vendno=@hvendno";
                            command.ExecuteNonQuery();

                            command.CommandText = "select partno from astxlstore where partno =@partno and ppartno='' and vendno=@vendno";
                            if (command.ExecuteScalar() == null)
                            {
                                command.CommandText = "insert astxlstore (vendno,partno,ppartno)values(@vendno,@partno,'')";
                                command.ExecuteNonQuery();
                            }
                            command.CommandText = "update astxlstore set qty=qty+(" + Double.Parse(xemo.GetAttribute("qty")) + ") where partno=@partno and ppartno='' and vendno=@vendno";
                            command.ExecuteNonQuery();

                        }
                        //更新料帐用料量
                        //修正 进仓单 考量时 如果是本仓则不考量

                        if (Strstoretpno == "2" || Strpstoretpno == "2")
                            if ((xemo.GetAttribute("storetype").Trim() != "2") && (xemo.GetAttribute("pstoretype").Trim() != "2"))
                            {
                                command.CommandText = "update astinstore set goodqty=goodqty-(" + Double.Parse(xemo.GetAttribute("qty")) + "),onpdqty=onpdqty+(" + Double.Parse(xemo.GetAttribute("qty")) + "),netqty=netqty-(" + Double.Parse(xemo.GetAttribute("qty")) + "),lasteditdt=getdate() where partno=@partno";
                           
                                command.ExecuteNonQuery();
                            }

                        //是否外仓IN
                        if ((Strstoretpno != "2") && (Strpstoretpno != "2"))
                            if ((xemo.GetAttribute("storetype").Trim() == "2") || (xemo.GetAttribute("pstoretype").Trim() == "2"))
                            {

                                command.CommandText = "update astinstore set goodqty=goodqty+(" + Double.Parse(xemo.GetAttribute("qty")) + "),onpdqty=onpdqty-(" + Double.Parse(xemo.GetAttribute("qty")) + "),netqty=netqty+(" + Double.Parse(xemo.GetAttribute("qty")) + "),lasteditdt=getdate() where partno=@partno";
                                command.ExecuteNonQuery();
                            }
                    }

                }
            }
            catch (Exception)
            {
                // Any failure returns "err" without detail. The caller then rolls back, which also
                // discards updates already made for earlier lines.
                strret = "err";
                return strret;
            }
            // An empty string is the only success value that callers check for.
            return "";
        }

        #endregion
        /// <summary>
        /// 取报工的回传料表
        /// </summary>
        /// <param name="lDom"></param>
        /// <param name="DBStr"></param>
        /// <returns></returns>
        public static string GetToolXML(XmlDocument lDom, string DBStr)
        {
            // XmlResult collects all output rows. DOM is reloaded for each input row.
            XmlDocument XmlResult = new XmlDocument();
            XmlDocument DOM=new XmlDocument ();            
            XmlElement lrow, rowList;
            string sSql;


            XmlNamespaceManager ns;
            XmlNodeList lrowList;

            string returnmessage;
            string strw = "", fvendno = "";

            try
            {
                ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                // Only input rows flagged selected='1' are looked up.
                lrowList = lDom.SelectNodes("//z:row[@selected='1']", ns);
                // The skeleton declares the rs and z prefixes that the XPath queries resolve, with
                // an empty rs:data to append rows into.
                XmlResult.LoadXml("<xml xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data /></xml>");
                rowList = (XmlElement)lDom.SelectSingleNode("//rs:data", ns);


                // The input's rs:data can carry an fvendno filter. When present, one clause
                // applies to every query, keeping tool rows whose shiptono is greater than or
                // equal to it.
                if (rowList.GetAttribute("fvendno") != "")
                {
                    fvendno = rowList.GetAttribute("fvendno");
                    strw = strw + " and a.shiptono>=@fvendno";
                }

                rowList = (XmlElement)XmlResult.SelectSingleNode("//rs:data", ns);

              
                for (int i = 0; i < lrowList.Count; i++)
                {
                    lrow = (XmlElement)lrowList[i];
                    sSql = "select a.*,b.partdesc as tooldesc from abaprodtool a left outer join abaproddocu_v b on a.toolno=b.partno   where a.partno=@partno and a.cpartno=@cpartno";
                    sSql += strw;
                    // @fvendno is always passed, but the SQL references it only when the filter
                    // clause was added.
                    DataSet ds = SqlHelper.ExecuteDataset(DBStr,CommandType.Text ,sSql,new SqlParameter("@partno",lrow.GetAttribute("partno")),new SqlParameter("@cpartno",lrow.GetAttribute("cpartno")),new SqlParameter("@fvendno",fvendno));
                   
                    DOM.LoadXml(ConvertXml.NodesToAttributes2(ds));
             
                    ns = ConvertXml.getNamespaceManager_rsz(DOM.NameTable);
                    // Rows are appended flat under one rs:data, not grouped per input row. For
                    // example, selected rows returning 3 and 2 tool rows give 5 z:row elements.
                    foreach (XmlNode z in DOM.SelectNodes("//z:row", ns)) rowList.AppendChild(XmlResult.ImportNode(z, true));
                }
                returnmessage = XmlResult.InnerXml;
            }
            catch (Exception ErrMsg)
            {

                // On failure the exception message is returned in place of XML, so callers must
                // tell the two apart.
                returnmessage = ErrMsg.Message;
            }
            return returnmessage;

        }
		
		
	}
}
