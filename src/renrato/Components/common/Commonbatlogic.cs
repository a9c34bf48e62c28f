using System;
using System.Data;
using System.Data.SqlClient;

namespace renrato.Components.common
{
	public static class Commonbatlogic
	{
		/// <summary>
		/// Checks the batch picks of a requisition ("gtget") or getback ("gtback") inside its transaction:
		/// for a batch-managed part the picked base quantity must equal the line's qty*unitrate.
		/// Returns "" or "er:31"+sortno of the first line that differs.
		/// </summary>
		public static string BatAutoManage(string kind, string no, SqlCommand cmd)
		{
			string doc = kind == "gtget" ? "agtgetmat" : "agtgetback", key = kind == "gtget" ? "getmatno" : "getbackno";
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "select b.sortno from " + doc + "i b inner join abaproddocu c on b.partno=c.partno inner join (select seqno,sum(sendqty) as batqty from "
				+ doc + "ibat group by seqno) a on a.seqno=convert(varchar(38),b.seqno) where b." + key + "=@batdocno and c.stbat=1 and abs(b.qty*b.unitrate-a.batqty)>0.00001 order by b.sortno";
			SqlParameter p = cmd.Parameters.AddWithValue("@batdocno", no);
			try
			{
				object sortno = cmd.ExecuteScalar();
				return sortno == null || sortno is DBNull ? "" : "er:31" + sortno;
			}
			finally
			{
				cmd.Parameters.Remove(p);
			}
		}
	}
}
