/*
 * On the first request only, reads a title and modno from the query string, runs the base setup
 * and the GT language tags, and binds the VolnoList repeater to a user list. Postbacks leave the
 * fields empty and the repeater unbound by this code.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using midarex.DataAccessLayer;
using com.midarex.elvavan.DataAccessLayer;
using System.Web.SessionState;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.HtmlControls;

				/// <summary>
				///材料登框申领单审核反审核
				/// </summary>
				public class agtgetbackeditmodu : renrato.Components.common.NoFlowPage
				{
				protected System.Web.UI.WebControls.Repeater VolnoList;
				protected string title ="";//标题名
				protected string modno = "";

				private void Page_Load(object sender, System.EventArgs e)
				{
				 // 在此处放置用户代码以初始化页面
					if(!base.IsPostBack)
					{
					// The title comes from the chName query key.
					title=Request.QueryString["chName"];
					modno=Request.QueryString["modno"];
					base.Page_Load();
					base.LoadLanguageTags("GT");

					// The repeater's data is the static VaacVolUserList.VolUsers, so this
					// GetVolUsers call has to run before binding. The arguments are passed as
					// literals apart from the connection string and base.userNo.
					renrato.Components.AC.VaacVolUserList.GetVolUsers((string)this.Session["DBStr"], "USERRGT", "", base.userNo, "", "", 0, "1", "");
					VolnoList.DataSource = renrato.Components.AC.VaacVolUserList.VolUsers;
					VolnoList.DataBind();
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
