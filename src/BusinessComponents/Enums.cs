namespace Welririx.Billing
{
	/// <summary>The plan statuses, valued by the one-letter codes of BudgetBillingPlan.Status.</summary>
	public enum BudgetBillingPlanStatus
	{
		Active = 'A',
		PendingSettlement = 'P',
		Cancelled = 'C',
		Removed = 'R',
	}

	public enum SettlementType
	{
		Settlement,
		Cancel,
	}

	/// <summary>Why an enrollment needs a query or is refused; the sign up strings carry the same names.</summary>
	public enum BudgetBillingEnrollmentErrors
	{
		AccountInactive,
		AccountCurrentlyBilling,
		BudgetAmountUnavailable,
		BudgetedAmountChangeFormula,
		PastDueAmountExceeded,
		CreditRatingBelowMinimum,
		InsufficientBillHistory,
		AccountDelinquent,
		OutsideEnrollmentPeriod,
		NotEligibleByFormula,
	}

	/// <summary>The codes of the entries EnrollAccount returns: WARNING refuses, INFO asks.</summary>
	public static class BudgetBillingEnrollmentResultCodes
	{
		public const long WARNINGSignUpError = 649723878830001L;
		public const long INFOSignUpError = 649723878830002L;
	}
}

namespace Welririx.Core.Server.dbBudget
{
	public static class ResultCodes
	{
		/// <summary>The codes the plan setup's save and delete checks return.</summary>
		public static class CommonApplet
		{
			public const long CodeBlank = 6010;
			public const long CodeDuplicate = 6011;
			public const long EffectiveDateInvalid = 6012;
			public const long ExpireDateInvalid = 6013;
			public const long EnrollmentToDateDateInvalid = 6014;
			public const long EnrollmentStartDateFeb29DateInvalid = 6015;
			public const long EnrollmentStartDateSameAsToDateInvalid = 6016;
			public const long NoBudgetedAmountOption = 6017;
			public const long NoRecalculationOption = 6018;
			public const long RecalculationFrequencyExceed12 = 6019;
			public const long HighVariance = 6020;
			public const long HigherVariance = 6021;
			public const long HighestVariance = 6022;
			public const long LowNormalVariance = 6023;
			public const long LowVariance = 6024;
			public const long LowerVariance = 6025;
			public const long LowestVariance = 6026;
			public const long VarianceDistributionInvalid = 6027;
			public const long DelPlanUsed = 6028;
		}
	}
}
