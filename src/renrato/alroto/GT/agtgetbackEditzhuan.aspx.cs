using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace renrato.alroto.GT
				
{
				/// <summary>
				/// Receives a posted XML document, passes it to VAgtgetback.DoZhuan, and returns
				/// the result string as XML.
				/// </summary>
				public class agtgetbackEditzhuan : System.Web.UI.Page
				{
				private void Page_Load(object sender, System.EventArgs e)
				{
				// Put user code to initialize the page here    
				XmlDocument xmldoc=new XmlDocument();//获取数据
				// A null resolver stops the posted document from fetching external DTDs or
				// entities while it loads.
				xmldoc.XmlResolver = null;
				xmldoc.Load(Request.InputStream);	
				string str=renrato.Components.GT.VAgtgetback.DoZhuan(xmldoc,(string)Session["DBStr"]);
				Response.ContentType="text/xml";
				Response.Write(str);//确保在方法中不写数据库连接的打开和关闭，通过xmldoc返回方法调用后的情况
				}
				#region Web Form Designer generated code
				override protected void OnInit(EventArgs e)
				{
				//
				// CODEGEN: This call is required by the ASP.NET Web Form Designer.
				//
				InitializeComponent();
				base.OnInit(e);
				}
				
				/// <summary>
				/// Required method for Designer support - do not modify
				/// the contents of this method with the code editor.
				/// </summary>
				private void InitializeComponent()
				{    
				this.Load += new System.EventHandler(this.Page_Load);
				}
				#endregion
				}
}
