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

		public static object Scalar(string sql, params object[] values)
		{
			return DataProvider.Current.Scalar(sql, values);
		}
	}
}

namespace Welririx.Billing.Tests
{
	/// <summary>Rows of the tests' own: plan setups, accounts with bills, employees.</summary>
	public static class Data
	{
		private static int accounts;

		/// <summary>A current setup: 3 bills over 3 raised 10%, settled over 3 bills, yearly recalculation.</summary>
		public static void Setup(string code, string columns = "", string values = "")
		{
			Database.Insert("INSERT INTO BudgetBillingPlanSetup (Code, EffectiveDate, NumberOfBillsToSum, Divisor, PercentageToIncrease, RecalculationFrequency, VarianceDistributionPeriod,"
				+ " HighVariancePercentage, HigherVariancePercentage, HighestVariancePercentage, LowVariancePercentage, LowerVariancePercentage, LowestVariancePercentage" + columns
				+ ") VALUES (@p0, CURRENT_DATE - 30, 3, 3, 10, 12, 3, 125, 150, 200, 50, 25, 10" + values + ") RETURNING 0", code);
		}

		/// <summary>An active plan of a new account whose bills (newest first) were budget billed at the amount.</summary>
		public static int Plan(string setup, decimal budgeted, params decimal[] bills)
		{
			return Plan(setup, budgeted, "", "", bills);
		}

		public static int Plan(string setup, decimal budgeted, string accountColumns, string accountValues, params decimal[] bills)
		{
			int account = Account(accountColumns, accountValues, bills);
			int plan = Database.Insert("INSERT INTO BudgetBillingPlan (AccountKey, BudgetBillingPlanSetup, Status, PlanStartDate, BudgetedAmount) VALUES (@p0, @p1, 'A', CURRENT_DATE - 400, @p2) RETURNING BudgetBillingPlanKey", account, setup, budgeted);
			Database.Insert("UPDATE Bill SET BudgetBillingPlanKey = @p0, BudgetedAmount = @p1 WHERE AccountKey = @p2 RETURNING 0", plan, budgeted, account);
			return plan;
		}

		/// <summary>An account with a bill a month back from last month, of the amounts given (newest first).</summary>
		public static int Account(string columns, string values, params decimal[] bills)
		{
			int key = Database.Insert("INSERT INTO Account (AccountNumber" + columns + ") VALUES (@p0" + values + ") RETURNING AccountKey", "A" + (++accounts));
			for (int i = 0; i < bills.Length; i++)
			{
				Database.Insert("INSERT INTO Bill (AccountKey, BillNumber, BillDate, Amount) VALUES (@p0, @p1, CURRENT_DATE - (@p2 * INTERVAL '1 month'), @p3) RETURNING BillKey", key, "B" + key + "-" + i, i + 1, bills[i]);
			}
			return key;
		}
	}
}
