// Stand-in for the vendor framework's data layer (Welririx.Core.Data*): the data provider over
// PostgreSQL (Npgsql), criteria operatives rendered as parameterized WHERE text, the SQL dialect,
// order-by criteria and pagers. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;

namespace Welririx.Core.Data
{
	public enum ComparisonOperator
	{
		Equal,
		EQ = Equal,
		IsNull,
		GreaterThanOrEqualTo,
		LessThanOrEqualTo,
	}

	public enum Concatinator
	{
		AND,
	}

	public enum PlatformVendor
	{
		MSSqlServer,
		Oracle,
	}

	public interface IDataProvider
	{
		PlatformVendor PlatformVendor { get; }
	}

	/// <summary>
	/// PostgreSQL reached with Npgsql; the connection string is WELRIRIX_DB. It reports Oracle, whose
	/// SQL style PostgreSQL reads the same way. Values are passed as parameters @p0, @p1, ...
	/// </summary>
	public class DataProvider : IDataProvider
	{
		public static readonly DataProvider Current = new DataProvider();

		public PlatformVendor PlatformVendor
		{
			get { return PlatformVendor.Oracle; }
		}

		public static string ConnectionString
		{
			get { return Environment.GetEnvironmentVariable("WELRIRIX_DB") ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=welririx"; }
		}

		private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
		{
			NpgsqlCommand command = new NpgsqlCommand(sql, connection);
			for (int i = 0; i < values.Length; i++)
			{
				command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
			}
			return command;
		}

		public DataTable Query(string sql, params object[] values)
		{
			using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
			using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(Command(connection, sql, values)))
			{
				DataTable table = new DataTable();
				adapter.Fill(table);
				return table;
			}
		}

		public object Scalar(string sql, params object[] values)
		{
			using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
			{
				connection.Open();
				object value = Command(connection, sql, values).ExecuteScalar();
				return value is DBNull ? null : value;
			}
		}

		public int Execute(string sql, params object[] values)
		{
			using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
			{
				connection.Open();
				return Command(connection, sql, values).ExecuteNonQuery();
			}
		}
	}

	public abstract class DBOperative
	{
		internal abstract string Render(List<object> values);
	}

	/// <summary>
	/// Operatives side by side are alternatives (OR); a nest is a parenthesised group joined to what
	/// precedes it with its concatinator.
	/// </summary>
	public class DBOperativeCollection : List<DBOperative>
	{
		/// <summary>The WHERE text (without the keyword); its values are added to values as @pN.</summary>
		public string Render(List<object> values)
		{
			string sql = string.Empty;
			foreach (DBOperative operative in this)
			{
				IDOpNestCollection nest = operative as IDOpNestCollection;
				string joint = nest != null ? " " + nest.Concatinator + " " : " OR ";
				sql += (sql.Length > 0 ? joint : string.Empty) + operative.Render(values);
			}
			return sql;
		}
	}

	/// <summary>A comparison of a common id (Table.Column) with a value; IsNull ignores the value.</summary>
	public class IDOperativeByCommonID : DBOperative
	{
		private readonly string commonId;
		private readonly ComparisonOperator op;
		private readonly object value;

		public IDOperativeByCommonID(string productFamily, string commonId, ComparisonOperator op, object value)
		{
			this.commonId = commonId;
			this.op = op;
			this.value = value;
		}

		internal override string Render(List<object> values)
		{
			if (op == ComparisonOperator.IsNull)
			{
				return commonId + " IS NULL";
			}
			values.Add(value);
			return string.Format("{0} {1} @p{2}", commonId, Symbol(op), values.Count - 1);
		}

		/// <summary>The SQL of a comparison: =, &gt;= or &lt;=.</summary>
		internal static string Symbol(ComparisonOperator op)
		{
			return op == ComparisonOperator.GreaterThanOrEqualTo ? ">=" : op == ComparisonOperator.LessThanOrEqualTo ? "<=" : "=";
		}
	}

	public class IDOpNestCollection : DBOperative
	{
		private readonly DBOperativeCollection operatives;

		public IDOpNestCollection(DBOperativeCollection operatives, Concatinator concatinator)
		{
			this.operatives = operatives;
			Concatinator = concatinator;
		}

