/*
 * Search-window code-behind that passes two values to its markup: the no query value and the
 * Viewexpr string of a newly created VasyUserrgt. InitializeComponent attaches Page_Load to Load,
 * and OnInit calls it before base.OnInit. Page_Load loads the GT language tags and the base
 * datagrid setup only on the first request.
 */
using System;
using System.Data.SqlClient;
namespace GT.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;
				using midarex.DataAccessLayer;
				
				
				/// <summary>
				 ///登框检验批查询窗
				/// </summary>
				public class agtgetbackchkprtSearch : renrato.Components.common.NoFlowPage
				{
				protected string Viewexpr="";
				protected string no="";//表头还是表体

				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面
				no=Request.QueryString["no"];//表头还是表体
				// Viewexpr is read again on every request, postbacks included, while the block
				// below runs only once.
				renrato.Components.SY.VasyUserrgt userrgt = new renrato.Components.SY.VasyUserrgt();
				Viewexpr=userrgt.Viewexpr;
				if(!this.Page.IsPostBack)
				{
				
					base.LoadLanguageTags("GT");//调用语言包
					base.Page_Load();//调用datagrid风格设置;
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
