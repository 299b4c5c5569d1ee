/*
 * Declares the contracts of budget billing: a plan tied to an account and bill type, the setup
 * whose rules plans follow, settlement of a plan's variance, bulk actions over lists of plan keys
 * and the history of budgeted amounts. Most operations report through a returned Result. A key
 * such as BudgetBillingPlanKey or Code is set first, and then LoadByKey or a save method acts on
 * it, as Settlement does when it loads a plan. Settlement implements ISettlement against the
 * database, and BudgetedAmountHistoryCollection implements the history collection.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Correspondence;
using Welririx.Core.Data;
using Welririx.Core.Data.Criteria;
using Welririx.Core.Data.Paging;
using Welririx.Resources;

namespace Welririx.Billing
{
	/// <summary>
	/// An account's enrollment in budget billing: the amount billed each period instead of the actual
	/// charges, and the variance between the two.
	/// </summary>
	public interface IBudgetBillingPlan
	{
		int BudgetBillingPlanKey { get; set; }

		/// <summary>
		/// Holds one of the BudgetBillingPlanStatus codes. Settlement.Schedule writes 'P' (pending
		/// settlement) directly in the table when it schedules a pending settlement.
		/// </summary>
		BudgetBillingPlanStatus Status { get; }

		IBudgetBillingPlanSetup BudgetBillingPlanSetup { get; }

		IBillType BillType { get; }

		IAccount Account { get; }

		IComments Comments { get; }

		IEmployee CancelledBy { get; }

		IBudgetBillingCancelReason CancelledReason { get; }

		IBillCollection Bills { get; }

		DateTime PlanStartDate { get; }

		DateTime PlanEndDate { get; }

		DateTime LastRecalculationDate { get; }

		decimal BudgetedAmount { get; }

		/// <summary>Set when the user accepted every query; EnrollAccount then skips them.</summary>
		bool IsEnrollOverrided { get; set; }

		Result LoadByKey();

		Result Update();

		Result CancelPlan(SettlementType settlementType);

		Result EnrollAccount();

		/// <summary>
		/// Settlement.SetSchedule calls this with save true and a local previousAmount of 0 when
		/// the setup recalculates upon settlement. A result that is not a success is added to its
		/// result as a recalculation error rather than thrown.
		/// </summary>
		Result RecalculateBudgetedAmount(bool save, ref decimal previousAmount);

		/// <summary>totals[3,12]: this year's bills, last year's bills and the budgeted amounts by month.</summary>
		Result GetGraphData(out decimal[,] totals);

		IBillType GetDefaultEnrollmentBillType();
	}

	public interface IBudgetBillingPlanCollection
	{
		Result SettleBudgetBillingPlansInBulk(List<int> budgetBillingPlanKeys, bool asLumpSum);

		Result RecalculateBudgetedAmountInBulk(List<int> budgetBillingPlanKeys);

		/// <summary>Ends each plan; the notice sent is the given one or, when null, the plan setup's.</summary>
		Result RemoveBudgetBillingPlansInBulk(List<int> budgetBillingPlanKeys, ICorrespondenceProcessSetup removalNotice);

		Result SendRemovalWarningNoticeInBulk(List<int> budgetBillingPlanKeys);

		Result GetActivePlanYearSummary(string whereClause, ref FreeFormPager pager);
	}

	/// <summary>The rules a budget billing plan follows; its key is its Code.</summary>
	public interface IBudgetBillingPlanSetup
	{
		string Code { get; set; }

		/// <summary>
		/// When true, Settlement.EstimateSchedule spreads the pending amount over 1 bill instead of
		/// over VarianceDistributionPeriod.
		/// </summary>
		bool IsSettledOnLastBill { get; }

		/// <summary>
		/// Gives the number of monthly schedules a settlement is split into. With 3 and a pending
		/// 100.00, Settlement.Schedule writes 33.33, 33.33 and 33.34, because the last schedule
		/// takes the rounding remainder.
		/// </summary>
		int VarianceDistributionPeriod { get; set; }

		int RecalculationFrequency { get; set; }

		int NumberOfBillsToSum { get; }

		int Divisor { get; }

		decimal PercentageToIncrease { get; }

		int NumberOfMonthsBillHistory { get; set; }

		int MinimumCreditRating { get; set; }

		decimal MaximumPastDueAmount { get; set; }

		DateTime EnrollmentFromDate { get; set; }

		DateTime EnrollmentToDate { get; set; }

		IFormulaHandler EnrollmentEligibilityFormula { get; }

		IFormulaHandler BudgetedAmountFormula { get; }

		ICorrespondenceProcessSetup RemovalWarningNoticeSetup { get; set; }

		ICorrespondenceProcessSetup RemovalNoticeSetup { get; set; }

		/// <summary>
		/// Each of the six variance bands (High, Higher, Highest, Low, Lower, Lowest) carries a
		/// background, a text value and a variance percentage.
		/// </summary>
		int HighBackground { get; set; }

		int HighText { get; set; }

		int HighVariancePercentage { get; set; }

		int HigherBackground { get; set; }

		int HigherText { get; set; }

		int HigherVariancePercentage { get; set; }

		int HighestBackground { get; set; }

		int HighestText { get; set; }

		int HighestVariancePercentage { get; set; }

		int LowBackground { get; set; }

		int LowText { get; set; }

		int LowVariancePercentage { get; set; }

		int LowerBackground { get; set; }

		int LowerText { get; set; }

		int LowerVariancePercentage { get; set; }

		int LowestBackground { get; set; }

		int LowestText { get; set; }

		int LowestVariancePercentage { get; set; }

		Result Clear();

		Result LoadByKey();

		Result LoadByID();

		Result Load(DBOperativeCollection operatives);

		Result AddSetup();

		Result UpdateSetup();

		Result DeleteSetup();

		Result CreateClonedSetup(string newCode);
	}

	public interface IBudgetBillingPlanSetupCollection : IEnumerable<IBudgetBillingPlanSetup>
	{
		int Count { get; }

		IBudgetBillingPlanSetup this[int index] { get; }

		Result Load();

		Result Load(DBOperativeCollection operatives);

		Result SetOrderBy(string field, OrderByDirection direction);

		Result Clear();
	}

	/// <summary>Settling a plan's variance: schedules of amounts billed on the coming bills.</summary>
	public interface ISettlement
	{
		/// <summary>
		/// Only GetPendingSettlementAmount or EstimateSchedule in Settlement fill this, and it
		/// keeps its last value until one of them runs, so read it after calling them.
		/// </summary>
		decimal PendingSettlementAmount { get; }

		/// <summary>
		/// EstimateSchedule in Settlement sets this to 1 when the setup settles on the last bill,
		/// and otherwise to the setup's VarianceDistributionPeriod.
		/// </summary>
		int PendingDistributionPeriod { get; }

		Result GetPendingSettlementAmount(int budgetBillingPlanKey);

		Result EstimateSchedule(int budgetBillingPlanKey);

		/// <summary>
		/// In Settlement nothing is written when the pending amount is zero. settleOnNextBill true
		/// forces a single schedule whatever the distribution period.
		/// </summary>
		Result SetSchedule(int budgetBillingPlanKey, bool settleOnNextBill, string comments, SettlementType settlementType);

		/// <summary>
		/// In Settlement, schedules that already carry a BillKey are kept. The new pending amount
		/// therefore subtracts only those, and the unbilled remainder is rescheduled.
		/// </summary>
		Result ForceSetSchedules(int budgetBillingPlanKey, string comments, SettlementType settlementType);
	}

	public interface ISettlementCollection
	{
	}

	public interface IBudgetedAmountHistory
	{
		IBudgetBillingPlan BudgetBillingPlan { get; }

		DateTime CalculationDate { get; }
	}

	public interface IBudgetedAmountHistoryCollection
	{
		/// <summary>
		/// BudgetedAmountHistoryCollection raises this once at the end of each Load, with a
		/// PagerEventArgs built from null, and only when a handler is attached.
		/// </summary>
		event EventHandler<PagerEventArgs> AfterPage;

		/// <summary>
		/// In BudgetedAmountHistoryCollection every row of the table is read first, and then both
		/// expressions are compiled and applied in memory. T must therefore be a type each
		/// BudgetedAmountHistory can be cast to, or the cast throws.
		/// </summary>
		Result Load<T>(Expression<Func<T, bool>> where, Expression<Func<T, OrderBy>> orderBy);
	}

	public interface IBudgetBillingCancelReason
	{
		string Code { get; set; }
	}
}
