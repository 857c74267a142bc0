// Stand-in for the suite's framework: results, conversions, SQL execution, component creation and
// the module strings, as the Cashiering applets call them.
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Resources;
using Mono.Data.Sqlite;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core
{
	public enum ResultSeverity
	{
		Success,
		Information,
		Warning,
		Error
	}

	public class Result
	{
		public static Result Success { get { return new Result(0, ResultSeverity.Success, ""); } }
		public static Result NoDataFound { get { return new Result(100, ResultSeverity.Information, "No data found."); } }

		public Result(int code, ResultSeverity severity, string text)
		{
			Code = code;
			Severity = severity;
			Text = text;
		}

		public int Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public string Text { get; private set; }
		public bool IsSuccess { get { return Severity != ResultSeverity.Error; } }
		public bool IsNoDataFound { get { return Code == NoDataFound.Code; } }

		/// <summary>Keeps the more severe of the two results.</summary>
		public static Result operator +(Result a, Result b)
		{
			return b.Severity > a.Severity ? b : a;
		}
	}

	public static class NullDefault
	{
		public const string StringDefault = "";
	}

	public static class Converter
	{
		public static int CastToInt(object value)
		{
			int i;
			int.TryParse(Convert.ToString(value), out i);
			return i;
		}

		public static string CastToString(object value)
		{
			return value == null || value == DBNull.Value ? "" : value.ToString();
		}
	}

	public static class DataServices
	{
		/// <summary>
		/// Runs the statements in one transaction, the values bound as @p0, @p1, ..., and returns what they select.
		/// </summary>
		public static Result ExecSQL(DataProvider provider, string sql, object[] values, ref DataSet result)
		{
			try
			{
				using (SqliteConnection conn = provider.Open())
				using (SqliteTransaction tran = conn.BeginTransaction())
				using (SqliteCommand cmd = new SqliteCommand(sql, conn, tran))
				{
					for (int i = 0; values != null && i < values.Length; i++)
					{
						object value = values[i] is char || values[i] is decimal ? Convert.ToString(values[i]) : values[i];
						cmd.Parameters.AddWithValue("@p" + i, value ?? DBNull.Value);
					}
					result = new DataSet();
					new SqliteDataAdapter(cmd).Fill(result);
					tran.Commit();
				}
				return Result.Success;
			}
			catch (SqliteException e)
			{
				return new Result(-1, ResultSeverity.Error, e.Message);
			}
		}
	}

	public class LocalStrings
	{
		/// <summary>Reads a string of the caller's module from its resource Welririx.Module.Strings.</summary>
		public Result LoadLocalString(ref string text, object caller, string key)
		{
			Type type = caller.GetType();
			string value = new ResourceManager(type.Namespace + ".Strings", type.Assembly).GetString(key);
			if (value == null) return Result.NoDataFound;
			text = value;
			return Result.Success;
		}
	}

	public static class ServerApplication
	{
		public static readonly LocalStrings Strings = new LocalStrings();

		/// <summary>Finds a type by its full name: the framework's, or a module's from its assembly Welririx.Module.</summary>
		public static Type FindType(string name)
		{
			Type type = typeof(ServerApplication).Assembly.GetType(name);
			int end = name.IndexOf('.', "Welririx.".Length);
			if (type == null && end > 0)
			{
				try { type = Assembly.Load(name.Substring(0, end)).GetType(name); }
				catch (IOException) { }
			}
			return type;
		}

		public static object NewComponent(string name, IAccessUser user)
		{
			Type type = FindType(name);
			return type == null ? null : Activator.CreateInstance(type);
		}

		public static Result NewUserComponent(DataProvider provider, out IAccessUser user)
		{
			user = new AccessUser();
			return Result.Success;
		}

		public static SchemaLoader GetSchemaLoader(DataProvider provider)
		{
			return new SchemaLoader();
		}
	}
}
