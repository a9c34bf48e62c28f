/*
 * Saves detail lines posted as XML. The where query value picks the target: VAgtgetmat.SaveItem,
 * VAgtgetback.SaveItem or VAgtgetbackchk.SaveItem. Whatever string that method returns is written
 * as a text/xml response.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using midarex.DataAccessLayer;
using com.midarex.elvavan.DataAccessLayer;
using Microsoft.VisualBasic;
using System.Xml;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;

				/// <summary>
				 ///申领单、登框单及入厂点退单明细保存
				/// </summary>				
				public class agtGetMatEditSave : System.Web.UI.Page
				{
				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面
				string xml="";
				XmlDocument x=new XmlDocument();
				// With no resolver, loading the body does not fetch external DTDs or entities.
				x.XmlResolver = null;
				x.Load(Request.InputStream);
				string where=Request.QueryString["where"];
				// Matching is exact and case-sensitive. Any other value, or a missing one, calls
				// no SaveItem and leaves xml empty, so the response is an empty text/xml body.
				switch(where)
				{
				case "mat":
					xml=renrato.Components.GT.VAgtgetmat.SaveItem(x,(string)Session["DBStr"]);
					break;
				case "back":
					xml=renrato.Components.GT.VAgtgetback.SaveItem(x,(string)Session["DBStr"]);
					break;
				case "backchk":
					xml=renrato.Components.GT.VAgtgetbackchk.SaveItem(x,(string)Session["DBStr"]);
					break;
				}
				

					// No XML declaration is written here; the SaveItem string goes out as is.
					Response.ContentType="text/xml";
					Response.Write(xml);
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
