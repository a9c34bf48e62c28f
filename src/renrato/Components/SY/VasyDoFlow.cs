using System;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.SY
{
	/// <summary>
	/// After a document is saved: writes a row into its flow history (table name + "ist", e.g. agtgetmath →
	/// agtgetmathist) with the pending approval step ("" when it needs none) and the edit mode.
	/// </summary>
	public class VasyDoFlow
	{
		private string funcno, dbstr, table, keyField, keyValue, flowtype, editmode;

		public VasyDoFlow(string funcno, string DBStr, string table, string keyField, string keyValue, string flowtype, string editmode)
		{
			this.funcno = funcno; dbstr = DBStr; this.table = table; this.keyField = keyField;
			this.keyValue = keyValue; this.flowtype = flowtype; this.editmode = editmode;
		}

		public void DoWithFlow()
		{
			if (editmode == "3") return;  // document and history are deleted
			SqlCommand cmd = SqlHelper.GetCommand1(dbstr);
			try
			{
				cmd.Parameters.AddWithValue("@key", keyValue);
				string dotype = DataTools.IsNoByFlow(funcno, dbstr, keyField + "=@key", table, cmd) ? "" : new VasyAlert().GetNextFlow(cmd, funcno, flowtype);
				cmd.CommandText = "insert into " + table + "ist (" + keyField + ",dotype,editmode) values (@key,@dotype,@editmode)";
				cmd.Parameters.AddWithValue("@dotype", dotype);
				cmd.Parameters.AddWithValue("@editmode", editmode);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				SqlHelper.EndCommand(cmd);
			}
		}
	}
}
