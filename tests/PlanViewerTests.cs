using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Billing.BusinessComponents;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class PlanViewerTests
	{
		private const string Viewer = "Welririx.Billing.BudgetBillingPlanInfoViewerApplet";

		public PlanViewerTests()
		{
			Database.Reset();
			Environment.SetEnvironmentVariable("WELRIRIX_USER", "E1");
			Environment.SetEnvironmentVariable("WELRIRIX_ACCESS", "42704,42711");
			Data.Setup("GOLD");
		}

		private static AppletHost Open(int plan)
		{
			AppletHost host = new AppletHost();
			Assert.True(host.Open(Viewer, plan).IsSuccess);
			return host;
		}

		[Fact]
		public void OpenedPlanShowsItsBillsChartAndHistory()
		{
			int plan = Data.Plan("GOLD", 100, 130, 120);
			Database.Insert("INSERT INTO BudgetedAmountHistory (BudgetBillingPlanKey, CalculationDate, BudgetedAmount) VALUES (@p0, CURRENT_DATE - 400, 90), (@p0, CURRENT_DATE - 30, 100) RETURNING 0", plan);
			AppletHost host = Open(plan);
			Assert.Equal("GOLD", host.Value("ebPlanSetup"));
			Assert.Equal(100m, host.Value("ebBudgetedAmount"));
			Assert.Equal(new object[] { 130m, 120m }, host.Rows("gdBudgetedBills").Select(r => r["Amount"]));
			Assert.Equal(new object[] { 100m, 90m }, host.Rows("gdBudgetedAmountCalculations").Select(r => r["BudgetedAmount"]));
			Assert.Contains("chart chtBudgetBilling: Actual and Budgeted Amounts", host.Show());
			Assert.DoesNotContain("ttCancelPlan [TextTemplate] hidden", host.Show());

			int other = Data.Plan("GOLD", 50, 40);
			host.Next(other);
			Assert.Equal(50m, host.Value("ebBudgetedAmount"));
			Assert.Equal(new object[] { 40m }, host.Rows("gdBudgetedBills").Select(r => r["Amount"]));
			Assert.Empty(host.Rows("gdBudgetedAmountCalculations"));

			host.Set("htmlComments", "call first");
			Assert.True(host.Save().IsSuccess);
			Assert.Equal("call first", Database.Scalar("SELECT Text FROM Comments WHERE OwnerKey = @p0", other));

			Assert.True(host.Click("OnClickAccountNumber", "ebAccountNumber").IsSuccess);
			Assert.Equal("AccountInformationViewerApplet", host.CurrentApplet);
		}

		[Fact]
		public void RecalculationShowsOldAndNewAmountsAndAddsHistory()
		{
			AppletHost host = Open(Data.Plan("GOLD", 100, 120, 110, 100));
			host.Click("OnClickRecalculateBudgetedAmount", "ttRecalculateBudgetedAmount");
			host.Answer("Yes");
			Assert.Contains(host.MessageBoxes, b => b.EndsWith("The budgeted amount changed from $100.00 to $121.00."));
			host.Answer("Ok");
			Assert.Equal(121m, host.Rows("gdBudgetedAmountCalculations")[0]["BudgetedAmount"]);
			Assert.Equal(DateTime.Today, Database.Scalar("SELECT LastRecalculationDate FROM BudgetBillingPlan"));
		}

		[Fact]
		public void RecalculationFailureIsShown()
		{
			int plan = Data.Plan("GOLD", 100, 120);
			Database.Insert("DELETE FROM Bill RETURNING 0");
			AppletHost host = Open(plan);
			host.Click("OnClickRecalculateBudgetedAmount", "ttRecalculateBudgetedAmount");
			host.Answer("Yes");
			Assert.Contains(host.MessageBoxes, b => b.EndsWith("The budgeted amount could not be recalculated."));
			Assert.Equal(100m, Database.Scalar("SELECT BudgetedAmount FROM BudgetBillingPlan"));
		}

		[Fact]
		public void DebitVarianceIsSettledOverThreeBills()
		{
			int plan = Data.Plan("GOLD", 100, 140, 130, 130);
			AppletHost host = Open(plan);
			host.Click("OnClickSettleVariance", "ttSettleVariance");
			host.Answer("Yes");
			Assert.Equal("BudgetBillingSettlementApplet", host.CurrentApplet);
			host.Click("OnClickOkSettle", null);
			Assert.Contains(host.MessageBoxes, b => b.EndsWith("Choose how to settle the variance."));
			host.Set("gaSettlementOptions_rb_SettleOnNextBills", "true");
			host.Click("OnClickOkSettle", null);
			host.Answer("Close");

			Assert.Equal("BudgetBillingPlanInfoViewerApplet", host.CurrentApplet);
			Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, DataProvider.Current.Query("SELECT SettlementAmount FROM SettlementSchedule ORDER BY SettlementScheduledDate").Rows.Cast<System.Data.DataRow>().Select(r => (decimal)r[0]));
			Assert.Equal("P", Database.Scalar("SELECT Status FROM BudgetBillingPlan"));
			Assert.Contains("ttSettleVariance [TextTemplate] hidden", host.Show());
			Assert.Contains("ttRecalculateBudgetedAmount [TextTemplate] hidden", host.Show());
		}

		[Theory]
		[InlineData(130, "The account owes a variance (debit). Settle it?")]
		[InlineData(70, "The account is owed a variance (credit). Settle it?")]
		[InlineData(100, "There is no variance to settle.")]
		public void VarianceSignChoosesTheMessage(int billed, string message)
		{
			AppletHost host = Open(Data.Plan("GOLD", 100, billed));
			host.Click("OnClickSettleVariance", "ttSettleVariance");
			Assert.EndsWith(message, host.MessageBoxes.Single());
		}

		[Fact]
		public void PlanIsCancelledWithAReason()
		{
			int plan = Data.Plan("GOLD", 100, 110);
			AppletHost host = Open(plan);
			host.Click("OnClickCancelPlan", "ttCancelPlan");
			host.Answer("Yes");
			Assert.Equal("GOLD", host.Value("ebBudgetBillingPlanSetupCode"));
			Assert.Equal("E1", host.Value("ebCancelledBy"));
			host.Set("ebCancelledReason", "MOVE");
			host.Set("commentsBudgetBillingCancellation", "moved");
			host.Click("OnClickCancelPlan", null);
			host.Answer("Close");

			Assert.Contains("ttCancelPlan [TextTemplate] hidden", host.Show());
			Assert.Equal(DateTime.Today, Database.Scalar("SELECT PlanEndDate FROM BudgetBillingPlan WHERE Status = 'C' AND CancelReason = 'MOVE' AND CancelledBy = 'E1'"));
			Assert.Equal("moved", Database.Scalar("SELECT Text FROM Comments"));
			Assert.Equal(10m, Database.Scalar("SELECT SettlementAmount FROM SettlementSchedule JOIN Settlement USING (SettlementKey) WHERE SettlementType = 'Cancel'"));

			Assert.Contains("Every control that raises OnClickRecalculateBudgetedAmount is disabled or hidden.", host.Click("OnClickRecalculateBudgetedAmount", null).Description);
			Assert.Empty(host.MessageBoxes);
		}

		[Fact]
		public void ForceSetReplacesThePendingSchedulesOfAPlan()
		{
			int plan = Data.Plan("GOLD", 100, 160);
			Settlement settlement = new Settlement();
			settlement.SetSchedule(plan, false, null, SettlementType.Settlement);
			Database.Insert("UPDATE SettlementSchedule SET BillKey = 2 WHERE SettlementScheduleKey = 2 RETURNING 0");
			Assert.True(settlement.ForceSetSchedules(plan, null, SettlementType.Cancel).IsSuccess);
			Assert.Equal(new[] { 20m, 40m }, DataProvider.Current.Query("SELECT SettlementAmount FROM SettlementSchedule ORDER BY SettlementScheduleKey").Rows.Cast<System.Data.DataRow>().Select(r => (decimal)r[0]));
		}

		[Theory]
		[InlineData("OnClickSettleVariance", "42704", "You have no access to Settle Variance.")]
		[InlineData("OnClickCancelPlan", "42711", "You have no access to Cancel Budget Billing Plan.")]
		public void UserWithoutAccessIsRefused(string handler, string access, string message)
		{
			Environment.SetEnvironmentVariable("WELRIRIX_ACCESS", access);
			AppletHost host = Open(Data.Plan("GOLD", 100, 130));
			host.Click(handler, null);
			Assert.EndsWith(message, host.MessageBoxes.Single());
		}
	}
}
