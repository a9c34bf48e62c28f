using System;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using midarex.DataAccessLayer;
using System.DirectoryServices;
namespace renrato.alroto.GT
			
{
				/// <summary>
				/// agtgetbackchkedit.aspx 的摘要说明。
				/// </summary>
				public class agtgetbackchkedit :renrato.Components.common.FlowPage
				{
				protected string getbackchkno="";//批号
				protected string ifsizerun="0";
				protected string ifusepeeqty="False";
				protected string ifgetselpdvend="False";

                private void Page_Load(object sender, System.EventArgs e)
				{
				// 在此处放置用户代码以初始化页面
				leditmode=Request.QueryString["editmode"];//是否是修改
                getbackchkno = Request.QueryString["getbackchkno"];//归还批号
                flowtype=Request.QueryString["flowtype"];

				// The flow base receives the header table, history table, key column and slip
				// number, with no extra code as passed by agtgetbackEdit.
				base.Page_Load("agtgetbackchkh","agtgetbackchkhist","getbackchkno",getbackchkno);//调用流图
				base.LoadLanguageTags("GT");//调用语言包

				// Only ifsizerun is taken from company parameters; this page keeps no ifautostore
				// field.
				renrato.Components.SY.VasyCompanyPara asy = new renrato.Components.SY.VasyCompanyPara();
				asy.setDBStr= (string)this.Session["DBStr"];
                ifsizerun =Convert.ToString(asy.IfSizeRun());
				asy=null;

				// Columns are read by position, so keep the select order in step with the two
				// assignments. With no row, both flags stay False.
				System.Data.DataSet ds=SqlHelper.ExecuteDataset((string)this.Session["DBStr"],CommandType.Text,"select ifusepeeqty,ifgetselpdvend from asycomppara2");
				if(ds.Tables[0].Rows.Count>0)
				{
					ifusepeeqty = Convert.ToString(ds.Tables[0].Rows[0][0]);
					ifgetselpdvend = Convert.ToString(ds.Tables[0].Rows[0][1]);
				}
				ds.Dispose();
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
