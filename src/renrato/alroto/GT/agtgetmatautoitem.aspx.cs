/*
 * Handles auto-allocation calls for material and return requests, chosen by typeno. The g cases
 * read allocation data for the request number in the query string and prefix an XML declaration.
 * The s cases load a posted XML document and save its InnerXml. The r cases call openautostore.
 * getmat values go to VAgtgetmat and getback values to VAgtgetback. Any other typeno writes
 * nothing, which leaves an empty text/xml response.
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
				 ///材料申领单保存自动分配
				/// </summary>
				public class agtgetmatautoitem : System.Web.UI.Page
				{
				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面

					string typeno=Request.QueryString["typeno"];//判断是批量自动分配还是刷卡自动分配
					//需要返回格式为xml格式，所以mime类型为text/xml
					Response.ContentType="text/xml";
					XmlDocument x = new XmlDocument();
					// Only the two save cases load the request body; the other cases never read
					// the stream.
					x.XmlResolver = null;
					switch(typeno)
					{
						case "ggetauto":
							Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
							// The request number comes from the getmatno query key; the back cases
							// read getbackno instead.
							Response.Write(renrato.Components.GT.VAgtgetmat.GetautoItem((string)Session["DBStr"],Request.QueryString["getmatno"]));//刷新页面供应商/仓库/现有量
							break;
						case "sgetauto":
							x.Load(Request.InputStream);
							Response.Write(renrato.Components.GT.VAgtgetmat.SaveautoItem((string)Session["DBStr"],x.InnerXml));//自动分配的保存
							break;
						case "rgetauto":
							// No declaration is written before the openautostore result.
							Response.Write(renrato.Components.GT.VAgtgetmat.openautostore(Request.QueryString["getmatno"],(string)Session["DBStr"]));
							break;
							
						case "gbackauto":
							Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
							Response.Write(renrato.Components.GT.VAgtgetback.GetautoItem((string)Session["DBStr"],Request.QueryString["getbackno"]));//刷新页面供应商/仓库/现有量
							break;
						case "sbackauto":
							x.Load(Request.InputStream);
							Response.Write(renrato.Components.GT.VAgtgetback.SaveautoItem((string)Session["DBStr"],x.InnerXml));//自动分配的保存
							break;
						case "rbackauto":
							Response.Write(renrato.Components.GT.VAgtgetback.openautostore(Request.QueryString["getbackno"],(string)Session["DBStr"]));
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
