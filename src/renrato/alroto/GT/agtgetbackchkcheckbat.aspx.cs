/*
 * Checks a batch number on one return-check slip line. It passes seqno, typeno, getbackno, the
 * session UserNo and the session DBStr to VAgtgetbackchk.checkBat, then writes the returned string
 * straight to the response.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using midarex.DataAccessLayer;
using com.midarex.elvavan.DataAccessLayer;
using Microsoft.VisualBasic;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;

				/// <summary>
				 ///检查入登框检验批次号
				/// </summary>
				public class agtgetbackchkcheckbat : System.Web.UI.Page
				{
				protected string typeno="";//半成品还是物料
				protected string seqno="";//序号
				protected string getbackno="";//单据号

				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面
				typeno=Request.QueryString["typeno"];//半成品还是物料
				seqno=Request.QueryString["seqno"];//序号
				getbackno=Request.QueryString["getbackno"];//单据号
				// No content type is set, so the page default is used. Missing query keys or
				// session entries reach checkBat as null.
				Response.Write(renrato.Components.GT.VAgtgetbackchk.checkBat(seqno,typeno,getbackno,(string)Session["UserNo"],(string)Session["DBStr"]));	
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
