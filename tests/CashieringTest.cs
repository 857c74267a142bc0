/*
 * Each test gets a new temp folder with two SQLite files, ACCESSCONTROL.db and CASHIERING.db,
 * built from the SQL scripts plus seed rows, and DataProvider.Default is pointed at that folder so
 * every framework query attaches both files under those schema names. The helpers drive a
 * UserSession: Open signs a user in and then opens a Cashiering applet by its short name. Value,
 * Disabled, Rows and Last read back the state of the top applet. Dispose deletes the folder after
 * each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Cashiering.Tests
{
	/// <summary>
	/// A site in a new database folder: clerk (E100) and boss (E200, supervisor, may reverse payments in
	/// group Main) and lead (supervisor without that right) can see group Main, nobody group Back.
	/// Drawer 1000 sits at register R1 (Main), 1001 at R2 (Back), 1002 at R3 (Main).
	/// </summary>
	public abstract class CashieringTest : IDisposable
	{
		/// <summary>
		/// The folder name is a GUID in its 32-digit N form; xUnit builds a new instance for each
		/// test, so every test gets its own databases.
		/// </summary>
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		protected readonly UserSession Session = new UserSession();

		protected CashieringTest()
		{
			Directory.CreateDirectory(m_Folder);
			// The file name becomes the attach name in DataProvider.Open, so these tables are
			// reached as ACCESSCONTROL.*; access item 11 (reverse payment) is granted only to user
			// 2, boss.
			Exec("ACCESSCONTROL", File.ReadAllText("ACCESSCONTROL.sql") + @"
				INSERT INTO EMPLOYEE VALUES (1, 'E100', 0), (2, 'E200', 1), (3, 'E300', 1);
				INSERT INTO USERS VALUES (1, 'clerk', 'pw', 1), (2, 'boss', 'secret', 2), (3, 'lead', 'pw', 3);
				INSERT INTO ACCESSITEM VALUES (10, 'Cashiering/Register Groups/Main'), (20, 'Cashiering/Register Groups/Back'),
					(11, 'Cashiering/Register Groups/Main/Payment Distribution/Reverse Payment');
				INSERT INTO USERACCESS VALUES (1, 10), (2, 10), (2, 11), (3, 10);");
			// Transaction 3 is of type N, 4 is on drawer 1001 in group Back, and 5 ends in 1,
			// which the void tests treat as already voided; drawer 1002's third column 2 links it
			// to E200.
			Exec("CASHIERING", File.ReadAllText("CASHIERING.sql") + @"
				INSERT INTO CASHIERINGSETUP VALUES (1000, 1);
				INSERT INTO REGISTERGROUPSETUP VALUES (1, 'Main', 10), (2, 'Back', 20);
				INSERT INTO CASHREGISTER VALUES (1000, 'R1', 1), (1001, 'R2', 2), (1002, 'R3', 1);
				INSERT INTO CASHDRAWER VALUES (1000, 1000, 1), (1001, 1001, 1), (1002, 1002, 2);
				INSERT INTO REGISTERTRANSACTION (REGTRANNO, TRANTYPE, CASHDRAWERKEY, CASHREGISTERKEY) VALUES
					(1, 'P', 1000, 1000), (2, 'P', 1000, 1000), (3, 'N', 1000, 1000), (4, 'P', 1001, 1001), (5, 'P', 1000, 1000), (7, 'P', 1002, 1002);
				INSERT INTO DRAWERTRANSACTION VALUES (1, 1, 'P', 25.5, 1000, 1000, 1, 0), (2, 2, 'C', -4.5, 1000, 1000, 1, 0),
					(3, 3, 'N', 100, 1000, 1000, 1, 0), (4, 4, 'P', 40, 1001, 1001, 1, 0), (5, 5, 'P', 10, 1000, 1000, 1, 1),
					(7, 7, 'P', 12, 1002, 1002, 2, 0);");
			// This static is shared by every test, so the assembly disables parallel runs;
			// otherwise one test's folder could replace another's mid-run.
			DataProvider.Default = new DataProvider(m_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_Folder, true);
		}

		protected void Exec(string schema, string sql)
		{
			using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(m_Folder, schema + ".db")))
			{
				conn.Open();
				new SqliteCommand(sql, conn).ExecuteNonQuery();
			}
		}

		protected DataRow Row(string sql)
		{
			DataSet ds = null;
			Assert.True(DataServices.ExecSQL(DataProvider.Default, sql, null, ref ds).IsSuccess);
			// SingleOrDefault gives null when no row is selected and throws when there is more
			// than one, so tests can assert that a row is absent.
			return ds.Tables[0].Rows.Cast<DataRow>().SingleOrDefault();
		}

		protected Result Open(string user, string applet, params object[] args)
		{
			Session.SignIn(user);
			// ServerApplication.FindType loads the assembly named by the first two segments, here
			// Welririx.Cashiering.
			return Session.Open("Welririx.Cashiering." + applet, args);
		}

		protected object Value(string id)
		{
			// Keys are matched by suffix because control ids carry a prefix such as v1_; Single
			// throws unless exactly one key matches.
			return Session.Top.VContext.ControlValues.Keys.Cast<string>().Where(k => k.EndsWith(id)).Select(k => Session.Top.VContext.ControlValues[k]).Single();
		}

		protected bool Disabled(string id)
		{
			return !((System.Web.UI.WebControls.WebControl)Session.Top.FindControl(id)).Enabled;
		}

		/// <summary>The first column of the top applet's grid.</summary>
		protected IEnumerable<long> Rows()
		{
			GridState state = Session.Top.VContext.ControlValues.Values.OfType<GridState>().SingleOrDefault();
			// Null when no grid state exists yet, which the blank-bound test relies on; each row's
			// first column must be a long.
			return state == null ? null : state.Data.Cast<DataRowView>().Select(r => (long)r[0]);
		}

		/// <summary>The arguments of the last command of that type on the top applet's page.</summary>
		protected object[] Last<T>() where T : Command
		{
			T command = Session.Top.Page.Commands.OfType<T>().LastOrDefault();
			// Null when the page has sent no command of that type.
			return command == null ? null : command.Args;
		}
	}
}
