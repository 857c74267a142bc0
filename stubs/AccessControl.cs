// Stand-in for the suite's framework: its users, employees and access rights (a sign-in stand-in), kept
// in the ACCESSCONTROL schema (ACCESSCONTROL.sql). Its licence check always refuses.
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.DataMapping;

namespace Welririx.Core.AccessControl
{
	public interface IAccessUser
	{
		string UserName { get; set; }
		int UserKey { get; set; }
		Employee Employee { get; }
		Result Load();
		Result LoadByKey();
		Result ComparePassword(string password, out bool valid);
		bool HaveAccRight(string path);
		bool HasAccess(int accessId);
		bool HasLicense(string product);
		DataProvider GetProvider();
	}

	[DataMap("ACCESSCONTROL.EMPLOYEE", "EMPLOYEEKEY")]
	public class Employee : BusinessComponent
	{
		[DataMap("EMPLOYEEKEY")] public int EmployeeKey { get; set; }
		[DataMap("EMPLOYEEID")] public string EmployeeID { get; set; } = "";
		[DataMap("ISSUPERVISOR")] public bool IsSupervisor { get; set; }
	}

	[DataMap("ACCESSCONTROL.ACCESSITEM", "ACCESSID")]
	public class AccessItem : BusinessComponent
	{
		[DataMap("ACCESSID")] public int AccessId { get; set; }
		[DataMap("PATH")] public string Path { get; set; }
	}

	[DataMap("ACCESSCONTROL.USERS", "USERKEY")]
	public class AccessUser : BusinessComponent, IAccessUser
	{
		[DataMap("USERKEY")] public int UserKey { get; set; }
		[DataMap("USERNAME")] public string UserName { get; set; }
		[DataMap("PASSWORD")] private string Password { get; set; }
		[DataMap("EMPLOYEEKEY")] public Employee Employee { get; } = new Employee();

		/// <summary>Loads the user by UserName.</summary>
		public Result Load()
		{
			return LoadBy("USERNAME", UserName);
		}

		public Result ComparePassword(string password, out bool valid)
		{
			valid = IsLoaded && password == Password;
			return Result.Success;
		}

		public bool HaveAccRight(string path)
		{
			return Granted("I.PATH = @p1", path);
		}

		public bool HasAccess(int accessId)
		{
			return Granted("I.ACCESSID = @p1", accessId);
		}

		/// <summary>The licence check: this stand-in has no licence server and always refuses.</summary>
		public bool HasLicense(string product)
		{
			return false;
		}

		public DataProvider GetProvider()
		{
			return DataProvider.Default;
		}

		private bool Granted(string condition, object value)
		{
			DataSet ds = null;
			Result res = DataServices.ExecSQL(GetProvider(), "SELECT COUNT(*) FROM ACCESSCONTROL.USERACCESS U INNER JOIN ACCESSCONTROL.ACCESSITEM I ON I.ACCESSID = U.ACCESSID WHERE U.USERKEY = @p0 AND " + condition, new object[] { UserKey, value }, ref ds);
			return res.IsSuccess && Converter.CastToInt(ds.Tables[0].Rows[0][0]) > 0;
		}
	}
}
