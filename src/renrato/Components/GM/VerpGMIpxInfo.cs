/*
 * Builds an HTML option list of every company in agmipxinfo, ordered by compid, using the
 * connection string kept in the session under "DBStr".
 */
using System.Data;
using System.Text;
using System.Web;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.GM
{
	public static class VerpGMIpxInfo
	{
		/// <summary>&lt;option value="compid"&gt;compname&lt;/option&gt; for every company of agmipxinfo (session DBStr).</summary>
		public static string GetCompList()
		{
			StringBuilder sb = new StringBuilder();
			DataTable t = SqlHelper.ExecuteDataset((string)HttpContext.Current.Session["DBStr"], CommandType.Text, "select compid,compname from agmipxinfo order by compid").Tables[0];
			// Column 0 fills the value attribute and column 1 the visible text, each encoded for
			// its place.
			foreach (DataRow r in t.Rows)
				sb.Append("<option value=\"" + HttpUtility.HtmlAttributeEncode(r[0].ToString()) + "\">" + HttpUtility.HtmlEncode(r[1].ToString()) + "</option>");
			return sb.ToString();
		}
	}
}
