/*
 * Holds one budget billing plan row with its related objects and drives its life cycle. LoadByKey
 * reads the row and then loads the setup, account, bill type, comments, bills and settlements.
 * EnrollAccount checks eligibility against the setup and inserts a new plan with a first history
 * row. RecalculateBudgetedAmount, CancelPlan and End change a loaded plan and write it back
 * through Update. Enrollment and recalculation both get the amount from WorkOutAmount, which reads
 * the setup through the Setup cast, so the setup must be the concrete object Clear creates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.EventMaintenance;
using Welririx.Resources;

namespace Welririx.Billing.BusinessComponents
{
	/// <summary>A budget billing plan (table BudgetBillingPlan) with its account, setup, bills and settlements.</summary>
	public class BudgetBillingPlan : IBudgetBillingPlan
	{
		private const string Table = "BudgetBillingPlan";
		private const string EnrollmentError = "BudgetBillingEnrollmentErrors";

		/// <summary>No budgeted amount could be worked out (recalculation failed).</summary>
		internal const long RecalculationFailedCode = 649723878829993L;

		public BudgetBillingPlan()
		{
			Clear();
		}

		/// <summary>
		/// Resets each value to its null default and replaces each related object with a fresh one;
		/// LoadByKey relies on this to drop the previous plan's data.
		/// </summary>
		private void Clear()
		{
			BudgetBillingPlanKey = NullDefault.IntDefault;
			Status = BudgetBillingPlanStatus.Active;
			BudgetBillingPlanSetup = new BudgetBillingPlanSetup();
			BillType = new BillTypeSetup();
			Account = new Account();
			Comments = new Comments(Table);
			EnrolledBy = new Employee();
			CancelledBy = new Employee();
			CancelledReason = new BudgetBillingCancelReason();
			Bills = new BillCollection();
			Settlements = new SettlementCollection();
			PlanStartDate = PlanEndDate = LastRecalculationDate = NextRecalculationDate = NextSettlementDate = RemovalWarningNoticeDate = NullDefault.DateTimeDefault;
			BudgetedAmount = NullDefault.DecimalDefault;
		}

		#region Properties
		public int BudgetBillingPlanKey { get; set; }

		public BudgetBillingPlanStatus Status { get; set; }

		public IBudgetBillingPlanSetup BudgetBillingPlanSetup { get; private set; }

		public IBillType BillType { get; private set; }

		public IAccount Account { get; private set; }

		public IComments Comments { get; private set; }

		public IEmployee EnrolledBy { get; private set; }

		public IEmployee CancelledBy { get; private set; }

		public IBudgetBillingCancelReason CancelledReason { get; private set; }

		public IBillCollection Bills { get; private set; }

		public ISettlementCollection Settlements { get; private set; }

		public DateTime PlanStartDate { get; set; }

		public DateTime PlanEndDate { get; set; }

		public DateTime LastRecalculationDate { get; set; }

		public DateTime NextRecalculationDate { get; set; }

		public DateTime NextSettlementDate { get; set; }

		public DateTime RemovalWarningNoticeDate { get; set; }

		public decimal BudgetedAmount { get; set; }

		public bool IsEnrollOverrided { get; set; }

		private BudgetBillingPlanSetup Setup
		{
			get { return (BudgetBillingPlanSetup)BudgetBillingPlanSetup; }
		}
		#endregion

		#region Load and save
		public Result LoadByKey()
		{
			int key = BudgetBillingPlanKey;
			DataTable rows = DataProvider.Current.Query("SELECT * FROM " + Table + " WHERE BudgetBillingPlanKey = @p0", key);
			// Clear also resets the key, so the key read above is put back at once.
			Clear();
			BudgetBillingPlanKey = key;
			if (rows.Rows.Count == 0)
			{
				return new Result(this, 0, ResultSeverity.NoDataFound, "No budget billing plan " + key);
			}
			DataRow row = rows.Rows[0];
			Record.Fill(this, row);
			// Status is stored as a one-character string whose first character is cast to the
			// enum, mirroring Columns, which writes ((char)Status).ToString().
			Status = (BudgetBillingPlanStatus)((string)row["Status"])[0];
			BudgetBillingPlanSetup.Code = (string)row["BudgetBillingPlanSetup"];
			Account.AccountKey = (int)row["AccountKey"];
			BillType.BillTypeKey = (int)row["BillTypeKey"];
			EnrolledBy.EmployeeID = (string)row["EnrolledBy"];
			CancelledBy.EmployeeID = (string)row["CancelledBy"];
			CancelledReason.Code = (string)row["CancelReason"];
			((Comments)Comments).OwnerKey = key;
			// The related loads run after their keys are set from the row, and their results are
			// added into one chain, so a missing account or setup shows up as an entry instead of
			// ending the load.
			Result result = BudgetBillingPlanSetup.LoadByID() + Account.Load() + ((BillTypeSetup)BillType).LoadByKey() + ((Comments)Comments).Load();
			result += ((BillCollection)Bills).Load("BudgetBillingPlanKey", key);
			return result + ((SettlementCollection)Settlements).Load(key);
		}

		private Dictionary<string, object> Columns()
		{
			// Values for columns that come from related objects or need conversion; Record.Insert
			// and Record.Update take these with the plan itself. A null cancel reason code is
			// written as the string default.
			return new Dictionary<string, object>
			{
				{ "Status", ((char)Status).ToString() },
				{ "BudgetBillingPlanSetup", BudgetBillingPlanSetup.Code },
				{ "AccountKey", Account.AccountKey },
				{ "BillTypeKey", BillType.BillTypeKey },
				{ "EnrolledBy", EnrolledBy.EmployeeID },
				{ "CancelledBy", CancelledBy.EmployeeID },
				{ "CancelReason", CancelledReason.Code ?? NullDefault.StringDefault },
			};
		}

		public Result Update()
		{
			Record.Update(Table, this, Columns(), "BudgetBillingPlanKey");
			return Result.Success;
		}

		/// <summary>
		/// Writes today's budgeted amount under this plan's key, so it must run after the key is
		/// known and the amount is set.
		/// </summary>
		private void AddHistory()
		{
			DataProvider.Current.Execute("INSERT INTO BudgetedAmountHistory (BudgetBillingPlanKey, CalculationDate, BudgetedAmount) VALUES (@p0, @p1, @p2)", BudgetBillingPlanKey, DateTime.Today, BudgetedAmount);
		}
		#endregion

		#region Enrollment
		/// <summary>
		/// Enrolls the account with the setup, bill type, enrolled-by and amount given. WARNING entries
		/// refuse; INFO entries are queries, skipped once IsEnrollOverrided (but for a missing amount).
		/// </summary>
		public Result EnrollAccount()
		{
			// A null code is treated as empty, and the code is trimmed before the setup is read by
			// it.
			Setup.Code = (Setup.Code ?? string.Empty).Trim();
			Result load = Setup.LoadByID();
			// The setup must exist, be effective today or earlier, and have no expiry or an expiry
			// of today or later; otherwise enrollment stops with one error before the account is
			// read.
			if (load.IsNoDataFound || Setup.EffectiveDate > DateTime.Today || Setup.ExpireDate != NullDefault.DateTimeDefault && Setup.ExpireDate < DateTime.Today)
			{
				return new Result(this, 1, ResultSeverity.Error, "The plan setup " + Setup.Code + " is unknown or not current.");
			}
			Account account = (Account)Account;
			if (account.Load().IsNoDataFound)
			{
				return new Result(this, 1, ResultSeverity.Error, "No account " + account.AccountKey + ".");
			}
			BillCollection bills = new BillCollection();
			bills.Load("AccountKey", account.AccountKey);

			Result result = ((BillTypeSetup)BillType).LoadByCode();
			if (account.AccountStatus != ((char)AccountStatus.Active).ToString())
			{
				// An inactive account always gives a warning, whatever IsOverrideAllowed says; the
				// text is the enum name of the status character, or the raw status when no name
				// matches.
				result += Entry(BudgetBillingEnrollmentErrors.AccountInactive, true, Enum.GetName(typeof(AccountStatus), (int)account.AccountStatus[0]) ?? account.AccountStatus);
			}
			if (account.BlngStat == "B")
			{
				result += Entry(BudgetBillingEnrollmentErrors.AccountCurrentlyBilling, false, account.AccountNumber);
			}
			decimal eligible;
			// Each Eligibility call adds an entry only when its condition holds; a limit of zero
			// or less turns the past-due and credit-rating checks off.
			result += Eligibility(BudgetBillingEnrollmentErrors.PastDueAmountExceeded, Setup.MaximumPastDueAmount > 0 && account.PastDueBalance > Setup.MaximumPastDueAmount);
			result += Eligibility(BudgetBillingEnrollmentErrors.CreditRatingBelowMinimum, Setup.MinimumCreditRating > 0 && account.CreditRating < Setup.MinimumCreditRating);
			// Fails when there are no bills or the earliest bill is newer than the required
			// months; e.g. with 12 months required and the oldest bill 8 months old, an entry is
			// added.
			result += Eligibility(BudgetBillingEnrollmentErrors.InsufficientBillHistory, Setup.NumberOfMonthsBillHistory > 0
				&& (bills.Count == 0 || bills.Min(b => b.BillDate) > DateTime.Today.AddMonths(-Setup.NumberOfMonthsBillHistory)));
			result += Eligibility(BudgetBillingEnrollmentErrors.AccountDelinquent, account.DelinquencyFlag == "Y" && !Setup.IsDelinquencyEligible);
			result += Eligibility(BudgetBillingEnrollmentErrors.OutsideEnrollmentPeriod, Setup.EnrollmentFromDate != NullDefault.DateTimeDefault && !InEnrollmentPeriod(DateTime.Today));
			// This check needs a handler key above 1, a successful evaluation and a result of
			// exactly 0; a failed evaluation adds nothing.
			result += Eligibility(BudgetBillingEnrollmentErrors.NotEligibleByFormula, Setup.EnrollmentEligibilityFormula.HandlerKey > 1
				&& ((FormulaHandler)Setup.EnrollmentEligibilityFormula).Evaluate(account.AccountKey, out eligible).IsSuccess && eligible == 0);

			// An amount above zero that is already set is used as given; otherwise it is worked
			// out, and an entry carrying the formatted amount is added when a formula produced it.
			decimal amount = BudgetedAmount;
			if (amount <= 0)
			{
				bool fromFormula;
				if (!WorkOutAmount(bills, out amount, out fromFormula))
				{
					result += Entry(BudgetBillingEnrollmentErrors.BudgetAmountUnavailable, false, string.Empty);
				}
				else if (fromFormula)
				{
					result += Entry(BudgetBillingEnrollmentErrors.BudgetedAmountChangeFormula, false, amount.ToString("C", ServerApplication.SysConfig.Culture));
				}
			}
			if (IsEnrollOverrided)
			{
				// With the override, information entries are dropped except the one for an
				// unavailable amount, so no plan is made without an amount; warning entries stay.
				result = result.GetResultChainWhereNot(r => r.Code == BudgetBillingEnrollmentResultCodes.INFOSignUpError
					&& (BudgetBillingEnrollmentErrors)r.Properties[EnrollmentError] != BudgetBillingEnrollmentErrors.BudgetAmountUnavailable);
			}
			// A chain left unsuccessful returns here, before anything is written.
			if (!result.IsSuccess)
			{
				return result;
			}

			Status = BudgetBillingPlanStatus.Active;
			PlanStartDate = DateTime.Today;
			BudgetedAmount = amount;
			NextRecalculationDate = Setup.RecalculationFrequency > 0 ? DateTime.Today.AddMonths(Setup.RecalculationFrequency) : NullDefault.DateTimeDefault;
			// The new key comes back from the insert and is stored before AddHistory, whose row is
			// keyed by it.
			BudgetBillingPlanKey = Convert.ToInt32(Record.Insert(Table, this, Columns(), "BudgetBillingPlanKey"));
			AddHistory();
			return result;
		}

		private Result Entry(BudgetBillingEnrollmentErrors error, bool isWarning, string description)
		{
			Result entry = isWarning ? new Result(this, BudgetBillingEnrollmentResultCodes.WARNINGSignUpError, ResultSeverity.Warning, description)
				: new Result(this, BudgetBillingEnrollmentResultCodes.INFOSignUpError, ResultSeverity.Information, description);
			entry.Properties[EnrollmentError] = error;
			return entry;
		}

		/// <summary>A failed eligibility check: a query when the setup allows overrides, else a warning.</summary>
		private Result Eligibility(BudgetBillingEnrollmentErrors error, bool failed)
		{
			// With IsOverrideAllowed the entry is an information query that the override can drop;
			// without it, the entry is a warning.
			return failed ? Entry(error, !Setup.IsOverrideAllowed, string.Empty) : Result.Success;
		}

		/// <summary>Whether a day's month and day fall in the yearly enrollment window (which may wrap).</summary>
		private bool InEnrollmentPeriod(DateTime day)
		{
			// Month and day are packed as month*100+day; e.g. a window from 15 Nov (1115) to 10
			// Feb (210) wraps, so 5 Jan (105) is inside because 105 <= 210.
			int from = Setup.EnrollmentFromDate.Month * 100 + Setup.EnrollmentFromDate.Day;
			int to = Setup.EnrollmentToDate.Month * 100 + Setup.EnrollmentToDate.Day;
			int today = day.Month * 100 + day.Day;
			return from <= to ? today >= from && today <= to : today >= from || today <= to;
		}

		/// <summary>
		/// The budgeted amount: the setup's formula, else the latest NumberOfBillsToSum bills (newest first)
		/// divided by Divisor and raised by PercentageToIncrease percent; false when neither works.
		/// </summary>
		private bool WorkOutAmount(BillCollection bills, out decimal amount, out bool fromFormula)
		{
			amount = NullDefault.DecimalDefault;
			// A handler key above 1 selects the formula, whose own result is not checked, only the
			// amount it yields; the bill-based sum is used only without one.
			fromFormula = Setup.BudgetedAmountFormula.HandlerKey > 1;
			if (fromFormula)
			{
				((FormulaHandler)Setup.BudgetedAmountFormula).Evaluate(Account.AccountKey, out amount);
			}
			else if (Setup.NumberOfBillsToSum > 0 && Setup.Divisor > 0 && bills.Count > 0)
			{
				// Takes the first NumberOfBillsToSum bills as loaded; e.g. bills totalling 1200
				// with Divisor 12 and PercentageToIncrease 5 give 1200/12*1.05 = 105.
				amount = bills.Take(Setup.NumberOfBillsToSum).Sum(b => b.Amount) / Setup.Divisor * (1 + Setup.PercentageToIncrease / 100);
			}
			// The amount is rounded to cents; zero or less from either path counts as not worked
			// out.
			amount = Math.Round(amount, 2);
			return amount > 0;
		}

		public IBillType GetDefaultEnrollmentBillType()
		{
			return BillTypeSetup.EnrollmentDefault();
		}
		#endregion

		#region Recalculation, cancellation, chart
		/// <summary>Works the budgeted amount out again; with save it is stored with a history row.</summary>
		public Result RecalculateBudgetedAmount(bool save, ref decimal previousAmount)
		{
			// The old amount is handed back even when the recalculation fails.
			previousAmount = BudgetedAmount;
			BillCollection bills = new BillCollection();
			bills.Load("AccountKey", Account.AccountKey);
			decimal amount;
			bool fromFormula;
			if (!WorkOutAmount(bills, out amount, out fromFormula))
			{
				return new Result(this, RecalculationFailedCode, ResultSeverity.Error, "No budgeted amount can be worked out for plan " + BudgetBillingPlanKey + ".");
			}
			// Without save the new amount stays only on this object; nothing is written and no
			// date moves.
			BudgetedAmount = amount;
			if (save)
			{
				LastRecalculationDate = DateTime.Today;
				if (Setup.RecalculationFrequency > 0)
				{
					NextRecalculationDate = DateTime.Today.AddMonths(Setup.RecalculationFrequency);
				}
				Update();
				AddHistory();
			}
			return Result.Success;
		}

		/// <summary>Ends the plan today; any unsettled variance is scheduled once on the next bill.</summary>
		public Result CancelPlan(SettlementType settlementType)
		{
			// Comments are saved after End has written the plan and scheduled its variance.
			Result result = End(BudgetBillingPlanStatus.Cancelled, settlementType);
			return result + Comments.SaveComments();
		}

		internal Result End(BudgetBillingPlanStatus status, SettlementType settlementType)
		{
			Status = status;
			PlanEndDate = DateTime.Today;
			Update();
			// The plan row is updated with the new status and end date before the variance is
			// scheduled.
			return new Settlement().ScheduleVariance(BudgetBillingPlanKey, null, settlementType, false);
		}

		/// <summary>totals[3,12]: the account's bill amounts by month of this year and of last year, and the
		/// budgeted amounts billed by month of this year; null when the account has no bills.</summary>
		public Result GetGraphData(out decimal[,] totals)
		{
			BillCollection bills = new BillCollection();
			bills.Load("AccountKey", Account.AccountKey);
			totals = bills.Count == 0 ? null : new decimal[3, 12];
			foreach (Bill bill in bills)
			{
				// Row 0 is this year and row 1 last year; e.g. a bill of 80 from last March adds
				// 80 to totals[1,2]. Older bills are ignored, and budgeted amounts are summed only
				// for this year's bills.
				int row = DateTime.Today.Year - bill.BillDate.Year;
				if (row == 0 || row == 1)
				{
					totals[row, bill.BillDate.Month - 1] += bill.Amount;
				}
				if (row == 0)
				{
					totals[2, bill.BillDate.Month - 1] += bill.BudgetedAmount;
				}
			}
			return Result.Success;
		}
		#endregion
	}

	public class BudgetBillingCancelReason : IBudgetBillingCancelReason
	{
		public BudgetBillingCancelReason()
		{
			Code = NullDefault.StringDefault;
		}

		public string Code { get; set; }
	}
}
