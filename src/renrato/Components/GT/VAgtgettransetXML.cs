/*
 * Reads and writes one set: a header row in agtgettranseth plus ordered item rows in
 * agtgettranseti, both keyed by setid. Getitem runs two parameterized queries and passes both
 * DataSets to ConvertXml.AddChildNodes2 to build a single XML string. SaveItem reads a posted
 * XmlDocument, applies an insert, update or delete to the header based on the editmode attribute,
 * and then rewrites the items, all in one transaction. Both methods return a plain string: the XML
 * or "ok" on success, or the exception message on failure, so callers can only tell the outcomes
 * apart by content.
 */
using System;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.GT
{
	public class VAgtgettransetXML
	{
        public VAgtgettransetXML()
        { }
                                /// <summary>
                                /// A null setid is sent as an empty string, so it queries rows
                                /// whose setid is empty instead of throwing. On any exception the
                                /// caller gets e.Message in place of XML.
                                /// </summary>
                                public static string Getitem(string setid, string DBStr)
                        {
                                DataSet ds=null;
                                DataSet ds1=null;
				try
				{
                                        ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select * from agtgettranseth where setid=@setid", new SqlParameter("@setid", setid ?? ""));
                                        // Ordering by sortno makes the item nodes in the built XML
                                        // follow their sort order.
                                        ds1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select a.* from agtgettranseti a where a.setid=@setid order by sortno", new SqlParameter("@setid", setid ?? ""));
                                        return ConvertXml.AddChildNodes2(ds, ds1);
				}
				catch(Exception e)
				{
					return e.Message;
				}finally
                                {
                                        // The DataSets are disposed only after AddChildNodes2 has
                                        // returned its string, so the XML is complete before
                                        // disposal.
                                        if (ds != null)
                                                ds.Dispose();
                                        if (ds1 != null)
                                                ds1.Dispose();
                                }
			}
                                /// <summary>
                                /// Returns "ok" after a commit, or the exception message after a
                                /// rollback.
                                /// </summary>
                                public static string SaveItem(XmlDocument lDom, string DBStr)
                        {
                                XmlElement element;
                                string sqlstr = "", result = "", setid = "";
                                SqlCommand tran1 = null;

				try
				{
                                         XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                                        // Only the first z:row directly under rs:data is treated
                                        // as the header. Its setid is reused for every statement
                                        // below, including the item inserts.
                                        element = (XmlElement)lDom.SelectSingleNode("//rs:data/z:row",nsmgr);
                                        setid = element.GetAttribute("setid");

                                        // Every command below runs on tran1.Transaction, so the
                                        // header and item changes commit or fail together.
                                        tran1 = SqlHelper.GetTranCommand1(DBStr);
                                        // Mode "1" inserts the header, "2" updates it and stamps
                                        // lasteditdt with the server time, and "3" deletes the
                                        // header and its items. Any other value changes no header
                                        // but still reaches the item rewrite below.
                                        switch (element.GetAttribute("editmode"))
					{
						case "1":	//新建
							sqlstr = "insert agtgettranseth(setid,setname,volno,remark,createby,lasteditby) values(@setid,@setname,@volno,@remark,@createby,@lasteditby)";
                            SqlHelper.ExecuteNonQuery(tran1.Transaction, CommandType.Text, sqlstr,
                                new SqlParameter("@setid", setid),
                                new SqlParameter("@setname", element.GetAttribute("setname")),
                                new SqlParameter("@volno", element.GetAttribute("volno")),
                                new SqlParameter("@remark", element.GetAttribute("remark")),
                                new SqlParameter("@createby", element.GetAttribute("createby")),
                                new SqlParameter("@lasteditby", element.GetAttribute("lasteditby")));
							break;

						case "2":
							sqlstr = "update agtgettranseth set setname=@setname,volno=@volno,remark=@remark,lasteditby=@lasteditby,lasteditdt=getdate() where setid=@setid";
							SqlHelper.ExecuteNonQuery(tran1.Transaction, CommandType.Text, sqlstr,
                                new SqlParameter("@setid", setid),
                                new SqlParameter("@setname", element.GetAttribute("setname")),
                                new SqlParameter("@volno", element.GetAttribute("volno")),
                                new SqlParameter("@remark", element.GetAttribute("remark")),
                                new SqlParameter("@lasteditby", element.GetAttribute("lasteditby")));
							break;

						case "3":
							sqlstr = "delete agtgettranseth where setid=@setid";
							SqlHelper.ExecuteNonQuery(tran1.Transaction, CommandType.Text, sqlstr, new SqlParameter("@setid", setid));
							sqlstr = "delete agtgettranseti where setid=@setid";
                            SqlHelper.ExecuteNonQuery(tran1.Transaction, CommandType.Text, sqlstr, new SqlParameter("@setid", setid));
							break;
					}

                    // Items are replaced wholesale rather than merged. For example, an update that
                    // carries two nested rows leaves exactly those two item rows, however many
                    // existed before.
                    if (element.GetAttribute("editmode") != "3")
                    {
                                        sqlstr = "delete agtgettranseti where setid=@setid";
                        SqlHelper.ExecuteNonQuery(tran1.Transaction, CommandType.Text, sqlstr, new SqlParameter("@setid", setid));

                        // Selects rows nested inside any z:row. A child's own setid attribute is
                        // ignored in favour of the header's setid.
                        XmlNodeList iNodeList = lDom.SelectNodes("//z:row/z:row", nsmgr);
                        for (int i = 0; i < iNodeList.Count; i++)
                        {
                                element = (XmlElement)iNodeList[i];
                                // Attribute values are passed as strings, and an absent attribute
                                // yields an empty string. Conversion to the column types is left
                                // to the database.
                                sqlstr = "insert agtgettranseti(setid,webid,compid,sortno,volno,rate,curcode,odotlen,pdotlen)values(@setid,@webid,@compid,@sortno,@volno,@rate,@curcode,@odotlen,@pdotlen)";
                                SqlHelper.ExecuteNonQuery(tran1.Transaction, CommandType.Text, sqlstr,
                                        new SqlParameter("@setid", setid),
                                        new SqlParameter("@webid", element.GetAttribute("webid")),
                                        new SqlParameter("@compid", element.GetAttribute("compid")),
                                        new SqlParameter("@sortno", element.GetAttribute("sortno")),
                                        new SqlParameter("@volno", element.GetAttribute("volno")),
                                        new SqlParameter("@rate", element.GetAttribute("rate")),
                                        new SqlParameter("@curcode", element.GetAttribute("curcode")),
                                        new SqlParameter("@odotlen", element.GetAttribute("odotlen")),
                                        new SqlParameter("@pdotlen", element.GetAttribute("pdotlen")));
                        }
                    }

                         // The commit runs only after the header statement and every item insert
                         // have succeeded.
                         SqlHelper.SqlCommit(tran1);

					result = "ok";
				}
				catch(Exception e)
				{
					// Rolling back undoes any partial header or item changes, so the stored set
					// stays consistent with its state before the call.
					SqlHelper.SqlRollback(tran1);
					result = e.Message;
				}
				return result;
			}
        }
}
