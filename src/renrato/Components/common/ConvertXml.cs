using System;
using System.Data;
using System.Globalization;
using System.Xml;

namespace renrato.Components.common
{
	/// <summary>
	/// DataSet → ADO rowset XML (rs:data/z:row, one attribute per column), without XML declaration.
	/// </summary>
	public static class ConvertXml
	{
		private const string Skeleton = "<xml xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data /></xml>";
		private const string ZNs = "#RowsetSchema";

		public static XmlNamespaceManager getNamespaceManager_rsz(XmlNameTable nt)
		{
			XmlNamespaceManager ns = new XmlNamespaceManager(nt);
			ns.AddNamespace("s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
			ns.AddNamespace("dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
			ns.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
			ns.AddNamespace("z", ZNs);
			return ns;
		}

		/// <summary>Attribute text: "" for null, GUID without braces, dates yyyy-MM-dd HH:mm:ss, invariant numbers.</summary>
		private static string Format(object v)
		{
			if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			if (v is Guid) return ((Guid)v).ToString("D").ToUpperInvariant();
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		/// <summary>Appends one z:row per row of the first table to parent.</summary>
		private static void AppendRows(XmlElement parent, DataSet ds)
		{
			if (ds.Tables.Count == 0) return;
			DataTable t = ds.Tables[0];
			foreach (DataRow r in t.Rows)
			{
				XmlElement row = parent.OwnerDocument.CreateElement("z", "row", ZNs);
				foreach (DataColumn c in t.Columns) row.SetAttribute(c.ColumnName, Format(r[c]));
				parent.AppendChild(row);
			}
		}

		public static XmlDocument NodesToAttributes(DataSet ds)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Skeleton);
			AppendRows((XmlElement)doc.DocumentElement.FirstChild, ds);
			return doc;
		}

		public static string NodesToAttributes2(DataSet ds)
		{
			return NodesToAttributes(ds).InnerXml;
		}

		public static XmlDocument ConvertXmlDocument(DataSet ds)
		{
			return NodesToAttributes(ds);
		}

		/// <summary>Header rows in rs:data; all detail rows as z:row children of the first header row.</summary>
		public static XmlDocument AddChildNodes(DataSet header, DataSet detail)
		{
			XmlDocument doc = NodesToAttributes(header);
			XmlElement first = doc.DocumentElement.FirstChild.FirstChild as XmlElement;
			if (first != null) AppendRows(first, detail);
			return doc;
		}

		public static string AddChildNodes2(DataSet header, DataSet detail)
		{
			return AddChildNodes(header, detail).InnerXml;
		}
	}
}
