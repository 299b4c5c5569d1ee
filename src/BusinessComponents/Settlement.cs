using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Criteria;
using Welririx.Core.Data.Paging;

namespace Welririx.Billing.BusinessComponents
{
	/// <summary>
	/// A settlement of a plan's variance (table Settlement) and its schedules: amounts billed on the
	/// coming bills. The unsettled variance is Σ (amount − budgeted amount) of the plan's bills less
	/// what its settlements already schedule; positive is a debit.
	/// </summary>
	public class Settlement : ISettlement
	{
		private const string LineItemSetupCode = "BBSETTLE";

		public Settlement()
		{
			SettlementSchedules = new List<SettlementSchedule>();
		}

		public int SettlementKey { get; set; }

		public string SettlementType { get; set; }

		public DateTime SettlementDate { get; set; }

		public string Comments { get; set; }

		public List<SettlementSchedule> SettlementSchedules { get; private set; }

		public decimal PendingSettlementAmount { get; private set; }

		public int PendingDistributionPeriod { get; private set; }

		public Result GetPendingSettlementAmount(int budgetBillingPlanKey)
		{
			PendingSettlementAmount = Convert.ToDecimal(DataProvider.Current.Scalar(
				"SELECT COALESCE((SELECT SUM(Amount - COALESCE(BudgetedAmount, 0)) FROM Bill WHERE BudgetBillingPlanKey = @p0), 0)"
				+ " - COALESCE((SELECT SUM(ss.SettlementAmount) FROM SettlementSchedule ss JOIN Settlement s ON s.SettlementKey = ss.SettlementKey WHERE s.BudgetBillingPlanKey = @p0), 0)",
				budgetBillingPlanKey));
			return Result.Success;
		}

		/// <summary>The pending amount and the bills to spread it over: 1 when the setup settles on the last bill.</summary>
		public Result EstimateSchedule(int budgetBillingPlanKey)
		{
			DataTable setup = DataProvider.Current.Query("SELECT s.IsSettledOnLastBill, s.VarianceDistributionPeriod FROM BudgetBillingPlan p "
				+ "JOIN BudgetBillingPlanSetup s ON s.Code = p.BudgetBillingPlanSetup WHERE p.BudgetBillingPlanKey = @p0", budgetBillingPlanKey);
			if (setup.Rows.Count == 0)
			{
				return new Result(this, 1, ResultSeverity.Error, "No budget billing plan " + budgetBillingPlanKey + ".");
			}
			PendingDistributionPeriod = (bool)setup.Rows[0][0] ? 1 : (int)setup.Rows[0][1];
			return GetPendingSettlementAmount(budgetBillingPlanKey);
		}

		/// <summary>
		/// Schedules the pending amount on the next bill or over the distribution period; the plan then
		/// waits for the settlement and, when its setup says so, is recalculated.
		/// </summary>
		public Result SetSchedule(int budgetBillingPlanKey, bool settleOnNextBill, string comments, SettlementType settlementType)
		{
			Result result = EstimateSchedule(budgetBillingPlanKey);
			if (result.IsSuccess && PendingSettlementAmount != 0)
			{
				Schedule(budgetBillingPlanKey, settleOnNextBill ? 1 : PendingDistributionPeriod, comments, settlementType, true);
				BudgetBillingPlan plan = new BudgetBillingPlan { BudgetBillingPlanKey = budgetBillingPlanKey };
				result += plan.LoadByKey();
				decimal previous = 0;
				if (((BudgetBillingPlanSetup)plan.BudgetBillingPlanSetup).IsRecalculatedUponSettlement && !plan.RecalculateBudgetedAmount(true, ref previous).IsSuccess)
				{
					result += new Result(this, BudgetBillingPlan.RecalculationFailedCode, ResultSeverity.Error, "The plan was settled but its budgeted amount could not be recalculated.");
				}
			}
			return result;
		}

		/// <summary>Removes the plan's schedules not yet billed and schedules the whole unsettled variance on the next bill.</summary>
		public Result ForceSetSchedules(int budgetBillingPlanKey, string comments, SettlementType settlementType)
		{
			DataProvider.Current.Execute("DELETE FROM SettlementSchedule WHERE BillKey IS NULL AND SettlementKey IN (SELECT SettlementKey FROM Settlement WHERE BudgetBillingPlanKey = @p0)", budgetBillingPlanKey);
			return ScheduleVariance(budgetBillingPlanKey, comments, settlementType, true);
		}

		internal Result ScheduleVariance(int budgetBillingPlanKey, string comments, SettlementType settlementType, bool pending)
		{
			Result result = GetPendingSettlementAmount(budgetBillingPlanKey);
			if (PendingSettlementAmount != 0)
			{
				Schedule(budgetBillingPlanKey, 1, comments, settlementType, pending);
			}
			return result;
		}

