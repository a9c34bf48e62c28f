/*
 * Three pages for toolout documents, built the same way as the toolin pages. agttooloutEdit sets
 * up the header edit page keyed by tooloutno and loads the asycomppara2 flags into protected
 * strings for the markup. agttooloutEditItem is an XML endpoint with three modes picked by the
 * save parameter. agttooloutlist prepares the list page on first load only.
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
	public class agttooloutEdit : renrato.Components.common.FlowPage
	{
		protected string tooloutno="";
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

			// A missing tooloutno leaves the field null rather than its empty default, and that
			// value goes straight into the base Page_Load call.
			tooloutno=Request.QueryString["tooloutno"];
			flowtype=Request.QueryString["flowtype"];

			//装配头数据
			base.Page_Load("agttoolouth","agttoolouthist","tooloutno",tooloutno);

			//注册语言
			base.LoadLanguageTags("GT");

            // Same read as the toolin page: first row only, columns by position, defaults kept
            // when the table is empty.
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
	public class agttooloutEditItem  : System.Web.UI.Page
	{

		private void Page_Load(object sender, System.EventArgs e)
		{
			string save = this.Request.QueryString["save"];
		//db name
			string dbstr=(string)this.Session["DBStr"];

			// The mode is chosen here. save=1 saves the posted rows. Any other present value, for
			// example save=0, sends the posted XML to GetToolXML. No save parameter at all reads
			// the rows of tooloutno.
			if (save!=null && save=="1")
			{
				//获取数据方式 xmlDocument
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(Request.InputStream); 
				
				//保存逻辑 
				Response.ContentType = "text/xml"; 
                Response.Write(renrato.Components.GT.Vagttoolout.SaveItem(xmlDoc, dbstr));
			}
            else if (save != null)
            {
                //获取数据方式 xmlDocument
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // Both body-reading branches clear the resolver, so Load does not fetch external
                // DTDs or entities named in the posted XML.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(Request.InputStream);
                Response.ContentType = "text/xml";
                // Unlike the save branch, this branch writes the XML declaration first, as the
                // read branch does.
                Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                Response.Write(renrato.Components.GT.Vagttoolout.GetToolXML(xmlDoc, dbstr));
            }
			else
			{
				Response.ContentType = "text/xml"; 
				
                string tooloutno = this.Request.QueryString["tooloutno"];
		
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                Response.Write(renrato.Components.GT.Vagttoolout.GetItem(tooloutno, dbstr));
			}
				
		}
		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			// InitializeComponent is the only place in this class that attaches Page_Load to the
			// Load event.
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


    public class agttooloutlist : renrato.Components.common.NoFlowPage
    {


        private void Page_Load(object sender, System.EventArgs e)
        {
            // 在此处放置用户代码以初始化页面


            if (!IsPostBack)
            {   //页面语言

                // Skipped on postbacks, like the toolin list page.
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
