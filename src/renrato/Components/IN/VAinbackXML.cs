using System;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;

namespace renrato.Components.IN
{
	/// <summary>Return documents of the IN module (ainbackh/ainbacki).</summary>
	public static class VAinbackXML
	{
		private const string Funcno = "IN_MANAGE_AINBACK";

		/// <summary>
		/// Saves a posted document (header //rs:data/z:row, lines //z:row/z:row) as a new return document of
		/// type para[0] dated today, the source number and line seqnos as references. Returns "ok:"+inbackno
		/// or the error message.
		/// </summary>
		public static string SaveItem(string DBStr, XmlDocument lDom, string[] para)
		{
			XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			XmlElement head = (XmlElement)lDom.SelectSingleNode("//rs:data/z:row", ns);
			SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);
			try
			{
				string inbackno = new VasySeqNo().NextSeqno("inbackno", DateTime.Today, cmd);
				string orefno = head.GetAttribute("getbackno");
				cmd.Exec("insert into ainbackh (inbackno,backtype,refno,dodt,vendno,doby,remark,createby,lasteditby) values (@inbackno,@backtype,@refno,@dodt,@vendno,@doby,@remark,@createby,@lasteditby)",
					"@inbackno", inbackno, "@backtype", para[0], "@refno", orefno, "@dodt", DateTime.Today, "@vendno", head.GetAttribute("vendno"),
					"@doby", head.GetAttribute("doby"), "@remark", head.GetAttribute("remark"), "@createby", head.GetAttribute("lasteditby"), "@lasteditby", head.GetAttribute("lasteditby"));
				int sortno = 0;
				foreach (XmlElement l in lDom.SelectNodes("//z:row/z:row", ns))
					cmd.Exec("insert into ainbacki (inbackno,sortno,partno,qty,unit,unitrate,vendno,orefno,oseqno) values (@inbackno,@sortno,@partno,@qty,@unit,@unitrate,@lvendno,@refno,@oseqno)",
						"@sortno", ++sortno, "@partno", l.GetAttribute("partno"), "@qty", TypeCheck.ToDouble(l.GetAttribute("qty")), "@unit", l.GetAttribute("unit"),
						"@unitrate", TypeCheck.ToDouble(l.GetAttribute("unitrate")), "@lvendno", l.GetAttribute("vendno"), "@oseqno", l.GetAttribute("seqno"));
				if (DataTools.IsNoByFlow(Funcno, DBStr, "inbackno=@inbackno", "ainbackh", cmd))
					cmd.Exec("update ainbackh set dook=1 where inbackno=@inbackno");
				else
					cmd.Exec("insert into asyalert (refno,funcno,reffld,dotype,refby,refcreateby,remark) values (@inbackno,@funcno,'inbackno',@dotype,@createby,@createby,@addno)",
						"@funcno", Funcno, "@dotype", new VasyAlert().GetNextFlow(cmd, Funcno, "m"), "@addno", ERPConfig.GetString("addno"));
				SqlHelper.SqlCommit(cmd);
				return "ok:" + inbackno;
			}
			catch (Exception e)
			{
				SqlHelper.SqlRollback(cmd);
				return e.Message;
			}
		}
	}
}
