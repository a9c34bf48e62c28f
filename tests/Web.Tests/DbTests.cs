using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using Xunit;

// The project's SqlHelper against the database through the SQL Server stand-in.
public class DbTests
{
	[Fact]
	public void SqlHelper_commits_one_document_and_rolls_another_back()
	{
		Web.Sql("delete agtgetmath where getmatno like 'DBT%';delete agtgetmati where getmatno like 'DBT%'");
		SqlCommand cmd = SqlHelper.GetTranCommand1(Web.DBStr);
		cmd.CommandText = "insert agtgetmath(getmatno,refno) values('DBT1',N'R1');insert agtgetmati(getmatno,partno,sortno,qty) values('DBT1','P1',1,2)";
		cmd.ExecuteNonQuery();
		cmd.CommandText = "insert agtgetmati(getmatno,partno,sortno,qty) values('DBT1','P2',2,@qty)";
		cmd.Parameters.AddWithValue("@qty", 3.5);
		cmd.ExecuteNonQuery();
		SqlHelper.SqlCommit(cmd);
		SqlHelper.SqlRollback(cmd);

		cmd = SqlHelper.GetTranCommand1(Web.DBStr);
		cmd.CommandText = "insert agtgetmath(getmatno) values('DBT2')";
		cmd.ExecuteNonQuery();
		SqlHelper.SqlRollback(cmd);

		DataTable t = SqlHelper.ExecuteDataset(Web.DBStr, CommandType.Text,
			"select a.getmatno, b.partno, b.qty from agtgetmath a inner join agtgetmati b on a.getmatno=b.getmatno where a.getmatno like 'DBT%' order by b.sortno").Tables[0];
		Assert.Equal(2, t.Rows.Count);
		Assert.Equal("P2", t.Rows[1]["partno"]);
		Assert.Equal(3.5m, t.Rows[1]["qty"]);
		Assert.Null(Web.Scalar("select getmatno from agtgetmath where getmatno='DBT2'"));
	}
}
