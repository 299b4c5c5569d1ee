namespace Welririx.Billing
{
	/// <summary>
	/// The condition of a budgeted amount recalculation run as the batch scheduler stores it (XML):
	/// which plans the run takes, an empty code being no filter, and the run's counters.
	/// </summary>
	public class RecalcBudgetedAmountRunTaskCondition
	{
		public string BudgetBillingPlanSetupCode { get; set; }

		public string Group { get; set; }

		public string Subgroup { get; set; }

		public string AccountClass { get; set; }

		public string AccountArea { get; set; }

		public string BillingCycle { get; set; }

		public int RecalcBudgetedAmountRunKey { get; set; }

		public int ProcessedCount { get; set; }

		public int FailedCount { get; set; }

		public int RecalculatedCount { get; set; }

		public bool IsProcessing { get; set; }
	}
}
