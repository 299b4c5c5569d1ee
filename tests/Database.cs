using System.Data;
using System.Linq;
using Welririx.Core.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
	/// <summary>Empties every table (keys start at 2 again) and adds rows for a test.</summary>
	public static class Database
	{
		public static void Reset()
		{
			DataTable tables = DataProvider.Current.Query("SELECT tablename FROM pg_tables WHERE schemaname = 'public'");
			string names = string.Join(", ", tables.Rows.Cast<DataRow>().Select(r => (string)r[0]));
			if (names.Length > 0)
			{
				DataProvider.Current.Execute("TRUNCATE " + names + " RESTART IDENTITY CASCADE");
			}
		}

		public static int Insert(string sql, params object[] values)
		{
			return System.Convert.ToInt32(DataProvider.Current.Scalar(sql, values));
		}
	}
}
