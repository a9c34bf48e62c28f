/*
 * Sets up a page whose only server-side work is loading the GT language tags on the first request,
 * while postbacks skip it. It derives from NoFlowPage but, unlike the list pages, never calls the
 * base Page_Load.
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
using renrato.Components.AC;
using renrato.Components.AS;
using renrato.Components.GT;
using renrato.Components.OM;
using renrato.Components.PM;

namespace GT.alroto.GT
{
	public class agtlowgetqtypara : renrato.Components.common.NoFlowPage
	{
		
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
           

			if(!IsPostBack)
			{   //页面语言
                
				// This is the only call made on first load, and no data is bound here.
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
