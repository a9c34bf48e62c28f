using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

// The test classes share one database: run them one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Test helper: talks to the running web program over HTTP and to its database through SqlClient,
// both on this machine (start-web.sh starts them).
static class Web
{
	public const string DBStr = "Data Source=127.0.0.1,1433;Initial Catalog=gt;User ID=sa;Password=gt;Persist Security Info=true;Pooling=false";
	public const string Root = "http://127.0.0.1:8080/";

	public static string Get(string path) { return Send(path, null); }

	public static string Post(string path, string body) { return Send(path, body); }

	static string Send(string path, string body)
	{
		var req = (HttpWebRequest)WebRequest.Create(Root + path);
		req.CookieContainer = Cookies;
		if (body != null)
		{
			req.Method = "POST";
			req.ContentType = "text/xml";
			byte[] b = Encoding.UTF8.GetBytes(body);
			using (var s = req.GetRequestStream()) s.Write(b, 0, b.Length);
		}
		try
		{
			using (var resp = (HttpWebResponse)req.GetResponse())
			using (var r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8)) return r.ReadToEnd();
		}
		catch (WebException e) when (e.Response != null)
		{
			using (var r = new StreamReader(e.Response.GetResponseStream())) throw new WebException(r.ReadToEnd(), e);
		}
	}

	static readonly CookieContainer Cookies = new CookieContainer();

	/// Runs SQL (values as parameters @p0, @p1, ...) and returns the first table.
	public static DataTable Sql(string sql, params object[] values)
	{
		using (var cn = new SqlConnection(DBStr))
		using (var cmd = new SqlCommand(sql, cn))
		{
			for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
			var ds = new DataSet();
			new SqlDataAdapter(cmd).Fill(ds);
			return ds.Tables.Count > 0 ? ds.Tables[0] : null;
		}
	}

	public static object Scalar(string sql, params object[] values)
	{
		var t = Sql(sql, values);
		return t != null && t.Rows.Count > 0 ? t.Rows[0][0] : null;
	}

	public static XmlDocument Xml(string text)
	{
		var doc = new XmlDocument();
		doc.LoadXml(text);
		return doc;
	}

	public static XmlNamespaceManager Ns(XmlDocument doc)
	{
		return renrato.Components.common.ConvertXml.getNamespaceManager_rsz(doc.NameTable);
	}
}
