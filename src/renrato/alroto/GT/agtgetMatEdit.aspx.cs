/*
 * Prepares the material request edit page, a FlowPage keyed by the getmatno query value. Page_Load
 * reads the edit mode, request number and flow type from the query string. It passes the header
 * and history table names to the base flow loader. It then fills the protected flag strings from
 * the first row of asycomppara2 and from VasyCompanyPara so the markup can read them.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using midarex.DataAccessLayer;
using renrato.Components.SY;
using System.DirectoryServices;
namespace renrato.alroto.GT
			
{
				/// <summary>
				/// agtgetMatEdit.aspx 的摘要说明。
				/// </summary>
				public class agtgetMatEdit :renrato.Components.common.FlowPage
				{
				protected string getmatno="";//批号
				/// <summary>
				/// These flags stay as strings, so the markup compares text such as "False" rather
				/// than booleans.
				/// </summary>
				protected string gthavepd="False";
				protected string getqtyoversto="False";
				protected string ifsizerun="0";
				protected string bavendsel="False";
				protected string ifautostore ="False";
				protected string ifgetvendauto ="False";
				protected string ifusepeeqty="False";
				protected string ifgetselpdvend="False";

				private void Page_Load(object sender, System.EventArgs e)
				{
				// 在此处放置用户代码以初始化页面
				leditmode=Request.QueryString["editmode"];//是否是修改
				getmatno=Request.QueryString["getmatno"];//申领批号
				flowtype=Request.QueryString["flowtype"];//流程类型

				base.Page_Load("agtgetmath","agtgetmathist","getmatno",getmatno);//调用流图
				base.LoadLanguageTags("GT");//调用语言包

				// The column order in this select sets the indexes read below: 0 gthavepd, 1
				// getqtyoversto, 2 bavendsel, 3 ifgetvendauto, 4 ifusepeeqty, 5 ifgetselpdvend.
				// Reordering one without the other swaps the flags.
				System.Data.DataSet ds=SqlHelper.ExecuteDataset((string)this.Session["DBStr"],CommandType.Text,"select gthavepd,getqtyoversto,bavendsel,ifgetvendauto,ifusepeeqty,ifgetselpdvend from asycomppara2");
				// Only the first row is used; with no row these six flags keep their field
				// defaults.
				if(ds.Tables[0].Rows.Count>0)
				{
					// Convert.ToString turns a DBNull column into an empty string, not "False".
					gthavepd=Convert.ToString(ds.Tables[0].Rows[0][0]);
					getqtyoversto=Convert.ToString(ds.Tables[0].Rows[0][1]);
					bavendsel=Convert.ToString(ds.Tables[0].Rows[0][2]);
					ifgetvendauto= Convert.ToString(ds.Tables[0].Rows[0][3]);
					ifusepeeqty= Convert.ToString(ds.Tables[0].Rows[0][4]);
					ifgetselpdvend= Convert.ToString(ds.Tables[0].Rows[0][5]);
				}
				ds.Dispose();



				renrato.Components.SY.VasyCompanyPara asy = new renrato.Components.SY.VasyCompanyPara();
				asy.setDBStr= (string)this.Session["DBStr"];
				// IfSizeRun's result is turned into text, replacing the "0" default.
				ifsizerun=Convert.ToString(asy.IfSizeRun());
				// This reads base.DBStr, while the lines above read the session DBStr directly.
				ifautostore=renrato.Components.SY.VasyCompanyPara.ifautostore(base.DBStr);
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
