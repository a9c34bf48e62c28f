using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.common
{
	/// <summary>Base of the document pages under an approval flow: the header row and its flow history.</summary>
	public class FlowPage : NoFlowPage
	{
		protected string leditmode = "";
		protected string flowtype = "";
		/// <summary>The header row of the key (no row when the key is missing or unknown).</summary>
		protected DataTable HeaderTable;
		/// <summary>The flow-history rows of the key.</summary>
		protected DataTable HistTable;

		protected void Page_Load(string table, string histTable, string keyField, string keyValue, string funcno = null)
		{
			Page_Load();
			HeaderTable = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from " + table + " where " + keyField + "=@key", new SqlParameter("@key", keyValue ?? "")).Tables[0];
			HistTable = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from " + histTable + " where " + keyField + "=@key", new SqlParameter("@key", keyValue ?? "")).Tables[0];
		}
	}
}
