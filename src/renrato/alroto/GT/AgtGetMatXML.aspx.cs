/*
 * Reads an XML document posted in the request body and passes it, with the vendno query value and
 * the session DBStr, to VAgtgetmat.GetMatReXML. The returned text is written as an XML response
 * after a UTF-8 declaration.
 */
using System;
using System.Data.SqlClient;
using midarex.DataAccessLayer;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;

				/// <summary>
				 ///材料申领批量发货
				/// </summary>
				public class AgtGetMatXML : System.Web.UI.Page
				{
				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面
				string vendno=Request.QueryString["vendno"];
				System.Xml.XmlDocument xmldoc=new System.Xml.XmlDocument();
				// With no resolver, Load does not fetch external DTDs or entities named in the
				// posted document.
				xmldoc.XmlResolver = null;
				// Load reads the whole request body; an empty or malformed body throws
				// XmlException before any output is written.
				xmldoc.Load(Request.InputStream);
				Response.ContentType="text/xml";
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
					
				Response.Write(renrato.Components.GT.VAgtgetmat.GetMatReXML(xmldoc,vendno,(string)Session["DBStr"]));
				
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
