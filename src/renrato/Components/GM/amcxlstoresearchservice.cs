using System.Web.Services;
using System.Web.Services.Protocols;

namespace renrato.Components.GM
{
	/// <summary>SOAP client of the GM store-search web service of another installation (http://host:port/alroto/gm).</summary>
	[WebServiceBinding(Name = "amcxlstoresearchserviceSoap", Namespace = "http://tempuri.org/")]
	public class amcxlstoresearchservice : SoapHttpClientProtocol
	{
		public amcxlstoresearchservice(string url)
		{
			Url = url;
		}

		/// <summary>Sends a rowset document; the answer starts with "ok" on success, else it is the error text.</summary>
		[SoapDocumentMethod("http://tempuri.org/SendXml", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/",
			Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string SendXml(string xml, string method, string compid, string host, string port)
		{
			return (string)Invoke("SendXml", new object[] { xml, method, compid, host, port })[0];
		}
	}
}
