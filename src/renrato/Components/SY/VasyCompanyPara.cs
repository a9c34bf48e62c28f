using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.SY
{
	/// <summary>Company parameters from the single row of asycomppara2.</summary>
	public class VasyCompanyPara
	{
		public string setDBStr { get; set; }

		/// <summary>1 when sizes (尺码) are used, else 0.</summary>
		public int IfSizeRun()
		{
			return Convert.ToInt32(Convert.ToBoolean(SqlHelper.ExecuteScalar(setDBStr, CommandType.Text, "select ifsizerun from asycomppara2") ?? false));
		}

		/// <summary>"True"/"False": automatic store-in.</summary>
		public static string ifautostore(string DBStr)
		{
			return Convert.ToBoolean(SqlHelper.ExecuteScalar(DBStr, CommandType.Text, "select ifautostore from asycomppara2") ?? false).ToString();
		}

		/// <summary>Decimal places of stock (stqtydotlen) and store-in (inqtydotlen) quantities, read on cmd.</summary>
		public static Hashtable GetDotLength(SqlCommand cmd)
		{
			Hashtable ht = new Hashtable();
			DataTable t = new DataTable();
			new SqlDataAdapter(new SqlCommand("select stqtydotlen,inqtydotlen from asycomppara2", cmd.Connection, cmd.Transaction)).Fill(t);
			foreach (DataColumn c in t.Columns) ht[c.ColumnName] = t.Rows.Count > 0 ? t.Rows[0][c] : 0;
			return ht;
		}
	}
}
