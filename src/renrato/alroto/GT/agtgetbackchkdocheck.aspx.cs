/*
 * Approves or reverses approval of a return-check slip. backchkno and open come from the query
 * string and the user comes from Session["UserNo"]. The string returned by VAgtgetbackchk.DoCheck
 * is written as text/xml.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using midarex.DataAccessLayer;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;

				/// <summary>
				 ///登框材料入厂点退单审核反审核界面
				/// </summary>
				public class agtgetbackchkdocheck : System.Web.UI.Page
				{
				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面
				string backchkno=Request.QueryString["backchkno"];//归还单号
				string userno=(string)Session["UserNo"];//登录者
				// byte.Parse throws before DoCheck runs: ArgumentNullException when open is
				// missing, FormatException on non-digits and OverflowException above 255.
				byte open=byte.Parse(Request.QueryString["open"]);//是否是审核
				Response.ContentType="text/xml";

				Response.Write(renrato.Components.GT.VAgtgetbackchk.DoCheck(backchkno,userno,open,(string)Session["DBStr"]));	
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
