/*
 * Reads a function's first approval step on the caller's command, then removes the parameter it
 * added so the command can run later statements.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace renrato.Components.common
{
	public class VasyAlert
	{
		public string setDBStr { get; set; }

		/// <summary>The first approval step (asyflow.dotype) of funcno; "" when it has none.</summary>
		public string GetNextFlow(SqlCommand cmd, string funcno, string flowtype)
		{
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "select dotype from asyflow where funcno=@flowfuncno order by sortno";
			SqlParameter p = cmd.Parameters.AddWithValue("@flowfuncno", funcno);
			try { return Convert.ToString(cmd.ExecuteScalar()); }
			finally { cmd.Parameters.Remove(p); }
		}
	}
}
