using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.SY
{
	/// <summary>Rights of the session's user (Session["UserNo"], Session["DBStr"]).</summary>
	public class VasyUserrgt
	{
		/// <summary>SQL condition that limits what the user may view in the query windows ("" = no limit).</summary>
		public string Viewexpr
		{
			get
			{
				System.Web.SessionState.HttpSessionState s = HttpContext.Current.Session;
				DataTable t = SqlHelper.ExecuteDataset((string)s["DBStr"], CommandType.Text, "select viewexpr from asyuserrgt where userno=@userno",
					new SqlParameter("@userno", Convert.ToString(s["UserNo"]))).Tables[0];
				return t.Rows.Count > 0 ? Convert.ToString(t.Rows[0][0]) : "";
			}
		}
	}
}
