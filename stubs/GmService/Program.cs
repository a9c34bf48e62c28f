// Stand-in for the remote GM service of another installation: the SOAP service at http://host:port/alroto/gm
// that VAgtgetmat.FlowConfirm calls through amcxlstoresearchservice.SendXml(xml, "savetb", compid, host, port)
// to hand over a signed material requisition. It is not that service: it stores nothing, it only checks the
// posted rowset document (one header row mytable='agtgetmath', its lines mytable='agtgetmati', optional batch
// rows mytable='ainstoibatgtget') and answers "ok", or an error text when the document is unusable.
// Each call is also written to stdout as one line. Usage: dotnet GmService.dll --port N (listens on 127.0.0.1).
using System.Globalization;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

int port = 8090;
for (int i = 0; i < args.Length - 1; i++) if (args[i] == "--port") port = int.Parse(args[i + 1]);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"GM stand-in listening on http://127.0.0.1:{port}/alroto/gm");
while (true)
{
	var ctx = listener.GetContext();
	try { Handle(ctx); } catch (Exception e) { Console.WriteLine("error " + e.Message); }
	ctx.Response.Close();
}

static void Handle(HttpListenerContext ctx)
{
	var res = ctx.Response;
	if (ctx.Request.Url.AbsolutePath.TrimEnd('/') != "/alroto/gm" || ctx.Request.HttpMethod != "POST") { res.StatusCode = (int)HttpStatusCode.NotFound; return; }
	string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
	var env = new XmlDocument();
	XmlElement call = null;
	try { env.LoadXml(body); call = env.DocumentElement?.SelectSingleNode("*[local-name()='Body']/*[local-name()='SendXml']") as XmlElement; }
	catch (XmlException) { }
	if (call == null) { res.StatusCode = (int)HttpStatusCode.BadRequest; Console.WriteLine("not a SendXml call"); return; }
	var p = call.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText).ToArray();
	string result = p.Length < 3 ? "er:SendXml needs xml, type and compid" : Check(p[0], p[1], p[2]);
	string soap = env.DocumentElement.NamespaceURI;
	string xml = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{soap}\"><soap:Body>" +
		$"<SendXmlResponse xmlns=\"{call.NamespaceURI}\"><SendXmlResult>{SecurityElement.Escape(result)}</SendXmlResult></SendXmlResponse></soap:Body></soap:Envelope>";
	byte[] b = Encoding.UTF8.GetBytes(xml);
	res.ContentType = (soap.Contains("2003/05") ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
	res.ContentLength64 = b.Length;
	res.OutputStream.Write(b, 0, b.Length);
}

// Checks a transferred requisition; the printed line lets a caller see what arrived.
static string Check(string text, string type, string compid)
{
	if (type != "savetb") return "er:unknown transfer type " + type;
	var doc = new XmlDocument();
	try { doc.LoadXml(text); } catch (XmlException e) { return "er:not xml: " + e.Message; }
	var ns = new XmlNamespaceManager(doc.NameTable);
	ns.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
	ns.AddNamespace("z", "#RowsetSchema");
	var rows = doc.SelectNodes("//rs:data/z:row", ns).OfType<XmlElement>().ToList();
	var heads = rows.Where(r => r.GetAttribute("mytable") == "agtgetmath").ToList();
	if (heads.Count != 1 || heads[0].GetAttribute("getmatno").Trim() == "") return "er:no requisition header";
	string no = heads[0].GetAttribute("getmatno").Trim();
	var lines = rows.Where(r => r.GetAttribute("mytable") == "agtgetmati").ToList();
	if (lines.Count == 0) return "er:requisition " + no + " has no lines";
	var qtys = new List<string>();
	foreach (var l in lines)
	{
		if (l.GetAttribute("getmatno").Trim() != no || l.GetAttribute("partno").Trim() == "" ||
			!decimal.TryParse(l.GetAttribute("qty"), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal q))
			return "er:bad line " + l.GetAttribute("sortno");
		qtys.Add(l.GetAttribute("partno") + "=" + ((double)q).ToString(CultureInfo.InvariantCulture));
	}
	string other = rows.Select(r => r.GetAttribute("mytable")).FirstOrDefault(t => t != "agtgetmath" && t != "agtgetmati" && t != "ainstoibatgtget");
	if (other != null) return "er:unknown row " + other;
	Console.WriteLine($"savetb {compid} {no} {string.Join(" ", qtys)}");
	return "ok";
}
