using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class ReviewTests
	{
		private const string Grid = "gdBudgetBillingPlans";
		private readonly int plainPlan;
		private readonly int otherPlan;

		public ReviewTests()
		{
			Database.Reset();
			Data.Setup("GOLD");
			Data.Setup("SILVER");
			plainPlan = Data.Plan("GOLD", 100, ", AcctClass, BillingCycle, AcctGrp, AcctSubGrp", ", 'RES', 'C1', 'G1', 'S1'", 130, 130);
			otherPlan = Data.Plan("SILVER", 200, ", AcctClass, BillingCycle, AcctGrp, AcctSubGrp, BlngStat, DelinquencyFlag", ", 'COM', 'C2', 'G2', 'S2', 'B', 'Y'", 180);
			Database.Insert("UPDATE BudgetBillingPlan SET NextSettlementDate = '2027-03-01', NextRecalculationDate = '2027-06-01' WHERE BudgetBillingPlanKey = @p0 RETURNING 0", otherPlan);
		}

		private static AppletHost Search(params string[] filters)
		{
			AppletHost host = new AppletHost();
			host.Open("Welririx.Billing.BudgetBillingReviewApplet");
			for (int i = 0; i < filters.Length; i += 2)
			{
				host.Set(filters[i], filters[i + 1]);
			}
			Assert.True(host.Click("OnClickSearch", null).IsSuccess);
			return host;
		}

		private static List<int> Keys(AppletHost host)
		{
			return host.Rows(Grid).Select(r => Convert.ToInt32(r["BudgetBillingPlanKey"])).ToList();
		}

		[Fact]
		public void ClearResetsEveryFilter()
		{
			AppletHost host = new AppletHost();
			Assert.True(host.Open("Welririx.Billing.BudgetBillingReviewApplet").IsSuccess);
			host.Set("ebBBPlanCode", "GOLD");
			host.Set("cbInDelinquency", "true");
			host.Set("ddbVarianceComparison", "Severity1");

			Assert.True(host.Click("OnClickClear", null).IsSuccess);

			Assert.Equal("", host.Value("ebBBPlanCode"));
			Assert.Equal(false, host.Value("cbInDelinquency"));
			Assert.Equal("All", host.Value("ddbVarianceComparison"));
		}

		[Fact]
		public void SearchListsActivePlansWithTheirFigures()
		{
			Database.Insert("INSERT INTO BudgetBillingPlan (AccountKey, BudgetBillingPlanSetup, Status, PlanStartDate) VALUES (2, 'GOLD', 'C', CURRENT_DATE) RETURNING 0");
			IDictionary<string, object> row = Search().Rows(Grid).Single(r => Convert.ToInt32(r["BudgetBillingPlanKey"]) == plainPlan);
			Assert.Equal(2, Search().Rows(Grid).Count);
			Assert.Equal("GOLD", row["BudgetBillingPlanSetup"]);
			Assert.Equal("130", row["ActualPercentString"]);
			Assert.Equal("Active", row["AccountStatus"]);
			Assert.Equal(0m, row["PastDueBalance"]);
		}

		[Theory]
		[InlineData("ebBBPlanCode", "silver")]
		[InlineData("cbInDelinquency", "true")]
		[InlineData("ebAccountClass", "COM")]
		[InlineData("ebBillingCycle", "C2")]
		[InlineData("ebGroup", "G2")]
		[InlineData("ebSubgroup", "S2")]
		[InlineData("ebBillingStatus", "B")]
		[InlineData("ebNextSettlementDateFrom", "03/01/2027")]
		[InlineData("ebNextSettlementDateTo", "02/28/2027")]
		[InlineData("ebNextRecalculationDateFrom", "06/01/2027")]
		[InlineData("ebNextRecalculationDateTo", "05/31/2027")]
		[InlineData("ddbVarianceComparison", "Severity1")]
		public void EachFilterKeepsTheMatchingPlan(string filter, string value)
		{
			Database.Insert("UPDATE BudgetBillingPlan SET NextSettlementDate = '2027-02-28', NextRecalculationDate = '2027-05-31' WHERE BudgetBillingPlanKey = @p0 RETURNING 0", plainPlan);
			bool matchesPlain = filter.EndsWith("To") || filter == "ddbVarianceComparison";
			Assert.Equal(new[] { matchesPlain ? plainPlan : otherPlan }, Keys(Search(filter, value)));
		}

		[Theory]
		[InlineData(125, "#000001")]
		[InlineData(149, "#000001")]
		[InlineData(150, "#000002")]
		[InlineData(200, "#000003")]
		[InlineData(124, null)]
		[InlineData(51, null)]
		[InlineData(50, "#000004")]
		[InlineData(26, "#000004")]
		[InlineData(25, "#000005")]
		[InlineData(10, "#000006")]
		public void VarianceCellTakesTheColourOfItsBand(int percent, string background)
		{
			Database.Insert("UPDATE BudgetBillingPlanSetup SET HighBackground = -16777215, HigherBackground = -16777214, HighestBackground = -16777213, "
				+ "LowBackground = -16777212, LowerBackground = -16777211, LowestBackground = -16777210 RETURNING 0");
			int plan = Data.Plan("GOLD", 100, percent);
			string colour = Search().Colour(Grid, plan.ToString(), "ActualPercentString");
			Assert.Equal(background == null ? null : "background " + background, colour);
		}

		[Fact]
		public void SortingOrdersByTheColumnButNotByAnAddedOne()
		{
			AppletHost host = Search();
			Assert.True(host.Sort(Grid, "BudgetedAmount", true).IsSuccess);
			Assert.Equal(new[] { otherPlan, plainPlan }, Keys(host));
			host.Sort(Grid, "BudgetedAmount", false);
			Assert.Equal(new[] { plainPlan, otherPlan }, Keys(host));
			Assert.False(host.Sort(Grid, "AccountBalance", false).IsSuccess);
		}

		private static AppletHost Act(string handler, params int[] plans)
		{
			AppletHost host = Search();
			host.Select(Grid, plans.Select(p => p.ToString()).ToArray());
			host.Click(handler, null);
			host.Answer("Yes");
			return host;
		}

		[Fact]
		public void SelectedPlansAreRecalculated()
		{
			AppletHost host = Act("OnClickRecalculateActionButton", plainPlan, otherPlan);
			Assert.EndsWith("The budgeted amounts were recalculated.", host.MessageBoxes.Single());
			Assert.Equal(95.33m, host.Rows(Grid).Single(r => Convert.ToInt32(r["BudgetBillingPlanKey"]) == plainPlan)["BudgetedAmount"]);
			Assert.Equal(2L, Database.Scalar("SELECT COUNT(*) FROM BudgetBillingPlan WHERE LastRecalculationDate = CURRENT_DATE"));
		}

		[Fact]
		public void FailedRecalculationShowsItsMessage()
		{
			Database.Insert("DELETE FROM Bill WHERE BudgetBillingPlanKey = @p0 RETURNING 0", otherPlan);
			AppletHost host = Act("OnClickRecalculateActionButton", plainPlan, otherPlan);
			Assert.EndsWith("The budgeted amount of one or more plans could not be recalculated.", host.MessageBoxes.Single());
		}

		[Fact]
		public void RemovedPlanLeavesTheListWithANotice()
		{
			Database.Insert("INSERT INTO CorrespondenceProcessSetup (Name) VALUES ('Removal') RETURNING 0");
			Database.Insert("UPDATE BudgetBillingPlanSetup SET RemovalNoticeSetupKey = 2 WHERE Code = 'SILVER' RETURNING 0");
			AppletHost host = Act("OnClickRemoveActionButton", otherPlan);
			Assert.Equal(new[] { plainPlan }, Keys(host));
			Assert.Equal("R", Database.Scalar("SELECT Status FROM BudgetBillingPlan WHERE BudgetBillingPlanKey = @p0 AND PlanEndDate = CURRENT_DATE", otherPlan));
			Assert.Equal(1L, Database.Scalar("SELECT COUNT(*) FROM Correspondence WHERE CorrespondenceProcessSetupKey = 2"));
			Assert.Equal(-20m, Database.Scalar("SELECT SUM(SettlementAmount) FROM SettlementSchedule"));
		}

		[Fact]
		public void SelectedPlansAreSettledAsALumpSumThroughThePopup()
		{
			AppletHost host = Act("OnClickSettleActionButton", plainPlan, otherPlan);
			Assert.Equal("BudgetBillingBulkSettlementsApplet", host.CurrentApplet);
			host.Click("OnBulkSettle", null);
			Assert.Equal("BudgetBillingReviewApplet", host.CurrentApplet);
			Assert.EndsWith("The variances were settled.", host.MessageBoxes.Single());
			Assert.Equal(new[] { 60m, -20m }, DataProvider.Current.Query("SELECT SettlementAmount FROM SettlementSchedule ORDER BY SettlementScheduleKey").Rows.Cast<System.Data.DataRow>().Select(r => (decimal)r[0]));
			Assert.Empty(host.Rows(Grid));
		}

		[Fact]
		public void WarningNoticeIsSentAndDated()
		{
			Database.Insert("INSERT INTO CorrespondenceProcessSetup (Name) VALUES ('Warning') RETURNING 0");
			Database.Insert("UPDATE BudgetBillingPlanSetup SET RemovalWarningNoticeSetupKey = 2 WHERE Code = 'GOLD' RETURNING 0");
			AppletHost host = Act("OnClickWarnActionButton", plainPlan, otherPlan);
			Assert.Equal(DateTime.Today, host.Rows(Grid).Single(r => Convert.ToInt32(r["BudgetBillingPlanKey"]) == plainPlan)["RemovalWarningNoticeDate"]);
			Assert.Equal(1L, Database.Scalar("SELECT COUNT(*) FROM Correspondence"));
			Assert.Null(Database.Scalar("SELECT RemovalWarningNoticeDate FROM BudgetBillingPlan WHERE BudgetBillingPlanKey = @p0", otherPlan));
		}

		[Theory]
		[InlineData("OnClickRecalculateActionButton")]
		[InlineData("OnClickRemoveActionButton")]
		[InlineData("OnClickSettleActionButton")]
		[InlineData("OnClickWarnActionButton")]
		public void ActionWithoutSelectionAsksForOne(string handler)
		{
			AppletHost host = Search();
			host.Click(handler, null);
			Assert.EndsWith("Select one or more plans first.", host.MessageBoxes.Single());
		}
	}
}
