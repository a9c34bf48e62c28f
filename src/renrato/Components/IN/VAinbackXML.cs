/*
 * Creates IN return documents: SaveItem writes a header to ainbackh and its lines to ainbacki in
 * one SqlHelper transaction, then marks the header dook=1 when DataTools.IsNoByFlow holds, or
 * otherwise queues an asyalert entry for the next flow step.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using System.Data;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.SY;
using renrato.Components.common;

namespace renrato.Components.IN
{
	/// <summary>Return documents of the IN module (ainbackh/ainbacki).</summary>
	public class VAinbackXML
	{
		/// <summary>
		/// Used for the flow lookups and also concatenated into the alert insert as its funcno
		/// literal.
		/// </summary>
		private const string Funcno = "IN_MANAGE_AINBACK";

		/// <summary>
		/// Saves a posted document (header //rs:data/z:row, lines //z:row/z:row) as a new return document of
		/// type para[0] dated today, the source number and line seqnos as references. Returns "ok:"+inbackno
		/// or the error message.
		/// </summary>
		public static string SaveItem(string DBStr, XmlDocument lDom, string[] para) {
			string inbackno = "", refno, createby;
			XmlElement rows;
			int sortno = 0;

			// The transaction opens before the try, so a connection failure reaches the caller as
			// an exception; later failures are rolled back and returned as the message text.
			SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
			command.CommandType = CommandType.Text;
			XmlNamespaceManager lNsmg = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
			rows = (XmlElement)lDom.SelectSingleNode("//rs:data/z:row", lNsmg);
			try {
				// getbackno becomes refno on the header and orefno on every line; lasteditby
				// serves as both createby and lasteditby.
				refno = rows.GetAttribute("getbackno");
				createby = rows.GetAttribute("lasteditby");
				VasySeqNo myVasySeqNo = new VasySeqNo();
				myVasySeqNo.setDBStr = DBStr;
				VasyAlert MyvasyAlert = new VasyAlert();
				MyvasyAlert.setDBStr = DBStr;

				//生成憑證號
				inbackno = myVasySeqNo.NextSeqno("inbackno", DateTime.Today, command);

				// The number comes from the "inbackno" sequence dated today, and dodt is always
				// today, whatever date the posted XML holds.
				command.CommandText = "insert ainbackh (inbackno,backtype,refno,dodt,vendno,doby,remark,createby,lasteditby) "
					+ "values (@inbackno,@backtype,@refno,@dodt,@vendno,@doby,@remark,@createby,@createby)";
				command.Parameters.AddWithValue("@inbackno", inbackno);
				command.Parameters.AddWithValue("@backtype", para[0]);
				command.Parameters.AddWithValue("@refno", refno);
				command.Parameters.AddWithValue("@dodt", DateTime.Today);
				command.Parameters.AddWithValue("@vendno", rows.GetAttribute("vendno"));
				command.Parameters.AddWithValue("@doby", rows.GetAttribute("doby"));
				command.Parameters.AddWithValue("@remark", rows.GetAttribute("remark"));
				command.Parameters.AddWithValue("@createby", createby);
				command.ExecuteNonQuery();

				XmlNodeList rows_i = lDom.SelectNodes("//z:row/z:row", lNsmg);
				for (int i = 0; i < rows_i.Count; i++) {
					rows = (XmlElement)rows_i[i];
					// Lines are renumbered 1, 2, 3 in document order, ignoring any posted sortno;
					// each line's own seqno is kept as oseqno.
					sortno++;
					command.Parameters.Clear();
					command.Parameters.AddWithValue("@inbackno", inbackno);
					command.Parameters.AddWithValue("@refno", refno);
					command.Parameters.AddWithValue("@sortno", sortno);
					command.Parameters.AddWithValue("@partno", rows.GetAttribute("partno"));
					command.Parameters.AddWithValue("@qty", TypeCheck.ToDouble(rows.GetAttribute("qty")));
					command.Parameters.AddWithValue("@unit", rows.GetAttribute("unit"));
					command.Parameters.AddWithValue("@unitrate", TypeCheck.ToDouble(rows.GetAttribute("unitrate")));
					command.Parameters.AddWithValue("@vendno", rows.GetAttribute("vendno"));
					command.Parameters.AddWithValue("@oseqno", rows.GetAttribute("seqno"));
					command.CommandText = "insert ainbacki (inbackno,sortno,partno,qty,unit,unitrate,vendno,orefno,oseqno) "
						+ "values (@inbackno,@sortno,@partno,@qty,@unit,@unitrate,@vendno,@refno,@oseqno)";
					command.ExecuteNonQuery();
				}

				//發出處理流程
				command.Parameters.Clear();
				// The collection is cleared so that only @inbackno remains when IsNoByFlow
				// evaluates its condition with this command.
				command.Parameters.AddWithValue("@inbackno", inbackno);
				if (DataTools.IsNoByFlow(Funcno, DBStr, "inbackno=@inbackno", "ainbackh", command)) {
					command.CommandText = "update ainbackh set dook=1 where inbackno=@inbackno";
					command.ExecuteNonQuery();
				}
				else {
					// Without the no-flow condition, an alert for the next "m" step is queued,
					// created by the editor and remarked with ERPConfig's "addno" text.
					command.Parameters.AddWithValue("@dotype", MyvasyAlert.GetNextFlow(command, Funcno, "m"));
					command.Parameters.AddWithValue("@createby", createby);
					command.Parameters.AddWithValue("@addno", ERPConfig.GetString("addno"));
					command.CommandText = "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark) values(@inbackno,'" + Funcno + "','inbackno',@dotype,@createby,@createby,@addno)";
					command.ExecuteNonQuery();
				}

				SqlHelper.SqlCommit(command);
				return "ok:" + inbackno;
			}
			catch (Exception e) {
				SqlHelper.SqlRollback(command);
				return e.Message;
			}
		}
	}
}
