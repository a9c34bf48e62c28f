using System;
using System.Data;
using System.Data.SqlClient;

namespace com.midarex.elvavan.DataAccessLayer
{
	/// <summary>
	/// ADO.NET helper: one-shot calls open their own connection; GetTranCommand1/GetCommand1 hand out a
	/// command on an open connection that SqlCommit/SqlRollback/EndCommand close again.
	/// </summary>
	public static class SqlHelper
	{
		private static SqlCommand NewCommand(SqlConnection conn, CommandType type, string text, SqlParameter[] pars)
		{
			SqlCommand cmd = new SqlCommand(text, conn);
			cmd.CommandType = type;
			if (pars != null) cmd.Parameters.AddRange(pars);
			return cmd;
		}

		public static DataSet ExecuteDataset(string conn, CommandType type, string text)
		{
			return ExecuteDataset(conn, type, text, null);
		}

		public static DataSet ExecuteDataset(string conn, CommandType type, string text, params SqlParameter[] pars)
		{
			using (SqlConnection c = new SqlConnection(conn))
			{
				DataSet ds = new DataSet();
				new SqlDataAdapter(NewCommand(c, type, text, pars)).Fill(ds);
				return ds;
			}
		}

		public static int ExecuteNonQuery(string conn, CommandType type, string text, params SqlParameter[] pars)
		{
			using (SqlConnection c = new SqlConnection(conn))
			{
				c.Open();
				return NewCommand(c, type, text, pars).ExecuteNonQuery();
			}
		}

		/// <summary>Runs inside the given transaction, on its connection.</summary>
		public static int ExecuteNonQuery(SqlTransaction tran, CommandType type, string text, params SqlParameter[] pars)
		{
			SqlCommand cmd = NewCommand(tran.Connection, type, text, pars);
			cmd.Transaction = tran;
			return cmd.ExecuteNonQuery();
		}

		/// <summary>Runs a stored procedure with its values in order: "exec sp @p0, @p1, ...".</summary>
		public static int ExecuteNonQuery(string conn, string spName, params object[] values)
		{
			SqlParameter[] pars = new SqlParameter[values.Length];
			string[] names = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				names[i] = "@p" + i;
				pars[i] = new SqlParameter(names[i], values[i] ?? DBNull.Value);
			}
			return ExecuteNonQuery(conn, CommandType.Text, "exec " + spName + " " + string.Join(", ", names), pars);
		}

		public static object ExecuteScalar(string conn, CommandType type, string text)
		{
			using (SqlConnection c = new SqlConnection(conn))
			{
				c.Open();
				return NewCommand(c, type, text, null).ExecuteScalar();
			}
		}

		/// <summary>Open connection with a local transaction set on the returned command.</summary>
		public static SqlCommand GetTranCommand1(string conn)
		{
			SqlCommand cmd = GetCommand1(conn);
			cmd.Transaction = cmd.Connection.BeginTransaction();
			return cmd;
		}

		/// <summary>Open connection, no transaction.</summary>
		public static SqlCommand GetCommand1(string conn)
		{
			SqlConnection c = new SqlConnection(conn);
			c.Open();
			SqlCommand cmd = c.CreateCommand();
			cmd.CommandType = CommandType.Text;
			return cmd;
		}

		public static void SqlCommit(SqlCommand cmd)
		{
			cmd.Transaction.Commit();
			EndCommand(cmd);
		}

		/// <summary>Safe after a commit and on a closed connection.</summary>
		public static void SqlRollback(SqlCommand cmd)
		{
			try { if (cmd.Transaction != null && cmd.Transaction.Connection != null) cmd.Transaction.Rollback(); }
			catch (Exception) { }
			EndCommand(cmd);
		}

		public static void EndCommand(SqlCommand cmd)
		{
			if (cmd == null || cmd.Connection == null) return;
			try { cmd.Connection.Close(); }
			catch (Exception) { }
		}
	}
}
