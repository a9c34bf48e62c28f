using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.AC
{
	public static class VaacVolUserList
	{
		/// <summary>Entries (volno, volname) of this thread's last GetVolUsers call, for binding to a Repeater: a request
		/// that binds after its own call gets its own list while other requests run.</summary>
		[System.ThreadStatic]
		public static DataView VolUsers;

		/// <summary>Fills VolUsers with the entries of right kind rgttype (e.g. "USERRGT") that userno holds, by sortno.</summary>
		public static void GetVolUsers(string DBStr, string rgttype, string deptno, string userno, string volno, string volname, int level, string active, string remark)
		{
			VolUsers = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, "select volno,volname from aacvoluser where userno=@userno and rgttype=@rgttype order by sortno",
				new SqlParameter("@userno", userno ?? ""), new SqlParameter("@rgttype", rgttype)).Tables[0].DefaultView;
		}
	}
}
