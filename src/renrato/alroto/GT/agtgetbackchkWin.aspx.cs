/*
 * Model window for one line of a factory return-check slip. Page_Load copies part number,
 * description, unit, line number, return quantity, sizes, the table flag, field value and name,
 * sortno, chname and canedit from the query string into protected fields for the markup. It loads
 * the GT language tags on every request and does nothing else with the values.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using midarex.DataAccessLayer;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.alroto.GT 
				
{
				using System;
				using System.Web;
				using System.Web.UI.WebControls;
				using System.Web.UI.HtmlControls;

				/// <summary>
				 ///材料入厂点退单model窗口
				/// </summary>
				public class agtgetbackchkWin : renrato.Components.common.NoFlowPage
				{
				protected string partno="";//物料编号
				protected string partdesc="";//物料描述
				protected string unitdesc="";//单位
				protected string seqno="";//行号
				protected string sendqty="";//要点退数量
				protected string sizes="";//尺码
				/// <summary>
				/// Any key that is absent from the query string leaves its field null, not "".
				/// </summary>
				protected string table="";//单头选择的的供应商还是单身选择的供应商
				protected string fldvalue="";// 物料项次号
				protected string fldname="";//字段
				protected string sortno="";//料单号
				protected string chname="";//料单
				protected string canedit="";//可以修改
				
				private void Page_Load(object sender, System.EventArgs e)
				{
				// 参数说明：
				//要发货的物料的基本参数
				//==>物料编号
				partno=Request.QueryString["partno"];

				//==>物料描述
				partdesc=Request.QueryString["partdesc"];

				//==>单位
				unitdesc=Request.QueryString["unitdesc"];

				//==>行号
				seqno=Request.QueryString["seqno"];

				//==>要退数量(不包含大小数位设置)
				sendqty=Request.QueryString["sendqty"];
				
				//===>尺码
				sizes=Request.QueryString["sizes"];

				//===>单头选择的的供应商还是单身选择的供应商
				table=Request.QueryString["table"];
				
				//==>物料项次号
				fldvalue=Request.QueryString["fldvalue"];

				//===>字段
				fldname=Request.QueryString["fldname"];

				//===>料单号
				sortno=Request.QueryString["sortno"];

				//===>料单
				chname=Request.QueryString["chname"];

				// There is no IsPostBack check and no base Page_Load call, so the language pack is
				// loaded again on postbacks.
				base.LoadLanguageTags("GT");//调用语言包

				//===>是否能够编辑
				canedit=Request.QueryString["canedit"];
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
