/*
 * Serves the detail rows of one GT set as XML and saves edits to them. With save=1 the request
 * body is parsed as an XML document and handed to SaveItem, whose result is the whole response.
 * Otherwise the rows for setid are written after an XML declaration this page adds.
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
using System.Xml;
using System.Xml.XPath;
using com.midarex.elvavan.DataAccessLayer;
using com.midarex.elvavan.DataOperation;
using renrato.Components.GT;


namespace renrato.alroto.GT
{
	public class agtgettransetEditItem  : System.Web.UI.Page
	{

		private void Page_Load(object sender, System.EventArgs e)
		{
			string save = this.Request.QueryString["save"];
		
			string setid = this.Request.QueryString["setid"];
			// Only the exact value "1" saves; any other value, or none, reads the set named by
			// setid.
			if (save!=null && save=="1")
			{
				//获取数据方式 xmlDocument
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument(); 
				// With no resolver, Load does not fetch external DTDs or entities named in the
				// posted body. An empty or malformed body makes Load throw.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(Request.InputStream); 
	            //保存逻辑 

				Response.ContentType = "text/xml"; 
	            Response.Write(VAgtgettransetXML.SaveItem(xmlDoc,(string) this.Session["DBStr"] )); 
				
			}
			else
			{
				Response.ContentType = "text/xml"; 
				Response.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				Response.Write(renrato.Components.GT.VAgtgettransetXML.Getitem(setid,(string) this.Session["DBStr"] )); 
				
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
