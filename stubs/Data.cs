// Stand-in for the suite's framework: the data layer over SQLite. A folder holds one database file per
// schema, attached under the schema's name; components map to tables through DataMap attributes, and
// the same mapping resolves common ids ("Entity.Ref.Property") into joins and columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;
using Welririx.Core.Data.Paging;
using Welririx.Core.DataMapping;

namespace Welririx.Core.Data
{
	public class DataProvider
	{
		public static DataProvider Default;

		public DataProvider(string folder)
		{
			Folder = folder;
		}

		public string Folder { get; private set; }

		internal SqliteConnection Open()
		{
			SqliteConnection conn = new SqliteConnection("Data Source=:memory:");
			conn.Open();
			foreach (string file in Directory.GetFiles(Folder, "*.db"))
			{
				using (SqliteCommand cmd = new SqliteCommand("ATTACH DATABASE @file AS " + Path.GetFileNameWithoutExtension(file), conn))
				{
					cmd.Parameters.AddWithValue("@file", file);
					cmd.ExecuteNonQuery();
				}
			}
			return conn;
		}
	}

	public enum ComparisonOperator
	{
		Equal,
		NotEqual,
		GreaterThanOrEqual,
		LessThanOrEqual,
		Like,
		In,
		InSelect
	}

	public abstract class DBOperative
	{
		/// <summary>The column or expression this operative names.</summary>
		internal abstract string Expression(CDBSchema schema);

		/// <summary>The condition this operative sets, its values added to the list.</summary>
		internal abstract string Condition(CDBSchema schema, List<object> values);
	}

	public class DBOperativeCollection : List<DBOperative>
	{
		internal string Where(CDBSchema schema, List<object> values)
		{
			string sql = "";
			foreach (DBOperative op in this)
			{
				sql += (sql == "" ? " WHERE " : " AND ") + op.Condition(schema, values);
			}
			return sql;
		}
	}

	public class IDOperativeByCommonID : DBOperative
	{
		private static readonly string[] s_Operators = { " = ", " <> ", " >= ", " <= ", " LIKE " };
		private readonly string m_CommonID;
		private readonly ComparisonOperator m_Operator;
		private readonly object m_Value;

		public IDOperativeByCommonID(string module, string commonId)
			: this(module, commonId, ComparisonOperator.Equal, null)
		{
		}

		public IDOperativeByCommonID(string module, string commonId, ComparisonOperator op, object value)
		{
			m_CommonID = commonId;
			m_Operator = op;
			m_Value = value;
		}

		internal override string Expression(CDBSchema schema)
		{
			return schema.Column(m_CommonID);
		}

		internal override string Condition(CDBSchema schema, List<object> values)
		{
			IEnumerable<object> list = m_Operator >= ComparisonOperator.In ? ((IEnumerable)m_Value).Cast<object>() : new[] { m_Value };
			List<string> names = new List<string>();
			foreach (object value in list)
			{
				names.Add("@p" + values.Count);
				values.Add(value);
			}
			if (m_Operator >= ComparisonOperator.In)
				return Expression(schema) + " IN (" + string.Join(", ", names) + ")";
			return Expression(schema) + s_Operators[(int)m_Operator] + names[0];
		}
	}

	public class IDOperativeRawValue : DBOperative
	{
		private readonly string m_Expression;

		public IDOperativeRawValue(string expression)
		{
			m_Expression = expression;
		}

		internal override string Expression(CDBSchema schema)
		{
			return m_Expression;
		}

		internal override string Condition(CDBSchema schema, List<object> values)
		{
			return m_Expression;
		}
	}

	/// <summary>
	/// The FROM clause of a query: an entity's table under its own name, and a join for each reference
	/// that a common id passes through.
	/// </summary>
	public class CDBSchema
	{
		private readonly Dictionary<string, string> m_Aliases = new Dictionary<string, string>();

		internal CDBSchema(Type root)
		{
			Root = root;
			string table = DataMap.Of(root).Name;
			m_Aliases[""] = table.Substring(table.IndexOf('.') + 1);
			From = table + " " + m_Aliases[""];
		}

		internal Type Root { get; private set; }
		internal string From { get; private set; }

		internal static Type Entity(string module, string entity)
		{
			return ServerApplication.FindType("Welririx." + module + "." + entity);
		}

		/// <summary>The column of "Entity.Ref.Ref.Property", joining each reference on the way.</summary>
		internal string Column(string commonId)
		{
			string[] names = commonId.Split('.');
			Type type;
			string alias = Join(names, names.Length - 1, out type);
			return alias + "." + DataMap.Of(type.GetProperty(names[names.Length - 1])).Name;
		}

