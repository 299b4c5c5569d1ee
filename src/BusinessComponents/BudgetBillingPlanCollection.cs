/*
 * Applies actions to many budget billing plans by key and builds the paged query behind the plan
 * review. Each bulk method walks the keys, loads plans one at a time through Plans where it needs
 * them, and calls the single-plan methods of BudgetBillingPlan or Settlement. Every plan's
 * returned result is added into one chain, not returned at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Correspondence;
using Welririx.Core.Data.Paging;

namespace Welririx.Billing.BusinessComponents
{
	/// <summary>Budget billing plans in bulk: the review's summary and the actions on many plans.</summary>
	public class BudgetBillingPlanCollection : IBudgetBillingPlanCollection
	{
		/// <summary>
		/// Setup columns for the variance colour bands; Summary splits this list on commas and
		/// prefixes each name with the BBPlanSetup alias.
		/// </summary>
		private const string Colours = "HighText, HighBackground, HigherText, HigherBackground, HighestText, HighestBackground, "
			+ "LowText, LowBackground, LowerText, LowerBackground, LowestText, LowestBackground, "
			+ "HighVariancePercentage, HigherVariancePercentage, HighestVariancePercentage, LowVariancePercentage, LowerVariancePercentage, LowestVariancePercentage";

		/// <summary>The plans with their account, setup (as BBPlanSetup, for its bands) and PlanBalances.</summary>
		private static readonly string Summary = "SELECT BudgetBillingPlan.BudgetBillingPlanKey, BudgetBillingPlan.AccountKey, Account.AccountNumber, Account.AccountStatus, "
			+ "BudgetBillingPlan.BudgetBillingPlanSetup, BudgetBillingPlan.BudgetedAmount, BudgetBillingPlan.NextSettlementDate, BudgetBillingPlan.NextRecalculationDate, "
			+ "BudgetBillingPlan.RemovalWarningNoticeDate, PlanBalances.ActualPercent, " + string.Join(", ", Colours.Split(',').Select(c => "BBPlanSetup." + c.Trim()))
			+ " FROM BudgetBillingPlan JOIN Account ON Account.AccountKey = BudgetBillingPlan.AccountKey"
			+ " JOIN BudgetBillingPlanSetup BBPlanSetup ON BBPlanSetup.Code = BudgetBillingPlan.BudgetBillingPlanSetup"
			+ " JOIN PlanBalances ON PlanBalances.BudgetBillingPlanKey = BudgetBillingPlan.BudgetBillingPlanKey";

		/// <summary>
		/// Only builds a pager from Summary and the caller's where clause, replacing the caller's
		/// pager.
		/// </summary>
		public Result GetActivePlanYearSummary(string whereClause, ref FreeFormPager pager)
		{
			pager = new FreeFormPager(Summary, whereClause);
			return Result.Success;
		}

		/// <summary>
		/// Loads lazily: each plan is read, and its load result asserted, only when the loop
		/// reaches its key.
		/// </summary>
		private static IEnumerable<BudgetBillingPlan> Plans(List<int> keys)
		{
			foreach (int key in keys)
			{
				BudgetBillingPlan plan = new BudgetBillingPlan { BudgetBillingPlanKey = key };
				plan.LoadByKey().Assert();
				yield return plan;
			}
		}

		public Result RecalculateBudgetedAmountInBulk(List<int> budgetBillingPlanKeys)
		{
			Result result = Result.Success;
			foreach (BudgetBillingPlan plan in Plans(budgetBillingPlanKeys))
			{
				// Needed for the ref parameter; the previous amount is not used here.
				decimal previous = 0;
				if (!plan.RecalculateBudgetedAmount(true, ref previous).IsSuccess)
				{
					// A failed recalculation adds this collection's own error entry with the same
					// code, not the plan's entry.
					result += new Result(this, BudgetBillingPlan.RecalculationFailedCode, ResultSeverity.Error, "Plan " + plan.BudgetBillingPlanKey + " could not be recalculated.");
				}
			}
			return result;
		}

		/// <summary>Each plan ends today as Removed, its variance scheduled on the next bill, its removal notice sent.</summary>
		public Result RemoveBudgetBillingPlansInBulk(List<int> budgetBillingPlanKeys, ICorrespondenceProcessSetup removalNotice)
		{
			Result result = Result.Success;
			foreach (BudgetBillingPlan plan in Plans(budgetBillingPlanKeys))
			{
				result += plan.End(BudgetBillingPlanStatus.Removed, SettlementType.Cancel);
				// A given removal notice replaces each plan's own; Send skips a notice whose key
				// is 1 or less.
				result += Send(removalNotice ?? plan.BudgetBillingPlanSetup.RemovalNoticeSetup, plan);
			}
			return result;
		}

		/// <summary>Sends each plan's removal warning notice and dates it; plans whose setup has none are skipped.</summary>
		public Result SendRemovalWarningNoticeInBulk(List<int> budgetBillingPlanKeys)
		{
			Result result = Result.Success;
			// Plans whose warning notice key is 1 or less are filtered out before sending, so they
			// get no notice date either.
			foreach (BudgetBillingPlan plan in Plans(budgetBillingPlanKeys).Where(p => p.BudgetBillingPlanSetup.RemovalWarningNoticeSetup.CorrespondenceProcessSetupKey > 1))
			{
				result += Send(plan.BudgetBillingPlanSetup.RemovalWarningNoticeSetup, plan);
				plan.RemovalWarningNoticeDate = DateTime.Today;
				result += plan.Update();
			}
			return result;
		}

		private static Result Send(ICorrespondenceProcessSetup notice, BudgetBillingPlan plan)
		{
			return notice.CorrespondenceProcessSetupKey > 1 ? ((CorrespondenceProcessSetup)notice).Send(plan.Account.AccountKey) : Result.Success;
		}

		public Result SettleBudgetBillingPlansInBulk(List<int> budgetBillingPlanKeys, bool asLumpSum)
		{
			Result result = Result.Success;
			// Plans are not loaded here; each key goes straight to Settlement.SetSchedule.
			foreach (int key in budgetBillingPlanKeys)
			{
				result += new Settlement().SetSchedule(key, asLumpSum, null, SettlementType.Settlement);
			}
			return result;
		}
	}
}