		/// <summary>
		/// A settlement whose schedules are the pending amount over periods monthly dates from the next
		/// bill date (the latest bill plus a month, or today), in cents, the last taking the remainder.
		/// </summary>
		private void Schedule(int budgetBillingPlanKey, int periods, string comments, SettlementType settlementType, bool pending)
		{
			object latestBill = DataProvider.Current.Scalar("SELECT MAX(BillDate) FROM Bill WHERE BudgetBillingPlanKey = @p0", budgetBillingPlanKey);
			DateTime next = latestBill == null ? DateTime.Today : ((DateTime)latestBill).AddMonths(1);
			int key = Convert.ToInt32(DataProvider.Current.Scalar("INSERT INTO Settlement (BudgetBillingPlanKey, SettlementType, SettlementDate, Comments) VALUES (@p0, @p1, @p2, @p3) RETURNING SettlementKey",
				budgetBillingPlanKey, settlementType.ToString(), DateTime.Today, comments ?? string.Empty));
			decimal each = Math.Round(PendingSettlementAmount / periods, 2);
			for (int i = 0; i < periods; i++)
			{
				DataProvider.Current.Execute("INSERT INTO SettlementSchedule (SettlementKey, SettlementScheduledDate, SettlementAmount, SettlementLineItemSetupCode) VALUES (@p0, @p1, @p2, @p3)",
					key, next.AddMonths(i), i < periods - 1 ? each : PendingSettlementAmount - each * (periods - 1), LineItemSetupCode);
			}
			DataProvider.Current.Execute("UPDATE BudgetBillingPlan SET NextSettlementDate = @p1" + (pending ? ", Status = 'P'" : string.Empty) + " WHERE BudgetBillingPlanKey = @p0", budgetBillingPlanKey, next);
		}
	}

	/// <summary>An amount to bill on a date under the settlement line item; its bill once billed.</summary>
	public class SettlementSchedule
	{
		public DateTime SettlementScheduledDate { get; set; }

		public decimal SettlementAmount { get; set; }

		public object SettlementLineItemSetup { get; set; }

		public object SettlementLineItem { get; set; }
	}

	/// <summary>A plan's settlements with their schedules.</summary>
	public class SettlementCollection : List<Settlement>, ISettlementCollection
	{
		public Result Load(int budgetBillingPlanKey)
		{
			Clear();
			foreach (DataRow row in DataProvider.Current.Query("SELECT * FROM Settlement WHERE BudgetBillingPlanKey = @p0 ORDER BY SettlementKey", budgetBillingPlanKey).Rows)
			{
				Settlement settlement = new Settlement();
				Record.Fill(settlement, row);
				foreach (DataRow schedule in DataProvider.Current.Query("SELECT ss.*, b.BillNumber FROM SettlementSchedule ss LEFT JOIN Bill b ON b.BillKey = ss.BillKey "
					+ "WHERE ss.SettlementKey = @p0 ORDER BY ss.SettlementScheduledDate", settlement.SettlementKey).Rows)
				{
					settlement.SettlementSchedules.Add(new SettlementSchedule
					{
						SettlementScheduledDate = (DateTime)schedule["SettlementScheduledDate"],
						SettlementAmount = (decimal)schedule["SettlementAmount"],
						SettlementLineItemSetup = new { Code = (string)schedule["SettlementLineItemSetupCode"] },
						SettlementLineItem = new { Bill = schedule["BillKey"] is DBNull ? null : new Bill { BillKey = (int)schedule["BillKey"], BillNumber = (string)schedule["BillNumber"] } },
					});
				}
				Add(settlement);
			}
			return Result.Success;
		}
	}

	/// <summary>A budgeted amount as calculated on a date (table BudgetedAmountHistory).</summary>
	public class BudgetedAmountHistory : IBudgetedAmountHistory
	{
		public IBudgetBillingPlan BudgetBillingPlan { get; set; }

		public DateTime CalculationDate { get; set; }

		public decimal BudgetedAmount { get; set; }
	}

	public class BudgetedAmountHistoryCollection : List<BudgetedAmountHistory>, IBudgetedAmountHistoryCollection
	{
		public event EventHandler<PagerEventArgs> AfterPage;

		public Result Load<T>(Expression<Func<T, bool>> where, Expression<Func<T, OrderBy>> orderBy)
		{
			Func<T, bool> isWanted = where.Compile();
			Func<T, OrderBy> criterion = orderBy.Compile();
			List<BudgetedAmountHistory> histories = DataProvider.Current.Query("SELECT * FROM BudgetedAmountHistory ORDER BY BudgetedAmountHistoryKey").Rows.Cast<DataRow>()
				.Select(r => new BudgetedAmountHistory
				{
					BudgetBillingPlan = new BudgetBillingPlan { BudgetBillingPlanKey = (int)r["BudgetBillingPlanKey"] },
					CalculationDate = (DateTime)r["CalculationDate"],
					BudgetedAmount = (decimal)r["BudgetedAmount"],
				})
				.Where(h => isWanted((T)(object)h)).ToList();
			Clear();
			AddRange(OrderBy.Sort(histories, h => criterion((T)(object)h)));
			if (AfterPage != null)
			{
				AfterPage(this, new PagerEventArgs(null));
			}
			return Result.Success;
		}
	}
}