		/// <summary>Joins the references names[1..count-1] and gives the alias of the last.</summary>
		internal string Join(string[] names, int count, out Type type)
		{
			type = Root;
			string alias = m_Aliases[""];
			string path = "";
			for (int i = 1; i < count; i++)
			{
				PropertyInfo prop = type.GetProperty(names[i]);
				Type target = DataMap.EntityType(prop.PropertyType);
				path += "." + names[i];
				string joined;
				if (!m_Aliases.TryGetValue(path, out joined))
				{
					joined = "J" + m_Aliases.Count;
					DataMap map = DataMap.Of(target);
					From += " LEFT JOIN " + map.Name + " " + joined + " ON " + joined + "." + map.Key + " = " + alias + "." + DataMap.Of(prop).Name;
					m_Aliases[path] = joined;
				}
				alias = joined;
				type = target;
			}
			return alias;
		}
	}

	public class SchemaLoader
	{
		public Result GenerateSchemaByCommonID(string module, string entity, ref CDBSchema schema)
		{
			Type type = CDBSchema.Entity(module, entity);
			if (type == null) return new Result(-1, ResultSeverity.Error, "Unknown entity " + module + "." + entity);
			schema = new CDBSchema(type);
			return Result.Success;
		}

		/// <summary>Joins the schema's reference to the named entity.</summary>
		public Result AddToSchemaByCommonID(string module, string entity, ref CDBSchema schema)
		{
			Type type = CDBSchema.Entity(module, entity);
			foreach (PropertyInfo prop in schema.Root.GetProperties())
			{
				if (DataMap.Of(prop) != null && DataMap.EntityType(prop.PropertyType) == type)
				{
					schema.Join(new[] { schema.Root.Name, prop.Name }, 2, out type);
					return Result.Success;
				}
			}
			return new Result(-1, ResultSeverity.Error, schema.Root.Name + " has no reference to " + entity);
		}

		/// <summary>Joins what the where ops name.</summary>
		public Result AddBestEffortSchemaInformation(DBOperativeCollection where, ref CDBSchema schema)
		{
			where.Where(schema, new List<object>());
			return Result.Success;
		}
	}

	public class DataSource
	{
		private CDBSchema m_Schema;
		private DataProvider m_Provider;

		public Result Init(CDBSchema schema, DataProvider provider)
		{
			m_Schema = schema;
			m_Provider = provider;
			return Result.Success;
		}

		/// <summary>Sums the column over the rows that the where ops select; a raw value is summed as written.</summary>
		public Result SelectSum(DBOperativeCollection columns, DBOperativeCollection where, ref double sum)
		{
			DataSet ds = null;
			Result res = Query(columns.Select(c => c is IDOperativeRawValue ? c.Expression(m_Schema) : "SUM(" + c.Expression(m_Schema) + ")"), where, "", ref ds);
			if (res.IsSuccess)
			{
				object value = ds.Tables[0].Rows[0][0];
				sum = value == DBNull.Value ? 0 : Convert.ToDouble(value);
			}
			return res;
		}

		/// <summary>Selects the columns, each under its alias, of the rows that the where ops select.</summary>
		internal Result Select(IEnumerable<KeyValuePair<string, string>> columns, DBOperativeCollection where, string orderBy, ref DataViewPager result)
		{
			DataSet ds = null;
			Result res = Query(columns.Select(c => m_Schema.Column(c.Value) + " AS " + c.Key), where, " ORDER BY " + orderBy, ref ds);
			if (res.IsSuccess)
			{
				result = new DataViewPager(ds.Tables[0], where);
				if (result.Count == 0) res = Result.NoDataFound;
			}
			return res;
		}

		/// <summary>Selects the expressions from the schema where the ops hold; the joins they need are added first.</summary>
		internal Result Query(IEnumerable<string> expressions, DBOperativeCollection where, string tail, ref DataSet result)
		{
			string select = string.Join(", ", expressions);
			List<object> values = new List<object>();
			string sWhere = where.Where(m_Schema, values);
			return DataServices.ExecSQL(m_Provider, "SELECT " + select + " FROM " + m_Schema.From + sWhere + tail, values.ToArray(), ref result);
		}
	}
}

namespace Welririx.Core.Data.Paging
{
	public class SearchDataSet : DataSet
	{
		public DBOperativeCollection WhereOps { get; set; }
	}

