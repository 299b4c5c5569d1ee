/*
 * Reads, checks and writes budget billing plan setups, the rules that plan enrollment, amounts and
 * variance bands follow. A setup is cleared through reflection and filled from a row. Its two
 * formula handlers and two notice setups are then loaded by the keys in that row, and saving
 * writes them back as keys through Keys. AddSetup and UpdateSetup save only after Validate passes.
 * BudgetBillingPlanSetupCollection fills many setups from one query through the same Fill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Correspondence;
using Welririx.Core.Data;
using Welririx.EventMaintenance;
using CommonApplet = Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet;

namespace Welririx.Billing.BusinessComponents
{
	/// <summary>A budget billing plan setup (table BudgetBillingPlanSetup), keyed by its Code.</summary>
	public class BudgetBillingPlanSetup : IBudgetBillingPlanSetup
	{
		private const string Table = "BudgetBillingPlanSetup";

		public BudgetBillingPlanSetup()
		{
			Clear();
		}

		#region Properties
		public string Code { get; set; }

		public DateTime EffectiveDate { get; set; }

		public DateTime ExpireDate { get; set; }

		public bool IsDelinquencyEligible { get; set; }

		public bool IsOverrideAllowed { get; set; }

		public bool IsRecalculatedUponSettlement { get; set; }

		public bool IsSettledOnLastBill { get; set; }

		public int VarianceDistributionPeriod { get; set; }

		public int RecalculationFrequency { get; set; }

		public int NumberOfBillsToSum { get; set; }

		public int Divisor { get; set; }

		public decimal PercentageToIncrease { get; set; }

		public int NumberOfMonthsBillHistory { get; set; }

		public int MinimumCreditRating { get; set; }

		public decimal MaximumPastDueAmount { get; set; }

		public DateTime EnrollmentFromDate { get; set; }

		public DateTime EnrollmentToDate { get; set; }

		public IFormulaHandler EnrollmentEligibilityFormula { get; private set; }

		public IFormulaHandler BudgetedAmountFormula { get; private set; }

		public ICorrespondenceProcessSetup RemovalWarningNoticeSetup { get; set; }

		public ICorrespondenceProcessSetup RemovalNoticeSetup { get; set; }

		public int HighBackground { get; set; }

		public int HighText { get; set; }

		public int HighVariancePercentage { get; set; }

		public int HigherBackground { get; set; }

		public int HigherText { get; set; }

		public int HigherVariancePercentage { get; set; }

		public int HighestBackground { get; set; }

		public int HighestText { get; set; }

		public int HighestVariancePercentage { get; set; }

		public int LowBackground { get; set; }

		public int LowText { get; set; }

		public int LowVariancePercentage { get; set; }

		public int LowerBackground { get; set; }

		public int LowerText { get; set; }

		public int LowerVariancePercentage { get; set; }

		public int LowestBackground { get; set; }

		public int LowestText { get; set; }

		public int LowestVariancePercentage { get; set; }
		#endregion

		public Result Clear()
		{
			// Only public setters of non-interface types are reset, so the formula handlers
			// (private setters) and notice setups (interface types) are replaced below.
			foreach (System.Reflection.PropertyInfo property in GetType().GetProperties().Where(p => p.GetSetMethod() != null && !p.PropertyType.IsInterface))
			{
				property.SetValue(this, Record.Default(property.PropertyType), null);
			}
			EnrollmentEligibilityFormula = new FormulaHandler();
			BudgetedAmountFormula = new FormulaHandler();
			RemovalWarningNoticeSetup = new CorrespondenceProcessSetup();
			RemovalNoticeSetup = new CorrespondenceProcessSetup();
			return Result.Success;
		}

		#region Load
		public Result LoadByKey()
		{
			return LoadByID();
		}

		public Result LoadByID()
		{
			DBOperativeCollection operatives = new DBOperativeCollection();
			// Filters on Code alone, so LoadByKey and LoadByID read the same row for the code set
			// beforehand.
			operatives.Add(new IDOperativeByCommonID("Billing", "BudgetBillingPlanSetup.Code", ComparisonOperator.EQ, Code));
			return Load(operatives);
		}

		public Result Load(DBOperativeCollection operatives)
		{
			List<object> values = new List<object>();
			// Render writes the condition and collects its parameter values into values, which go
			// with the query.
			DataTable rows = DataProvider.Current.Query("SELECT * FROM " + Table + " WHERE " + operatives.Render(values), values.ToArray());
			if (rows.Rows.Count == 0)
			{
				return new Result(this, 0, ResultSeverity.NoDataFound, "No budget billing plan setup " + Code);
			}
			// Only the first matching row is used.
			return Fill(rows.Rows[0]);
		}

		internal Result Fill(DataRow row)
		{
			// Fill starts from Clear, so nothing of a previously loaded setup survives.
			Result result = Clear();
			Record.Fill(this, row);
			result += ((FormulaHandler)EnrollmentEligibilityFormula).Load(Converter.CastToInt(row["EnrollmentEligibilityFormulaKey"]));
			result += ((FormulaHandler)BudgetedAmountFormula).Load(Converter.CastToInt(row["BudgetedAmountFormulaKey"]));
			result += Notice(RemovalWarningNoticeSetup, row["RemovalWarningNoticeSetupKey"]);
			result += Notice(RemovalNoticeSetup, row["RemovalNoticeSetupKey"]);
			return result;
		}

		private static Result Notice(ICorrespondenceProcessSetup notice, object key)
		{
			notice.CorrespondenceProcessSetupKey = Converter.CastToInt(key);
			// A key of 1 or less leaves the notice unloaded, with only its key set.
			return notice.CorrespondenceProcessSetupKey > 1 ? notice.LoadByKey() : Result.Success;
		}
		#endregion

		#region Save
		public Result AddSetup()
		{
			Result result = Validate(true);
			if (result.IsSuccess)
			{
				// Keys supplies the columns held by related objects; no generated key column is
				// named, since Code is the key.
				Record.Insert(Table, this, Keys(), null);
			}
			return result;
		}

		public Result UpdateSetup()
		{
			Result result = Validate(false);
			if (result.IsSuccess)
			{
				Record.Update(Table, this, Keys(), "Code");
			}
			return result;
		}

		public Result DeleteSetup()
		{
			// Deletion is refused with DelPlanUsed while any plan refers to this code.
			if (Convert.ToInt32(DataProvider.Current.Scalar("SELECT COUNT(*) FROM BudgetBillingPlan WHERE BudgetBillingPlanSetup = @p0", Code)) > 0)
			{
				return new Result(this, CommonApplet.DelPlanUsed, ResultSeverity.Error, "Budget billing plans use setup " + Code);
			}
			DataProvider.Current.Execute("DELETE FROM " + Table + " WHERE Code = @p0", Code);
			return Result.Success;
		}

		/// <summary>Copies the loaded setup under newCode; the component then holds the copy.</summary>
		public Result CreateClonedSetup(string newCode)
		{
			Result result = CodeCheck(newCode, true);
			if (result.IsSuccess)
			{
				// Code changes only after the new code passes its checks; every other value,
				// formula and notice keys included, is inserted as currently loaded.
				Code = newCode.Trim();
				Record.Insert(Table, this, Keys(), null);
			}
			return result;
		}

		private Dictionary<string, object> Keys()
		{
			return new Dictionary<string, object>
			{
				{ "EnrollmentEligibilityFormulaKey", EnrollmentEligibilityFormula.HandlerKey },
				{ "BudgetedAmountFormulaKey", BudgetedAmountFormula.HandlerKey },
				{ "RemovalWarningNoticeSetupKey", RemovalWarningNoticeSetup.CorrespondenceProcessSetupKey },
				{ "RemovalNoticeSetupKey", RemovalNoticeSetup.CorrespondenceProcessSetupKey },
			};
		}

		private Result CodeCheck(string code, bool isNew)
		{
			if (string.IsNullOrWhiteSpace(code))
			{
				return Error(CommonApplet.CodeBlank, "The code is blank.");
			}
			// The duplicate search uses the trimmed code; an update skips it because the row with
			// this code is the one being changed.
			if (isNew && DataProvider.Current.Scalar("SELECT Code FROM " + Table + " WHERE Code = @p0", code.Trim()) != null)
			{
				return Error(CommonApplet.CodeDuplicate, "Setup " + code + " exists.");
			}
			return Result.Success;
		}

		/// <summary>The save checks, in order; the first that fails is returned.</summary>
		private Result Validate(bool isNew)
		{
			// A failing code check stops every later check.
			Result result = CodeCheck(Code, isNew);
			// Enrollment window dates must be set together, and the start may be neither 29
			// February nor the same month and day as the end.
			bool hasFrom = EnrollmentFromDate != NullDefault.DateTimeDefault, hasTo = EnrollmentToDate != NullDefault.DateTimeDefault;
			// Each pair is an error code and whether it failed. The bands must climb above and
			// fall below 100: e.g. High 110, Higher 125, Highest 150 with Low 90, Lower 75, Lowest
			// 50 pass, while Higher 110 with High 110 fails.
			var checks = new List<KeyValuePair<long, bool>>
			{
				Check(CommonApplet.EffectiveDateInvalid, EffectiveDate == NullDefault.DateTimeDefault),
				Check(CommonApplet.ExpireDateInvalid, ExpireDate != NullDefault.DateTimeDefault && ExpireDate < EffectiveDate),
				Check(CommonApplet.EnrollmentToDateDateInvalid, hasFrom != hasTo),
				Check(CommonApplet.EnrollmentStartDateFeb29DateInvalid, hasFrom && EnrollmentFromDate.Month == 2 && EnrollmentFromDate.Day == 29),
				Check(CommonApplet.EnrollmentStartDateSameAsToDateInvalid, hasFrom && hasTo && EnrollmentFromDate.Month == EnrollmentToDate.Month && EnrollmentFromDate.Day == EnrollmentToDate.Day),
				Check(CommonApplet.NoBudgetedAmountOption, !(NumberOfBillsToSum > 0 && Divisor > 0) && BudgetedAmountFormula.HandlerKey <= 1),
				Check(CommonApplet.NoRecalculationOption, RecalculationFrequency <= 0 && !IsRecalculatedUponSettlement),
				Check(CommonApplet.RecalculationFrequencyExceed12, RecalculationFrequency > 12),
				Check(CommonApplet.HighVariance, HighVariancePercentage <= 100),
				Check(CommonApplet.HigherVariance, HigherVariancePercentage <= HighVariancePercentage),
				Check(CommonApplet.HighestVariance, HighestVariancePercentage <= HigherVariancePercentage),
				Check(CommonApplet.LowNormalVariance, LowVariancePercentage >= 100),
				Check(CommonApplet.LowVariance, LowerVariancePercentage >= LowVariancePercentage),
				Check(CommonApplet.LowerVariance, LowestVariancePercentage >= LowerVariancePercentage),
				Check(CommonApplet.LowestVariance, LowestVariancePercentage <= 0),
				Check(CommonApplet.VarianceDistributionInvalid, !IsSettledOnLastBill && (VarianceDistributionPeriod < 1 || VarianceDistributionPeriod > 12)),
			};
			// Where runs as the loop goes and reads the current result, so after the first error
			// is added no later check is reported.
			foreach (KeyValuePair<long, bool> check in checks.Where(c => c.Value && result.IsSuccess))
			{
				result += Error(check.Key, "Budget billing plan setup check " + check.Key + " failed.");
			}
			return result;
		}

		private static KeyValuePair<long, bool> Check(long code, bool failed)
		{
			return new KeyValuePair<long, bool>(code, failed);
		}

		private Result Error(long code, string description)
		{
			return new Result(this, code, ResultSeverity.Error, description);
		}
		#endregion
	}

	/// <summary>Budget billing plan setups loaded all or by criteria, in the order set.</summary>
	public class BudgetBillingPlanSetupCollection : IBudgetBillingPlanSetupCollection
	{
		private readonly List<IBudgetBillingPlanSetup> setups = new List<IBudgetBillingPlanSetup>();
		/// <summary>
		/// Appended as is to the query; empty until SetOrderBy, and kept for every later Load.
		/// </summary>
		private string orderBy = string.Empty;

		public int Count
		{
			get { return setups.Count; }
		}

		public IBudgetBillingPlanSetup this[int index]
		{
			get { return setups[index]; }
		}

		public Result Load()
		{
			return Load(new DBOperativeCollection());
		}

		public Result Load(DBOperativeCollection operatives)
		{
			List<object> values = new List<object>();
			string where = operatives.Render(values);
			// With no operatives there is no WHERE, so all setups are read.
			DataTable rows = DataProvider.Current.Query("SELECT * FROM BudgetBillingPlanSetup" + (where.Length > 0 ? " WHERE " + where : string.Empty) + orderBy, values.ToArray());
			// The list is cleared only after the query has run, then refilled with one setup per
			// row through Fill.
			Result result = Clear();
			foreach (DataRow row in rows.Rows)
			{
				BudgetBillingPlanSetup setup = new BudgetBillingPlanSetup();
				result += setup.Fill(row);
				setups.Add(setup);
			}
			// An empty result still clears the list and adds a NoDataFound entry.
			return rows.Rows.Count == 0 ? result + new Result(this, 0, ResultSeverity.NoDataFound, "No budget billing plan setups") : result;
		}

		public Result SetOrderBy(string field, OrderByDirection direction)
		{
			// E.g. SetOrderBy("Code", Ascending) gives " ORDER BY Code ASC"; any other direction
			// gives DESC.
			orderBy = string.Format(" ORDER BY {0} {1}", field, direction == OrderByDirection.Ascending ? "ASC" : "DESC");
			return Result.Success;
		}

		public Result Clear()
		{
			setups.Clear();
			return Result.Success;
		}

		public IEnumerator<IBudgetBillingPlanSetup> GetEnumerator()
		{
			return setups.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
