using System;
using System.Data;
using System.Data.SqlClient;

namespace renrato.Components.common
{
	public static class DataTools
	{
		/// <summary>
		/// True when no approval step of asyflow for funcno applies to the document of table matching where
		/// (a step applies when its cond, an SQL condition on table, is blank or true). Runs on cmd.
		/// </summary>
		public static bool IsNoByFlow(string funcno, string DBStr, string where, string table, SqlCommand cmd)
		{
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "select cond from asyflow where funcno=@flowfuncno order by sortno";
			SqlParameter p = cmd.Parameters.AddWithValue("@flowfuncno", funcno);
			try
			{
				DataTable steps = new DataTable();
				new SqlDataAdapter(cmd).Fill(steps);
				foreach (DataRow r in steps.Rows)
				{
					string cond = Convert.ToString(r[0]).Trim();
					cmd.CommandText = "select count(*) from " + table + " where " + where + (cond == "" ? "" : " and (" + cond + ")");
					if (Convert.ToInt32(cmd.ExecuteScalar()) > 0) return false;
				}
				return true;
			}
			finally
			{
				cmd.Parameters.Remove(p);
			}
		}
	}
}
