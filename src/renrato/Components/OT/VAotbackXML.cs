using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.OT
{
	/// <summary>Batch picks (aotbackibat) of the OT send-for-repair documents (aotbackh/aotbacki), same protocol as VAgtgetback.</summary>
	public static class VAotbackXML
	{
		private const string Source = " left outer join ainstoi d on b.stseqno=convert(varchar(38),d.seqno) left outer join apiprodi e on b.stseqno=convert(varchar(38),e.seqno)";

		/// <summary>
		/// SEARCH@KEYFIELD="True": the picks of document KEYFIELDVALUE; otherwise the picks of line seqno of part
		/// KEYFIELDVALUE, or, when it has none, the part's batches in stock proposed first-expiring first for qty.
		/// </summary>
		public static string GetbatItem(XmlDocument lDom1, string DBStr)
		{
			try
			{
				XmlElement s = (XmlElement)lDom1.SelectSingleNode("//SEARCH");
				if (s.GetAttribute("KEYFIELDVALUE").Trim().Length == 0) return "nokey";
				double qty = TypeCheck.ToDouble(s.GetAttribute("qty")), unitrate = TypeCheck.ToDouble(s.GetAttribute("unitrate"));
				SqlParameter[] p = {
					new SqlParameter("@keyvalue", s.GetAttribute("KEYFIELDVALUE")), new SqlParameter("@seqno", s.GetAttribute("seqno")),
					new SqlParameter("@qty", qty), new SqlParameter("@unitrate", unitrate),
					new SqlParameter("@fstbatno", s.GetAttribute("fstbatno")), new SqlParameter("@tstbatno", s.GetAttribute("tstbatno")),
					new SqlParameter("@fgooddt", s.GetAttribute("fgooddt")), new SqlParameter("@tgooddt", s.GetAttribute("tgooddt")) };
				if (s.GetAttribute("KEYFIELD") == "True")
					return ConvertXml.AddChildNodes2(Query(DBStr, "select otbackno from aotbackh where otbackno=@keyvalue", p),
						Query(DBStr, "select a.*,b.partno,b.stbatno,b.gooddt,c.qty,a.sendqty/c.unitrate as bqty,b.retqty/c.unitrate as stqty,c.unitrate as bunitrate,coalesce(d.orefno,e.orefno) as orefno,coalesce(d.instono,e.pdno) as inno,coalesce(d.sendqty,e.sendqty)/c.unitrate as instqty"
							+ " from aotbackibat a inner join astxlbat b on a.stseqno=b.stseqno inner join aotbacki c on a.seqno=convert(varchar(38),c.seqno)" + Source + " where c.otbackno=@keyvalue order by c.sortno,b.gooddt", p));

				DataSet part = Query(DBStr, "select partno from abaproddocu where partno=@keyvalue", p);
				DataSet picks = Query(DBStr, "select a.*,b.partno,b.stbatno,b.gooddt,@qty as qty,a.sendqty/@unitrate as bqty,b.retqty/@unitrate as stqty,@unitrate as bunitrate,coalesce(d.orefno,e.orefno) as orefno,coalesce(d.instono,e.pdno) as inno,coalesce(d.sendqty,e.sendqty)/@unitrate as instqty"
					+ " from aotbackibat a inner join astxlbat b on a.stseqno=b.stseqno" + Source + " where b.partno=@keyvalue and a.seqno=@seqno order by b.gooddt", p);
				if (picks.Tables[0].Rows.Count > 0) return ConvertXml.AddChildNodes2(part, picks);

				XmlDocument doc = ConvertXml.AddChildNodes(part, Query(DBStr, "select @seqno as seqno,b.stseqno,b.vendno,b.partno,b.stbatno,b.gooddt,@qty as qty,b.retqty/@unitrate as stqty,@unitrate as bunitrate,coalesce(d.orefno,e.orefno) as orefno,coalesce(d.instono,e.pdno) as inno,coalesce(d.sendqty,e.sendqty)/@unitrate as instqty"
					+ " from astxlbat b inner join abaproddocu f on b.partno=f.partno" + Source + " where f.stbat=1 and b.partno=@keyvalue and b.retqty>0 and (b.stbatno>=@fstbatno or @fstbatno='') and (b.stbatno<=@tstbatno or @tstbatno='')"
					+ " and (b.gooddt>=@fgooddt or @fgooddt='') and (b.gooddt<=@tgooddt or @tgooddt='') order by b.gooddt", p));
				string today = DateTime.Today.ToString("yyyy-MM-dd");
				foreach (XmlElement r in doc.SelectNodes("//z:row/z:row", ConvertXml.getNamespaceManager_rsz(doc.NameTable)))
				{
					// 未过期的批次按效期先后分配, 过期的不分配
					double bqty = TypeCheck.SubString(r.GetAttribute("gooddt"), 0, 10).CompareTo(today) >= 0 ? Math.Min(qty, TypeCheck.ToDouble(r.GetAttribute("stqty"))) : 0;
					qty -= bqty;
					r.SetAttribute("bqty", bqty.ToString(System.Globalization.CultureInfo.InvariantCulture));
					r.SetAttribute("otbackno", "");
					r.SetAttribute("today", today);
				}
				return doc.InnerXml;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		private static DataSet Query(string DBStr, string sql, SqlParameter[] p)
		{
			SqlParameter[] copy = new SqlParameter[p.Length];
			for (int i = 0; i < p.Length; i++) copy[i] = new SqlParameter(p[i].ParameterName, p[i].Value);
			return SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sql, copy);
		}

		/// <summary>Rows //z:row/z:row: editmode 1 insert, 2 update, 3 delete (key seqno, stseqno, vendno; sendqty=bqty*bunitrate). "True"/"False".</summary>
		public static string SavebatItem(XmlDocument lDom, string DBStr)
		{
			SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);
			try
			{
				foreach (XmlElement r in lDom.SelectNodes("//z:row/z:row", ConvertXml.getNamespaceManager_rsz(lDom.NameTable)))
				{
					cmd.Set("@seqno", r.GetAttribute("seqno"), "@stseqno", r.GetAttribute("stseqno"), "@vendno", r.GetAttribute("vendno"),
						"@sendqty", TypeCheck.ToDouble(r.GetAttribute("bqty")) * TypeCheck.ToDouble(r.GetAttribute("bunitrate")),
						"@createby", r.GetAttribute("createby"), "@lasteditby", r.GetAttribute("lasteditby"));
					switch (r.GetAttribute("editmode"))
					{
						case "1": cmd.Exec("insert into aotbackibat (seqno,stseqno,vendno,sendqty,createby,lasteditby) values (@seqno,@stseqno,@vendno,@sendqty,@createby,@lasteditby)"); break;
						case "2": cmd.Exec("update aotbackibat set sendqty=@sendqty,lasteditby=@lasteditby,lasteditdt=current_timestamp where seqno=@seqno and stseqno=@stseqno and vendno=@vendno"); break;
						case "3": cmd.Exec("delete from aotbackibat where seqno=@seqno and stseqno=@stseqno and vendno=@vendno"); break;
					}
				}
				SqlHelper.SqlCommit(cmd);
				return "True";
			}
			catch (Exception)
			{
				SqlHelper.SqlRollback(cmd);
				return "False";
			}
		}
	}
}
