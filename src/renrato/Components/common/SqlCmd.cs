using System.Data;
using System.Data.SqlClient;

namespace renrato.Components.common
{
	/// <summary>Parameter helpers for the new classes: set (or replace) named values, then run.</summary>
	internal static class SqlCmd
	{
		internal static SqlCommand Set(this SqlCommand cmd, params object[] nameValues)
		{
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				string name = (string)nameValues[i];
				if (cmd.Parameters.Contains(name)) cmd.Parameters[name].Value = nameValues[i + 1];
				else cmd.Parameters.AddWithValue(name, nameValues[i + 1]);
			}
			cmd.CommandType = CommandType.Text;
			return cmd;
		}

		internal static int Exec(this SqlCommand cmd, string sql, params object[] nameValues)
		{
			cmd.Set(nameValues).CommandText = sql;
			return cmd.ExecuteNonQuery();
		}

		internal static object Scalar(this SqlCommand cmd, string sql, params object[] nameValues)
		{
			cmd.Set(nameValues).CommandText = sql;
			return cmd.ExecuteScalar();
		}

		internal static DataTable Table(this SqlCommand cmd, string sql, params object[] nameValues)
		{
			cmd.Set(nameValues).CommandText = sql;
			DataTable t = new DataTable();
			new SqlDataAdapter(cmd).Fill(t);
			return t;
		}
	}
}
