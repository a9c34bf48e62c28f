<%@ Application Language="C#" %>
<script runat="server">
	// no sign-in page here: the session takes the connection string, the user number and the language from Web.config
	void Session_Start(object sender, EventArgs e)
	{
		foreach (string key in new string[] { "DBStr", "UserNo", "FONTTYPE" })
			Session[key] = System.Configuration.ConfigurationManager.AppSettings[key];
	}
</script>
