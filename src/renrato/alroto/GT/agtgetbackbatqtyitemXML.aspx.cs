/*
 * Returns batch item data for a posted XML document, choosing the handler by the typeno query
 * value. getpart goes to VAgtgetmat, backpart to VAgtgetback and backchk to VAgtgetbackchk. Any
 * other value, including a missing one, goes to VAotbackXML. The chosen GetbatItem's string is
 * written as the text/xml response.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.VisualBasic;
using System.Xml;
using midarex.DataAccessLayer;
using System.Data.SqlClient;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;
				/// <summary>
				/// 单据发货后物料claDotbat接口
				/// </summary>
				public class agtgetbackbatqtyitemXML : System.Web.UI.Page
				{
				protected string typeno="";//判断是哪个传过来

				private void Page_Load(object sender, System.EventArgs e)
				{
				typeno=Request.QueryString["typeno"];
				XmlDocument x = new XmlDocument();
				x.XmlResolver = null;
				// The content type is set before Load, so a malformed body throws XmlException
				// after the header is chosen but before any output.
				Response.ContentType="text/xml";
				x.Load(Request.InputStream);

				 switch(typeno)
				{
				case "getpart":
					Response.Write(renrato.Components.GT.VAgtgetmat.GetbatItem(x,(string)Session["DBStr"]));
					break;
				case "backpart":
					Response.Write(renrato.Components.GT.VAgtgetback.GetbatItem(x,(string)Session["DBStr"]));
					break;
				case "backchk":
					Response.Write(renrato.Components.GT.VAgtgetbackchk.GetbatItem(x,(string)Session["DBStr"]));
					break;
				// A null typeno also lands here, so an omitted parameter reaches VAotbackXML.
				default://登框送修
					Response.Write(renrato.Components.OT.VAotbackXML.GetbatItem(x,(string)Session["DBStr"]));
					break;
				}
				}

				#region Web 窗体设计器生成的代码
				override protected void OnInit(EventArgs e)
				{
				//
				// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
				//
				InitializeComponent();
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
