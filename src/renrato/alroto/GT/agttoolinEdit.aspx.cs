/*
 * Three pages for toolin documents share this file. agttoolinEdit sets up the header edit page
 * from the query string and reads company flags from asycomppara2 into protected strings for the
 * markup. agttoolinEditItem is an XML endpoint that returns a document's detail rows by toolinno
 * or saves posted rows. agttoolinlist only prepares the list page on first load. The edit page and
 * the item endpoint both key on toolinno and the session connection string DBStr.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Xml;
using System.Xml.XPath;
using com.midarex.elvavan.DataAccessLayer;
using com.midarex.elvavan.DataOperation;
using renrato.Components.OM;
using renrato.Components.GT;

using renrato.Components.AC;

namespace renrato.alroto.GT
{
	public class agttoolinEdit : renrato.Components.common.FlowPage
	{
		protected string toolinno="";
		/// <summary>
		/// Protected strings are read by the markup; the three flag fields keep their "False"
		/// defaults when asycomppara2 returns no row.
		/// </summary>
		protected string gthavepd="False";
		protected string getqtyoversto="False";
		protected string ifsizerun="0";
		protected string bavendsel="False";
		protected string ifautostore="False";

		#region 页面主逻辑
        private void Page_Load(object sender, System.EventArgs e)
        // 在此处放置用户代码以初始化页面
        {
			//修改模式、no
			leditmode=Request.QueryString["editmode"];

			// A missing toolinno key sets this field to null, replacing its empty default.
			// leditmode and flowtype are inherited, not declared in this class.
			toolinno=Request.QueryString["toolinno"];
			flowtype=Request.QueryString["flowtype"];

			//装配头数据
			base.Page_Load("agttoolinh","agttoolinhist","toolinno",toolinno);

			//注册语言
			base.LoadLanguageTags("GT");

            // Only the first row is read and columns are taken by position, so the select list
            // order must match the three assignments below. A DBNull value becomes an empty string
            // through Convert.ToString.
            DataSet ds = SqlHelper.ExecuteDataset((string)this.Session["DBStr"], CommandType.Text, "select gthavepd,getqtyoversto,bavendsel from asycomppara2");
            if (ds.Tables[0].Rows.Count > 0)
            {
                gthavepd = Convert.ToString(ds.Tables[0].Rows[0][0]);
                getqtyoversto = Convert.ToString(ds.Tables[0].Rows[0][1]);
                bavendsel = Convert.ToString(ds.Tables[0].Rows[0][2]);
            }
        }
		#endregion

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

	#region 编辑页面的明细数据处理
	public class agttoolinEditItem  : System.Web.UI.Page
	{

		private void Page_Load(object sender, System.EventArgs e)
		{
			string save = this.Request.QueryString["save"];
		//db name
			string dbstr=(string)this.Session["DBStr"];

			// Only save=1 writes. The posted body must be well-formed XML, or Load throws before
			// any content type is set.
			if (save!=null && save=="1")
			{
				//获取数据方式 mode
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(Request.InputStream); 
				
				//保存逻辑 

				Response.ContentType = "text/xml"; 
                Response.Write(renrato.Components.GT.Vagttoolin.SaveItem(xmlDoc, dbstr));
			}
			else
			{
				Response.ContentType = "text/xml"; 
				
                string toolinno = this.Request.QueryString["toolinno"];
		
				// The declaration is written only in this read branch; the save branch returns
				// SaveItem's output as it is.
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                Response.Write(renrato.Components.GT.Vagttoolin.GetItem(toolinno, dbstr));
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
	
	#endregion


    public class agttoolinlist : renrato.Components.common.NoFlowPage
    {


        private void Page_Load(object sender, System.EventArgs e)
        {
            // 在此处放置用户代码以初始化页面


            if (!IsPostBack)
            {   //页面语言

                // Both calls sit inside the IsPostBack check, so postbacks skip the base setup and
                // the language tags.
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