	public class SearchDataTable : DataTable
	{
		public new SearchDataSet DataSet { get { return (SearchDataSet)base.DataSet; } }
	}

	/// <summary>A search's rows, with the where ops that selected them.</summary>
	public class DataViewPager : DataView
	{
		public DataViewPager(DataTable rows, DBOperativeCollection where)
			: base(new SearchDataTable())
		{
			SearchDataSet set = new SearchDataSet { WhereOps = where };
			set.Tables.Add(Table);
			Table.Load(rows.CreateDataReader());
		}

		public new SearchDataTable Table { get { return (SearchDataTable)base.Table; } }
	}
}

namespace Welririx.Core.DataMapping
{
	/// <summary>
	/// On a component class: its table ("SCHEMA.TABLE") and key column. On a property: its column; a
	/// property of a component type is a reference, its column holding the referenced key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class DataMap : Attribute
	{
		public DataMap(string name)
			: this(name, null)
		{
		}

		public DataMap(string name, string key)
		{
			Name = name;
			Key = key;
		}

		public string Name { get; private set; }
		public string Key { get; private set; }

		public static DataMap Of(MemberInfo member)
		{
			return (DataMap)GetCustomAttribute(member, typeof(DataMap));
		}

		/// <summary>The component class behind a property type: the class itself, or the one implementing the interface.</summary>
		public static Type EntityType(Type type)
		{
			return type.IsInterface ? type.Assembly.GetTypes().First(t => t.IsClass && type.IsAssignableFrom(t)) : type;
		}

		public static PropertyInfo KeyProperty(Type type)
		{
			string key = Of(type).Key;
			return type.GetProperties().First(p => Of(p) != null && Of(p).Name == key);
		}
	}
}

namespace Welririx.Core.Business
{
	using Welririx.Core.Data;

	/// <summary>A component loaded through its DataMap; references load with it and are never null.</summary>
	public abstract class BusinessComponent
	{
		public bool IsLoaded { get; private set; }

		public virtual Result LoadByKey()
		{
			return LoadBy(DataMap.Of(GetType()).Key, DataMap.KeyProperty(GetType()).GetValue(this));
		}

		protected Result LoadBy(string column, object value)
		{
			DataSet ds = null;
			Result res = DataServices.ExecSQL(DataProvider.Default, "SELECT * FROM " + DataMap.Of(GetType()).Name + " WHERE " + column + " = @p0", new[] { value }, ref ds);
			IsLoaded = res.IsSuccess && ds.Tables[0].Rows.Count > 0;
			if (!IsLoaded) return res.IsSuccess ? Result.NoDataFound : res;

			DataRow row = ds.Tables[0].Rows[0];
			foreach (PropertyInfo prop in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				DataMap map = DataMap.Of(prop);
				object field = map == null ? DBNull.Value : row[map.Name];
				if (field == DBNull.Value) continue;
				BusinessComponent reference = prop.GetValue(this) as BusinessComponent;
				if (reference != null)
				{
					PropertyInfo key = DataMap.KeyProperty(reference.GetType());
					key.SetValue(reference, Convert.ChangeType(field, key.PropertyType));
					Result loaded = reference.LoadByKey();
					if (!loaded.IsSuccess) return loaded;
				}
				else if (prop.PropertyType.IsEnum)
				{
					prop.SetValue(this, Enum.ToObject(prop.PropertyType, field is string ? (int)((string)field)[0] : field));
				}
				else
				{
					prop.SetValue(this, Convert.ChangeType(field, prop.PropertyType));
				}
			}
			return res;
		}
	}

	public class BusinessCollection<T> : List<T> where T : BusinessComponent, new()
	{
		/// <summary>Loads every component that the where ops select.</summary>
		public Result Load(DBOperativeCollection where)
		{
			CDBSchema schema = new CDBSchema(typeof(T));
			PropertyInfo key = DataMap.KeyProperty(typeof(T));
			DataSource source = new DataSource();
			source.Init(schema, DataProvider.Default);
			DataSet ds = null;
			Result res = source.Query(new[] { schema.Column(typeof(T).Name + "." + key.Name) }, where, "", ref ds);
			Clear();
			for (int i = 0; res.IsSuccess && i < ds.Tables[0].Rows.Count; i++)
			{
				T item = new T();
				key.SetValue(item, Convert.ChangeType(ds.Tables[0].Rows[i][0], key.PropertyType));
				res += item.LoadByKey();
				Add(item);
			}
			return res.IsSuccess && Count == 0 ? Result.NoDataFound : res;
		}
	}
}
