/*
 * Bumps the per-key, per-day counter in asyseqno on the caller's connection and transaction,
 * inserting it at 1 when the update matched no row, then reads it back together with the key's
 * asyseqdef prefix.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace renrato.Components.SY
{
	/// <summary>Document numbers: prefix (asyseqdef) + yyyyMMdd + 4-digit serial per key and day (asyseqno).</summary>
	public class VasySeqNo
	{
		public string setDBStr { get; set; }

		public string NextSeqno(string key, DateTime date, SqlCommand cmd)
		{
			SqlCommand c = new SqlCommand("update asyseqno set lastno=lastno+1 where seqkey=@seqkey and seqdate=@seqdate", cmd.Connection, cmd.Transaction);
			c.Parameters.AddWithValue("@seqkey", key);
			c.Parameters.AddWithValue("@seqdate", date.ToString("yyyyMMdd"));
			if (c.ExecuteNonQuery() == 0)
			{
				c.CommandText = "insert into asyseqno (seqkey,seqdate,lastno) values (@seqkey,@seqdate,1)";
				c.ExecuteNonQuery();
			}
			c.CommandText = "select lastno from asyseqno where seqkey=@seqkey and seqdate=@seqdate";
			int no = Convert.ToInt32(c.ExecuteScalar());
			c.CommandText = "select prefix from asyseqdef where seqkey=@seqkey";
			string prefix = Convert.ToString(c.ExecuteScalar());
			// Counter 7 with prefix "GM" gives "GM" + yyyyMMdd + "0007"; past 9999 the serial
			// grows to five digits.
			return prefix + date.ToString("yyyyMMdd") + no.ToString("0000");
		}
	}
}
