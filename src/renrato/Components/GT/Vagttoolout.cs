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
	/// 工具发出单 (agttoolouth/agttoolouti/agttoolouthist): the tool-issue counterpart of Vagttoolin; on
	/// confirmation the stock moves from the line store to the header store.
	/// </summary>
	public class Vagttoolout
	{
		private const string Funcno = "GT_MANAGE_TOOLOUT";
		private static readonly string[] LineCols = { "partno", "osortno", "qty", "unit", "unitrate", "orefno", "oseqno", "batno", "vendno", "matseqno", "matsortno", "remark", "createby", "lasteditby", "partdesc", "sizes", "ppartno", "routetype", "pdpartno", "dyrate", "sizeof", "dealno", "badno" };
		private const string NumCols = ",osortno,qty,unitrate,matsortno,dyrate,dealno,";

		/// <summary>表头 with the lines nested under it and each line's units under the line.</summary>
		public static string GetItem(string tooloutno, string DBStr)
		{
			try
			{
				XmlDocument doc = ConvertXml.AddChildNodes(
					SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.lname,d.vendname,c.partdesc from agttoolouth a left outer join asyuser b on a.doby=b.userno left outer join abaproddocu c on a.partno=c.partno left outer join aacvend d on a.vendno=d.vendno where tooloutno=@tooloutno", new SqlParameter("@tooloutno", tooloutno ?? "")),
					SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,coalesce(b.goodqty,0) as goodqty,coalesce(b.onpdqty,0) as onpdqty,d.vendname,c.unit as baunit,c.unitdesc as baunitdesc,c.gooddays,c.stbat,e.badreason,c.shortdesc,c.daino from agttoolouti a left outer join astinstore b on a.partno=b.partno and (a.ppartno=b.ppartno or a.routetype='') inner join abaproddocu_v c on a.partno=c.partno left outer join aacvend d on a.vendno=d.vendno left outer join ababadreason e on a.badno=e.badno where tooloutno=@tooloutno order by sortno", new SqlParameter("@tooloutno", tooloutno ?? "")));
				XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(doc.NameTable);
				foreach (XmlElement line in doc.SelectNodes("//rs:data/z:row/z:row", ns))
				{
					XmlDocument units = ConvertXml.NodesToAttributes(SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from abaprodunit_v where partno=@partno", new SqlParameter("@partno", line.GetAttribute("partno"))));
					line.AppendChild(doc.ImportNode(units.SelectSingleNode("//rs:data", ns), true));
				}
				return doc.InnerXml;
			}
			catch
			{
				return "error";
			}
		}

		/// <summary>保存工具发出单: "ok:"+tooloutno or an error code (er:01 closed period, 20/30/40, er:21+sortno, err) or message.</summary>
		public static string SaveItem(XmlDocument lDom, string DBStr)
		{
			string returnmsg;
			SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);
			XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			XmlElement head = (XmlElement)lDom.SelectSingleNode("//z:row", ns);
			try
			{
				if (head.GetAttribute("vendno").Trim() == "") head.SetAttribute("vendno", "ZZZZ");
				DateTime dodt = TypeCheck.IsDate(head.GetAttribute("dodt")) ? Convert.ToDateTime(TypeCheck.SubString(head.GetAttribute("dodt"), 0, 10)) : DateTime.Today;
				//料帐已关帐
				if (head.GetAttribute("editmode") != "3" && cmd.Scalar("select dodt from asttotstofh where dodt>=@dodt", "@dodt", dodt) != null)
				{
					SqlHelper.SqlRollback(cmd);
					return "er:01";
				}
				string tooloutno = head.GetAttribute("tooloutno").Trim().Length == 0 ? new VasySeqNo().NextSeqno("agttoolout", dodt, cmd) : head.GetAttribute("tooloutno");
				byte recordNoType = Convert.ToByte(head.GetAttribute("editmode"));
				cmd.Set("@tooloutno", tooloutno, "@funcno", Funcno);
				//已生效的单据先反扣
				if (recordNoType != 1 && DataTools.IsNoByFlow(Funcno, DBStr, "tooloutno=@tooloutno", "agttoolouth", cmd) && (returnmsg = FlowConfirm(tooloutno, 0, cmd)) != "")
				{
					SqlHelper.SqlRollback(cmd);
					return returnmsg;
				}
				cmd.Set("@refno", head.GetAttribute("refno"), "@dodt", dodt, "@doby", head.GetAttribute("doby"), "@vendno", head.GetAttribute("vendno"), "@partno", head.GetAttribute("partno"),
					"@pdqty", TypeCheck.ToDouble(head.GetAttribute("pdqty")), "@remark", head.GetAttribute("remark"), "@note1", head.GetAttribute("note1"), "@createby", head.GetAttribute("createby"), "@lasteditby", head.GetAttribute("lasteditby"));
				switch (recordNoType)
				{
					case 1:
						cmd.Exec("insert into agttoolouth (tooloutno,refno,dodt,doby,vendno,partno,pdqty,remark,note1,createby,lasteditby) values (@tooloutno,@refno,@dodt,@doby,@vendno,@partno,@pdqty,@remark,@note1,@createby,@lasteditby)");
						break;
					case 2:
						cmd.Exec("update agttoolouth set refno=@refno,dodt=@dodt,doby=@doby,vendno=@vendno,partno=@partno,pdqty=@pdqty,remark=@remark,note1=@note1,lasteditby=@lasteditby,lasteditdt=current_timestamp where tooloutno=@tooloutno");
						break;
					case 3:
						cmd.Exec("delete from asyalert where refno=@tooloutno and funcno=@funcno;delete from agttoolouti where tooloutno=@tooloutno;delete from agttoolouthist where tooloutno=@tooloutno;delete from agttoolouth where tooloutno=@tooloutno");
						cmd.Exec("insert into asydellog (refno,funcno,userno,remark) values (@tooloutno,@funcno,@deldoby,@delremark)", "@deldoby", head.GetAttribute("deldoby"), "@delremark", "单身供应商:" + head.GetAttribute("vendno"));
						break;
				}
				if (recordNoType != 3)
				{
					foreach (XmlElement line in lDom.SelectNodes("//z:row/z:row", ns))
					{
						line.SetAttribute("dyrate", "1");
						if (line.GetAttribute("vendno").Trim() == "") line.SetAttribute("vendno", "ZZZZ");
						cmd.Set("@seqno", line.GetAttribute("seqno"), "@sortno", Convert.ToInt32(line.GetAttribute("sortno")));
						foreach (string c in LineCols)
							cmd.Set("@" + c, NumCols.Contains("," + c + ",") ? (object)TypeCheck.ToDouble(line.GetAttribute(c)) : line.GetAttribute(c));
						switch (line.GetAttribute("editmode"))
						{
							case "0"://重排项次
								cmd.Exec("update agttoolouti set sortno=@sortno where seqno=@seqno");
								break;
							case "1":
								cmd.Exec("insert into agttoolouti (tooloutno,sortno," + string.Join(",", LineCols) + ") values (@tooloutno,@sortno,@" + string.Join(",@", LineCols) + ")");
								break;
							case "2":
								cmd.Exec("update agttoolouti set sortno=@sortno," + string.Join(",", Array.ConvertAll(LineCols, c => c + "=@" + c)) + " where seqno=@seqno");
								break;
							case "3":
								cmd.Exec("delete from agttoolouti where seqno=@seqno");
								break;
						}
					}
					cmd.Exec("delete from asyalert where funcno=@funcno and refno=@tooloutno");
					if (DataTools.IsNoByFlow(Funcno, DBStr, "tooloutno=@tooloutno", "agttoolouth", cmd))//自动签核条件符合
					{
						if ((returnmsg = FlowConfirm(tooloutno, 1, cmd)) != "")
						{
							SqlHelper.SqlRollback(cmd);
							return returnmsg;
						}
					}
					else
						cmd.Exec("insert into asyalert (refno,funcno,reffld,dotype,refby,refcreateby,remark) values (@tooloutno,@funcno,'tooloutno',@dotype,@createby,@createby,@alertremark)",
							"@dotype", new VasyAlert().GetNextFlow(cmd, Funcno, "m"), "@createby", head.GetAttribute("createby"),
							"@alertremark", recordNoType == 1 ? ERPConfig.GetString("addno") : head.GetAttribute("lasteditby") + ERPConfig.GetString("modifyno"));
				}
				SqlHelper.SqlCommit(cmd);
				new VasyDoFlow(Funcno, DBStr, "agttoolouth", "tooloutno", tooloutno, "m", recordNoType.ToString()).DoWithFlow();
				return "ok:" + tooloutno;
			}
			catch (Exception e)
			{
				SqlHelper.SqlRollback(cmd);
				return e.Message.IndexOf("datetime") != -1 ? "20" : e.Message.IndexOf("column name") != -1 ? "30" : e.Message.IndexOf("float") != -1 ? "40" : e.Message;
			}
		}

		/// <summary>
		/// 根据工具发出单更新库存: doType 1 moves each line's qty*unitrate from the line store to the header store
		/// (the line store must hold it, else "er:21"+sortno) and sets dook; doType 0 moves it back from a confirmed document and clears dook.
		/// "" on success, "err" on a failure.
		/// </summary>
		public static string FlowConfirm(string tooloutno, byte doType, SqlCommand command)
		{
			try
			{
				Hashtable htDotLength = VasyCompanyPara.GetDotLength(command);
				command.Set("@tooloutno", tooloutno);
				DataTable h = command.Table("select a.vendno,b.storetype,c.pstoretpno,a.dook from agttoolouth a left outer join aacvend b on a.vendno=b.vendno left outer join aststoretype c on b.storetype=c.storetpno where a.tooloutno=@tooloutno");
				if (h.Rows.Count == 0 || doType == 0 && !Convert.ToBoolean(h.Rows[0][3])) return "";  //未生效的单据无需反扣
				string hvendno = h.Rows[0][0].ToString();
				bool hout = h.Rows[0][1].ToString().Trim() == "2" || h.Rows[0][2].ToString().Trim() == "2";
				double sign = doType == 0 ? -1 : 1;
				foreach (DataRow l in command.Table("select a.qty*a.unitrate as qty,a.partno,a.ppartno,a.sortno,a.vendno,a.routetype,b.storetype,c.pstoretpno from agttoolouti a left outer join aacvend b on a.vendno=b.vendno left outer join aststoretype c on b.storetype=c.storetpno where a.tooloutno=@tooloutno").Rows)
				{
					double qty = Convert.ToDouble(l["qty"]);
					string rt = l["routetype"].ToString().Trim();
					command.Set("@partno", l["partno"].ToString(), "@ppartno", rt == "$" || rt == "#" ? l["ppartno"].ToString() : "");
					if (doType != 0 && Convert.ToDouble(command.Scalar("select qty from astxlstore where partno=@partno and ppartno=@ppartno and vendno=@vendno", "@vendno", l["vendno"].ToString()) ?? 0.0) - qty
						< TypeCheck.PrecisionFormat("1", Convert.ToByte(htDotLength["stqtydotlen"])))
						return "er:21" + l["sortno"];
					MoveStore(command, l["vendno"].ToString(), -sign * qty);
					MoveStore(command, hvendno, sign * qty);
					//料帐: 只有一方是外仓(2)时才变动
					bool lout = l["storetype"].ToString().Trim() == "2" || l["pstoretpno"].ToString().Trim() == "2";
					if (hout != lout)
						command.Exec("update astinstore set goodqty=goodqty+@outqty,onpdqty=onpdqty-@outqty,netqty=netqty+@outqty,lasteditdt=current_timestamp where partno=@partno", "@outqty", (hout ? sign : -sign) * qty);
				}
				command.Exec("update agttoolouth set dook=@dook where tooloutno=@tooloutno", "@dook", doType != 0);
				return "";
			}
			catch (Exception)
			{
				return "err";
			}
		}

		private static void MoveStore(SqlCommand command, string vendno, double qty)
		{
			if (command.Scalar("select partno from astxlstore where partno=@partno and ppartno=@ppartno and vendno=@vendno", "@vendno", vendno) == null)
				command.Exec("insert into astxlstore (vendno,partno,ppartno) values (@vendno,@partno,@ppartno)");
			command.Exec("update astxlstore set qty=qty+@addqty where partno=@partno and ppartno=@ppartno and vendno=@vendno", "@addqty", qty);
		}

		/// <summary>取工具: the tools (abaprodtool, tooldesc) of every selected row (partno, cpartno) of the posted document, from vendor rs:data@fvendno on.</summary>
		public static string GetToolXML(XmlDocument lDom, string DBStr)
		{
			try
			{
				XmlDocument result = ConvertXml.NodesToAttributes(new DataSet());
				XmlNode data = result.DocumentElement.FirstChild;
				XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				string fvendno = ((XmlElement)lDom.SelectSingleNode("//rs:data", ns)).GetAttribute("fvendno");
				foreach (XmlElement r in lDom.SelectNodes("//z:row[@selected='1']", ns))
					foreach (XmlNode tool in ConvertXml.NodesToAttributes(SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.partdesc as tooldesc from abaprodtool a left outer join abaproddocu_v b on a.toolno=b.partno where a.partno=@partno and a.cpartno=@cpartno" + (fvendno != "" ? " and a.shiptono>=@fvendno" : ""),
						new SqlParameter("@partno", r.GetAttribute("partno")), new SqlParameter("@cpartno", r.GetAttribute("cpartno")), new SqlParameter("@fvendno", fvendno))).DocumentElement.FirstChild.ChildNodes)
						data.AppendChild(result.ImportNode(tool, true));
				return result.InnerXml;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}
	}
}
