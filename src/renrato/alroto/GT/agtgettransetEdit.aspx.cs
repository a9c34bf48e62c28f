/*
 * Prepares the edit page for one GT set. It takes setid from the query string, runs the base page
 * setup and language tags, then binds a user list to the VolUserList repeater and fills optionstr
 * for the markup. Unlike the list pages, it repeats all of this on postbacks as well.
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
using renrato.Components.GT;

namespace renrato.alroto.GT
{
	public class agtgettransetEdit : renrato.Components.common.NoFlowPage
	{
		protected string optionstr = "";
		protected string setid;
		protected System.Web.UI.WebControls.Repeater VolUserList;
		private void Page_Load(object sender, System.EventArgs e)
	    // 在此处放置用户代码以初始化页面
	    {
			
	        //注册语言															
	        setid = Request.QueryString["setid"];
	        base.Page_Load();
	        base.LoadLanguageTags("GT");
	        //bind user
	        renrato.Components.AC.VaacVolUserList.GetVolUsers((string)this.Session["DBStr"],"USERRGT","",base.userNo,"","",0,"1","");

	        // The list is read from the static VolUsers property after the GetVolUsers call just
	        // above has run, so that call must stay before this one.
	        this.VolUserList.DataSource=renrato.Components.AC.VaacVolUserList.VolUsers;

	        this.VolUserList.DataBind();
	        this.optionstr = renrato.Components.GM.VerpGMIpxInfo.GetCompList(); 
	    }
	    #region Web Form 设计器生成的代码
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
