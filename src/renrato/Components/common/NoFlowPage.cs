using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace renrato.Components.common
{
	/// <summary>Base of the pages without an approval flow: session values and language tags.</summary>
	public class NoFlowPage : System.Web.UI.Page
	{
		protected string DBStr = "";
		protected string userNo = "";
		/// <summary>Resource name → text, filled by LoadLanguageTags; markup writes LanguageTags["GT_xxx"].</summary>
		protected Hashtable LanguageTags = new Hashtable();

		protected void Page_Load()
		{
			DBStr = Convert.ToString(Session["DBStr"]);
			userNo = Convert.ToString(Session["UserNo"]);
		}

		/// <summary>Loads every data entry named module_* of alroto/xmlRes/MenuResource_FONTTYPE.xml.</summary>
		protected void LoadLanguageTags(string module)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(Request.PhysicalApplicationPath, "alroto", "xmlRes", "MenuResource_" + Session["FONTTYPE"] + ".xml"));
			foreach (XmlElement data in doc.SelectNodes("/root/data"))
				if (data.GetAttribute("name").StartsWith(module + "_"))
					LanguageTags[data.GetAttribute("name")] = data.SelectSingleNode("value").InnerText;
		}
	}
}
