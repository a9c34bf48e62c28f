/*
 * Reads and saves batch picks in aotbackibat for the lines of aotbackh/aotbacki documents.
 * GetbatItem answers a SEARCH request by document number or by part and line, returning a root row
 * whose children are the stored picks from apiprodi and then ainstoi. When a part search finds no
 * stored picks, it proposes new ones by earliest gooddt. SavebatItem writes the edited child rows
 * back by edit mode in one transaction and reports "True" or "False".
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using System.Data;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.OT
{
	/// <summary>Batch picks (aotbackibat) of the OT send-for-repair documents (aotbackh/aotbacki), same protocol as VAgtgetback.</summary>
	public class VAotbackXML
	{
		/// <summary>
		/// A fresh array per call is needed because a SqlParameter already held by one command's
		/// collection cannot be added to another.
		/// </summary>
		private static SqlParameter[] BatParams(XmlElement lDomE) {
			return new SqlParameter[] {
				new SqlParameter("@keyvalue", lDomE.GetAttribute("KEYFIELDVALUE")),
				new SqlParameter("@seqno", lDomE.GetAttribute("seqno")),
				new SqlParameter("@qty", TypeCheck.ToDouble(lDomE.GetAttribute("qty"))),
				new SqlParameter("@unitrate", TypeCheck.ToDouble(lDomE.GetAttribute("unitrate"))),
				new SqlParameter("@fstbatno", lDomE.GetAttribute("fstbatno")),
				new SqlParameter("@tstbatno", lDomE.GetAttribute("tstbatno")),
				new SqlParameter("@fgooddt", lDomE.GetAttribute("fgooddt")),
				new SqlParameter("@tgooddt", lDomE.GetAttribute("tgooddt"))
			};
		}

		//bat頁面顯示方式: 先成品入庫(apiprodi), 再入庫單(ainstoi)
		public static string GetbatItem(XmlDocument lDom1, string DBStr) {
			XmlDocument lDom = new XmlDocument();
			XmlNamespaceManager nsmgr;
			XmlNodeList rows;
			XmlElement lDomE, rowss, rows_o;
			DataSet objDataSet;
			string[] source = { "apiprodi", "ainstoi" }, inno = { "pdno", "instono" };
			double stqty, bqty;
			try {
				nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
				lDomE = (XmlElement)lDom1.SelectSingleNode("//SEARCH", nsmgr);
				if (lDomE.GetAttribute("KEYFIELDVALUE").Trim().Length == 0) {
					return "nokey";
				}
				// KEYFIELD "True" treats the key as an otbackno, anything else as a partno; the
				// first matching row becomes rows_o, the parent of every row returned.
				if (lDomE.GetAttribute("KEYFIELD") == "True") {
					objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select otbackno from aotbackh where otbackno=@keyvalue", BatParams(lDomE));
				}
				else {
					objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select partno from abaproddocu where partno=@keyvalue", BatParams(lDomE));
				}
				lDom.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
				nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				rows_o = (XmlElement)lDom.SelectSingleNode("//z:row", nsmgr);

				for (int k = 0; k < source.Length; k++) {
					if (lDomE.GetAttribute("KEYFIELD") == "True") {
						// Stored picks are joined to their batch, line and source row through
						// stseqno; bqty and stqty are divided by the line's unitrate, e.g. sendqty
						// 48 at unitrate 12 gives bqty 4.
						objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,c.qty,bqty=a.sendqty/c.unitrate,stqty=b.retqty/c.unitrate,bunitrate=c.unitrate,d.orefno,inno=d." + inno[k] + ",instqty=d.sendqty/c.unitrate from aotbackibat a inner join astxlbat b on a.stseqno=b.stseqno inner join aotbacki c on a.seqno=convert(varchar(38),c.seqno) inner join " + source[k] + " d on a.stseqno=convert(varchar(38),d.seqno) where c.otbackno=@keyvalue order by c.sortno,b.gooddt", BatParams(lDomE));
					}
					else {
						// A part search limits the picks to line @seqno and divides by the posted
						// unitrate instead of the stored one.
						objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.*,b.partno,b.stbatno,b.vendno,b.gooddt,qty=@qty,bqty=a.sendqty/@unitrate,stqty=b.retqty/@unitrate,bunitrate=@unitrate,d.orefno,inno=d." + inno[k] + ",instqty=d.sendqty/@unitrate from aotbackibat a inner join astxlbat b on a.stseqno=b.stseqno inner join " + source[k] + " d on a.stseqno=convert(varchar(38),d.seqno) where b.partno=@keyvalue and a.seqno=@seqno order by b.gooddt", BatParams(lDomE));
					}
					// lDom1 is reused as scratch for each result, replacing the request; the
					// SEARCH values are read afterwards only through lDomE, taken before.
					lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
					nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
					rows = lDom1.SelectNodes("//z:row", nsmgr);
					for (int i = 0; i < rows.Count; i++) {
						rows_o.AppendChild(lDom.ImportNode(rows[i], true));
					}
				}

				nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
				rows = lDom.SelectNodes("//z:row/z:row", nsmgr);
				// The proposal runs only for a part search with no stored picks, so saved picks
				// are never replaced here.
				if (rows.Count == 0 && lDomE.GetAttribute("KEYFIELD") != "True") {
					#region bat流水號，先進行的先出庫, 過期的不分配
					stqty = TypeCheck.ToDouble(lDomE.GetAttribute("qty"));
					for (int k = 0; k < source.Length; k++) {
						// Candidates are batches of this part with stbat=1 and retqty above 0; an
						// empty bound leaves that side of the batch or gooddt range open, and rows
						// come in gooddt order.
						objDataSet = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select seqno=@seqno,a.stseqno,a.vendno,a.partno,a.stbatno,a.gooddt,qty=@qty,stqty=a.retqty/@unitrate,bunitrate=@unitrate,b.orefno,inno=b." + inno[k] + ",instqty=b.sendqty/@unitrate,otbackno='',today=convert(varchar(10),getdate(),121) from astxlbat a inner join abaproddocu f on a.partno=f.partno inner join " + source[k] + " b on a.stseqno=convert(varchar(38),b.seqno) where f.stbat=1 and a.partno=@keyvalue and a.retqty>0"
							+ " and (a.stbatno>=@fstbatno or @fstbatno='')  and (a.stbatno<=@tstbatno or @tstbatno='')  and (a.gooddt>=@fgooddt or @fgooddt='') and (a.gooddt<=@tgooddt or @tgooddt='') order by a.gooddt", BatParams(lDomE));
						lDom1.LoadXml(ConvertXml.NodesToAttributes2(objDataSet));
						nsmgr = ConvertXml.getNamespaceManager_rsz(lDom1.NameTable);
						rows = lDom1.SelectNodes("//z:row", nsmgr);
						for (int l = 0; l < rows.Count; l++) {
							rowss = (XmlElement)rows[l];
							// Batches whose gooddt text sorts before today's text get 0; the rest
							// take what remains, so asking 10 from unexpired batches of 6, 8 and 5
							// gives 6, 4 and 0. The remainder carries from apiprodi to ainstoi, so
							// apiprodi batches are taken first.
							if (TypeCheck.SubString(rowss.GetAttribute("gooddt"), 0, 10).CompareTo(TypeCheck.SubString(rowss.GetAttribute("today"), 0, 10)) >= 0) {
								bqty = Math.Min(stqty, TypeCheck.ToDouble(rowss.GetAttribute("stqty")));
							}
							else {
								bqty = 0;
							}
							stqty -= bqty;
							// Written with the invariant culture so the decimal separator stays a
							// point.
							rowss.SetAttribute("bqty", bqty.ToString(System.Globalization.CultureInfo.InvariantCulture));
							rows_o.AppendChild(lDom.ImportNode(rowss, true));
						}
					}
					#endregion
				}
				// On any error the exception message is returned in place of XML.
				return lDom.InnerXml;
			}
			catch (Exception exp) {
				return exp.Message;
			}
		}

		//bat保存邏輯
		public static string SavebatItem(XmlDocument lDom, string DBStr) {
			XmlElement rows;

			SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
			command.CommandType = CommandType.Text;
			XmlNamespaceManager lNsmg = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			XmlNodeList rows_i = lDom.SelectNodes("//z:row/z:row", lNsmg);
			try {
				for (int i = 0; i < rows_i.Count; i++) {
					rows = (XmlElement)rows_i[i];
					command.Parameters.Clear();
					command.Parameters.AddWithValue("@seqno", rows.GetAttribute("seqno"));
					command.Parameters.AddWithValue("@stseqno", rows.GetAttribute("stseqno"));
					command.Parameters.AddWithValue("@vendno", rows.GetAttribute("vendno"));
					// bqty goes back to base units: bqty 4 at bunitrate 12 stores sendqty 48.
					command.Parameters.AddWithValue("@sendqty", TypeCheck.ToDouble(rows.GetAttribute("bqty")) * TypeCheck.ToDouble(rows.GetAttribute("bunitrate")));
					command.Parameters.AddWithValue("@createby", rows.GetAttribute("createby"));
					command.Parameters.AddWithValue("@lasteditby", rows.GetAttribute("lasteditby"));
					// Rows are matched on seqno, stseqno and vendno; an editmode other than 1 to 3
					// is skipped.
					switch (rows.GetAttribute("editmode")) {
						case "1":
							command.CommandText = "insert aotbackibat(seqno,stseqno,vendno,sendqty,createby,lasteditby) values(@seqno,@stseqno,@vendno,@sendqty,@createby,@lasteditby)";
							command.ExecuteNonQuery();
							break;
						case "2":
							command.CommandText = "update aotbackibat set sendqty=@sendqty,lasteditby=@lasteditby,lasteditdt=getdate() where seqno=@seqno and stseqno=@stseqno and vendno=@vendno";
							command.ExecuteNonQuery();
							break;
						case "3":
							command.CommandText = "delete aotbackibat where seqno=@seqno and stseqno=@stseqno and vendno=@vendno";
							command.ExecuteNonQuery();
							break;
					}
				}
				SqlHelper.SqlCommit(command);
				return "True";
			}
			catch (Exception) {
				// Any failure undoes every row and reports "False" without the reason.
				SqlHelper.SqlRollback(command);
				return "False";
			}
		}
	}
}