		internal Concatinator Concatinator { get; private set; }

		internal override string Render(List<object> values)
		{
			return "(" + operatives.Render(values) + ")";
		}
	}
}

namespace Welririx.Core.Data.Provider.Dialect
{
	using Welririx.Core.Data;

	/// <summary>The SQL dialect of the provider: Oracle style, which PostgreSQL reads the same way.</summary>
	public class Dialect
	{
		private static readonly Dialect current = new Dialect();

		public static Dialect Current
		{
			get { return current; }
		}

		public string RenderUpperExpression(string expression, string value)
		{
			return RenderUpperExpression(expression, ComparisonOperator.Equal, value);
		}

		public string RenderUpperExpression(string expression, ComparisonOperator op, string value)
		{
			return string.Format("UPPER({0}) {1} UPPER({2})", expression, IDOperativeByCommonID.Symbol(op), value);
		}

		public string RenderCurrentDateFunction()
		{
			return "CURRENT_DATE";
		}
	}
}

namespace Welririx.Core.Data.Criteria
{
	using System.Linq;

	/// <summary>An order-by criterion; collections evaluate it per item to get the sort key.</summary>
	public class OrderBy
	{
		public object Member { get; private set; }

		public bool Descending { get; private set; }

		public static OrderBy Desc(object member)
		{
			return new OrderBy { Member = member, Descending = true };
		}

		/// <summary>The items in the order of the criterion each gives (descending when it says so).</summary>
		public static List<T> Sort<T>(IEnumerable<T> items, Func<T, OrderBy> criterion)
		{
			List<T> sorted = items.OrderBy(i => criterion(i).Member).ToList();
			if (sorted.Count > 0 && criterion(sorted[0]).Descending)
			{
				sorted.Reverse();
			}
			return sorted;
		}
	}
}

namespace Welririx.Core.Data.Paging
{
	using Welririx.Core.Data;

	public interface IPager
	{
	}

	public class PagerEventArgs : EventArgs
	{
		public PagerEventArgs(IPager pager)
		{
			Pager = pager;
		}

		public IPager Pager { get; private set; }
	}

	public class SortField
	{
		public SortField(string field, OrderByDirection direction)
		{
			Field = field;
			Direction = direction;
		}

		public string Field { get; private set; }

		public OrderByDirection Direction { get; private set; }
	}

	public class PagerTable
	{
		public DataTable DataTable { get; internal set; }
	}

	public class DataViewPager : IPager
	{
		private readonly PagerTable table = new PagerTable();

		public PagerTable Table
		{
			get { return table; }
		}

		/// <summary>Reads the data of the page; grids call it when they load.</summary>
		internal virtual void Fetch()
		{
		}
	}

	/// <summary>
	/// A pager over one select and a WHERE text. Each fetch raises BeforePage, runs the select with the
	/// WHERE text and OrderBy, then raises AfterPage; an exception from a handler fails the fetch.
	/// </summary>
	public class FreeFormPager : DataViewPager
	{
		private readonly string select;
		private readonly string where;
		private readonly object[] values;

		/// <summary>A pager over the select and WHERE text, whose values are @p0, @p1, ...</summary>
		public FreeFormPager(string select, string where, params object[] values)
		{
			this.select = select;
			this.where = where;
			this.values = values;
			OrderBy = string.Empty;
		}

		public DataTable DataTable
		{
			get { return Table.DataTable; }
		}

		public SortField[] CurrentSort { get; internal set; }

		public string OrderBy { get; set; }

		public event EventHandler<PagerEventArgs> AfterPage;

		public event EventHandler<PagerEventArgs> BeforePage;

		internal override void Fetch()
		{
			if (BeforePage != null)
			{
				BeforePage(this, new PagerEventArgs(this));
			}
			string sql = select + (string.IsNullOrWhiteSpace(where) ? string.Empty : " WHERE " + where) + OrderBy;
			Table.DataTable = DataProvider.Current.Query(sql, values);
			if (AfterPage != null)
			{
				AfterPage(this, new PagerEventArgs(this));
			}
		}
	}
}
