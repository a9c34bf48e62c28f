using System;
using Xunit;

// One request per page kind, through HTTP as the host runs the pages.
public class PageTests
{
	[Fact]
	public void Header_page_shows_the_document_its_history_and_the_company_flags()
	{
		Web.Sql("delete from agtgetmath where getmatno='PGT1';delete from agtgetmathist where getmatno='PGT1'");
		Web.Sql("insert into agtgetmath(getmatno,refno,vendno) values('PGT1',@p0,'V9');insert into agtgetmathist(getmatno,dotype,editmode) values('PGT1','STEP9','1')", "REF-PG");
		string flag = Convert.ToString(Web.Scalar("select getqtyoversto from asycomppara2"));
		string html = Web.Get("alroto/GT/agtgetMatEdit.aspx?editmode=2&getmatno=PGT1&flowtype=0");
		Assert.Contains("id=\"h_refno\">REF-PG<", html);
		Assert.Contains("<td>STEP9</td>", html);
		Assert.Contains("id=\"getqtyoversto\">" + flag + "<", html);
		Assert.Contains("材料申領單", html);
	}

	[Fact]
	public void List_and_search_pages_open_in_both_applications()
	{
		Assert.Contains("材料申領單列表", Web.Get("alroto/GT/agtgetMatList.aspx"));
		Assert.Contains("材料申領單", Web.Get("GT/alroto/GT/agtgetMatprtSearch.aspx?no=1"));
	}

	[Fact]
	public void Approval_page_lists_the_users_entries()
	{
		Web.Sql("delete from aacvoluser where volno='PGVOL'");
		Web.Sql("insert into aacvoluser(userno,rgttype,volno,volname,sortno) values('admin','USERRGT','PGVOL',@p0,9)", "Page volume");
		string html = Web.Get("alroto/GT/agtgetbackeditmodu.aspx?chName=T1&modno=M1");
		Assert.Contains("<td>PGVOL</td><td>Page volume</td>", html);
		Assert.Contains("id=\"title\">T1<", html);
	}
}
