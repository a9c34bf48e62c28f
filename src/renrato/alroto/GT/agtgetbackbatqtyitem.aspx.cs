/*
 * Batch shipped-quantity detail page for one line of a return request. Each request copies the
 * part number, line number, quantity, unit rate, decimal places, edit mode, request number and
 * flow type from the query string into protected string fields for the markup. The base Page_Load
 * and the GT language tags run only on the first request.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using midarex.DataAccessLayer;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;
				

				/// <summary>
				 ///表登框批量发货数
				/// </summary>
				public class agtgetbackbatqtyitem : renrato.Components.common.NoFlowPage
				{
				protected string partno="";//物料编号
				protected string seqno="";//改行号
				protected string qty="";//发货数量
				protected string unitrate="";//进出率
				protected string dotlen="";//小数点位数
				protected string editmode="";//编辑模式
				protected string getbackno="";//登框申领单号
				protected string flowtype = "";

				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面
				partno=Request.QueryString["partno"];//物料编号
				seqno=Request.QueryString["seqno"];//行号
				qty=Request.QueryString["qty"];//发货数量
				unitrate=Request.QueryString["unitrate"];//进出率
				dotlen=Request.QueryString["dotlen"];//小数位数
				editmode=Request.QueryString["editmode"];//编辑模式
				getbackno=Request.QueryString["getbackno"];//登框申领单号
				// An absent flowtype key leaves this field null rather than "".
				flowtype = Request.QueryString["flowtype"];
				// The fields above are refreshed on postbacks too, so the markup sees the query
				// values of the current request.
				if(!this.Page.IsPostBack)
				{
				base.Page_Load();
				base.LoadLanguageTags("GT");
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
