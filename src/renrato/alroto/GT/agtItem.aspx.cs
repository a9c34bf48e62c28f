/*
 * Returns one XML record for a client request. The query string gives a key (no) and a selector
 * (where), and the selector picks which GT component builds the XML, using the session's
 * connection string. The page writes the XML declaration itself, then appends whatever the chosen
 * component returns.
 */
using System;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Xml.XPath;
using com.midarex.elvavan.DataAccessLayer;
using com.midarex.elvavan.DataOperation;
using renrato.Components.OM;
using renrato.Components.GM;
using renrato.Components.AC;
using renrato.Components.GT;


namespace renrato.alroto.GT
{
	public class agtItem  : System.Web.UI.Page
	{
	   
		private void Page_Load(object sender, System.EventArgs e)
		{
			
			   string no,where;

				no=this.Request.QueryString["no"];

				where=this.Request.QueryString["where"];

				Response.ContentType = "text/xml"; 

				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				// The string switch is case-sensitive, so any other value, or a missing one,
				// leaves the response as just the declaration with no root element: for example,
				// ?where=Mat returns only the prolog.
				switch (where)
				{
					case "mat":Response.Write(renrato.Components.GT.VAgtgetmat.GetItem(no,(string) this.Session["DBStr"] )); 
							  break;
					case "back":Response.Write(renrato.Components.GT.VAgtgetback.GetItem(no,(string) this.Session["DBStr"] )); 
							  break;
					case "backchk":Response.Write(renrato.Components.GT.VAgtgetbackchk.GetItem(no,(string) this.Session["DBStr"] )); 
							  break;




					default:break;
				
	            }
		}

	    #region Web 窗体设计器生成的代码
	    override protected void OnInit(EventArgs e)
	    {
	        //
	        // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
	        //
	        InitializeComponent();
	        // InitializeComponent is the only place in this class that attaches Page_Load to the
	        // Load event.
	        base.OnInit(e);
	    }

	    /// <summary>
	    /// 设计器支持所需的方法 - 不要使用代码编辑器修改
	    /// 此方法的内容。
	    /// </summary>
	    private void InitializeComponent()
	    {
	        this.Load += new System.EventHandler(this.Page_Load);
	    }
	    #endregion
	}
}
