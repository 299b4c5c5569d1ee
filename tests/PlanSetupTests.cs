/*
 * Drives the budget billing plan setup applet through AppletHost the way a user would: opening it,
 * selecting tree nodes, setting controls and clicking handlers, then checks the commands, message
 * boxes and rows left in BudgetBillingPlanSetup. NewSetup fills a valid new setup, so each test
 * changes only what it checks. One test calls the BudgetBillingPlanSetup component directly and
 * compares result codes. Every test begins from emptied tables and the access ids 42671 to 42674,
 * which the access test then narrows.
 */
using System;
using System.Linq;
using Welririx.Billing.BusinessComponents;
using Welririx.Core;
using Welririx.UI.Web;
using Xunit;
using CommonApplet = Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet;

namespace Welririx.Billing.Tests
{
	public class PlanSetupTests
	{
		public PlanSetupTests()
		{
			// Truncates every public table and restarts identities, so a test sees only its own
			// rows.
			Database.Reset();
			// UserContext reads this variable when it is built, so it is set before any host
			// opens; the variable is process-wide, which works because Database.cs turns off
			// parallel tests.
			Environment.SetEnvironmentVariable("WELRIRIX_ACCESS", "42671,42672,42673,42674");
		}

		/// <summary>Opens the setup applet and fills a valid new setup (not saved).</summary>
		internal static AppletHost NewSetup(string code)
		{
			AppletHost host = new AppletHost();
			host.Open("Welririx.Billing.ManageBudgetBillingPlanSetupApplet");
			// Creating a setup starts from the Root node of the tree.
			host.Select("trPlanSetups", "Root");
			host.Click("OnSelectSetupCreateSetup", "trPlanSetups");
			host.Set("ebCode", code);
			host.Set("ebEffectiveDate", "01/01/2026");
			host.Set("ebNumberOfBillsToSum", "3");
			host.Set("ebDivisor", "3");
			host.Set("cbRecalculationFrequency", "true");
			// The handler is clicked after the box is set, as a user's change would bring it, and
			// before the frequency itself is typed.
			host.Click("OnRecalculationFrequencySelectionChange", "cbRecalculationFrequency");
			host.Set("ebRecalculationFrequency", "6");
			host.Set("rbVarianceDistributionPeriod", "true");
			host.Click("OnSettlementOptionChange", "rbVarianceDistributionPeriod");
			host.Set("ebVarianceDistributionPeriod", "3");
			return host;
		}

		internal static void CreateSetup(string code)
		{
			AppletHost host = NewSetup(code);
			Assert.True(host.Click("OnClickSetupSave", null).IsSuccess);
		}

		[Fact]
		public void CreateReopenAndCloneSetup()
		{
			AppletHost host = NewSetup("GOLD");
			host.Set("cbAllowOverride", "true");
			Assert.True(host.Click("OnClickSetupSave", null).IsSuccess);
			Assert.Contains(host.Commands, c => c.Contains("The plan setup was saved."));
			// A saved setup appears as a new node under Root, named by its code.
			Assert.Contains(host.Commands, c => c == "node trPlanSetups/Root/GOLD");

			// A fresh host reopens the setup from the tree, so the checks below read what the save
			// kept, not the first host's controls.
			host = new AppletHost();
			host.Open("Welririx.Billing.ManageBudgetBillingPlanSetupApplet");
			host.Select("trPlanSetups", "GOLD");
			host.Click("OnClickSetupNode", "trPlanSetups");
			Assert.Equal("GOLD", host.Value("ebCode"));
			Assert.Equal(true, host.Value("cbRecalculationFrequency"));
			Assert.Equal(true, host.Value("rbVarianceDistributionPeriod"));
			Assert.Equal(true, host.Value("cbAllowOverride"));

			host.Click("OnSelectSetupClone", "trPlanSetups");
			Assert.Equal("GOLD", host.Value("ebCloneSetupCode"));
			host.Set("ebNewSetupCode", "SILVER");
			Assert.True(host.Click("OnClickCloneSave", null).IsSuccess);
			// After the clone is saved the clone applet closes and the manage applet shows the
			// copy, still carrying GOLD's distribution period of 3.
			Assert.Equal("ManageBudgetBillingPlanSetupApplet", host.CurrentApplet);
			Assert.Equal("SILVER", host.Value("ebCode"));
			Assert.Equal(3, host.Value("ebVarianceDistributionPeriod"));
		}

		/// <summary>
		/// Each row puts one bad value into an otherwise valid setup; the field named can differ
		/// from the control, e.g. a from date of 03/01 with no to date is reported on
		/// ebStartToDate, and a lowest variance of 25 equal to the lower 25 on ebLowerVariance.
		/// </summary>
		[Theory]
		[InlineData("ebCode", "", "ebCode", "Enter a plan setup code.")]
		[InlineData("ebEffectiveDate", "", "ebEffectiveDate", "Enter the effective date.")]
		[InlineData("ebExpireDate", "12/31/2025", "ebExpireDate", "The expire date is before the effective date.")]
		[InlineData("ebStartOnFromDate", "03/01", "ebStartToDate", "Enter both enrollment dates or neither.")]
		[InlineData("ebNumberOfBillsToSum", "0", "ebNumberOfBillsToSum", "Enter the bills to sum and a divisor, or a budgeted amount formula.")]
		[InlineData("cbRecalculationFrequency", "false", "ebRecalculationFrequency", "Choose a recalculation frequency or recalculation upon settlement.")]
		[InlineData("ebRecalculationFrequency", "13", "ebRecalculationFrequency", "The recalculation frequency cannot exceed 12 months.")]
		[InlineData("ebHighVariance", "90", "ebHighVariance", "The high variance must be above 100%.")]
		[InlineData("ebHigherVariance", "125", "ebHigherVariance", "The higher variance must be above the high variance.")]
		[InlineData("ebHighestVariance", "150", "ebHighestVariance", "The highest variance must be above the higher variance.")]
		[InlineData("ebLowVariance", "100", "ebLowVariance", "The low variance must be below 100%.")]
		[InlineData("ebLowerVariance", "50", "ebLowerVariance", "The lower variance must be below the low variance.")]
		[InlineData("ebLowestVariance", "25", "ebLowerVariance", "The lowest variance must be below the lower variance.")]
		[InlineData("ebLowestVariance", "0", "ebLowestVariance", "The lowest variance must be above 0%.")]
		[InlineData("ebVarianceDistributionPeriod", "13", "ebVarianceDistributionPeriod", "The variance distribution period must be 1 to 12 bills.")]
		public void SaveCheckRefusesWithMessageOnField(string control, string value, string field, string message)
		{
			AppletHost host = NewSetup("GOLD");
			host.Set(control, value);
			// Clicked for every row so the row that clears cbRecalculationFrequency takes effect;
			// in the other rows the box stays checked.
			host.Click("OnRecalculationFrequencySelectionChange", "cbRecalculationFrequency");
			host.Click("OnClickSetupSave", null);
			Assert.Equal("validation " + field + ": " + message, host.Commands.Single(c => c.StartsWith("validation")));
			// A refused save must leave no setup row at all.
			Assert.Null(Database.Scalar("SELECT Code FROM BudgetBillingPlanSetup"));
		}

		[Fact]
		public void SaveChecksOnTheComponent()
		{
			CreateSetup("GOLD");
			BudgetBillingPlanSetup setup = new BudgetBillingPlanSetup { Code = "GOLD" };
			setup.LoadByID();
			// Adding GOLD a second time is refused as a duplicate code.
			Assert.Equal(CommonApplet.CodeDuplicate, setup.AddSetup().Code);
			setup.EnrollmentFromDate = new DateTime(2024, 2, 29);
			setup.EnrollmentToDate = new DateTime(2024, 6, 30);
			// A February 29 enrollment from date is refused, and below a from date equal to the to
			// date.
			Assert.Equal(CommonApplet.EnrollmentStartDateFeb29DateInvalid, setup.UpdateSetup().Code);
			setup.EnrollmentFromDate = new DateTime(2024, 6, 30);
			Assert.Equal(CommonApplet.EnrollmentStartDateSameAsToDateInvalid, setup.UpdateSetup().Code);
			setup.Code = "NONE";
			Assert.True(setup.LoadByKey().IsNoDataFound);
		}

		[Fact]
		public void AnInquireOnlyUserCanNeitherCreateDeleteNorSaveASetup()
		{
			CreateSetup("GOLD");
			// With only 42671 granted, the test expects create, edit, save and delete all to be
			// refused.
			Environment.SetEnvironmentVariable("WELRIRIX_ACCESS", "42671");
			AppletHost host = new AppletHost();
			host.Open("Welririx.Billing.ManageBudgetBillingPlanSetupApplet");
			host.Select("trPlanSetups", "Root");
			Assert.False(host.Click("OnSelectSetupCreateSetup", "trPlanSetups").IsSuccess);
			host.Select("trPlanSetups", "GOLD");
			host.Click("OnClickSetupNode", "trPlanSetups");
			// The divisor still shows its stored 3 but disabled, and a Set on it fails.
			Assert.Contains("ebDivisor = 3 disabled", host.Show());
			Assert.False(host.Set("ebDivisor", "7").IsSuccess);
			Assert.False(host.Click("OnClickSetupSave", null).IsSuccess);
			Assert.False(host.Click("OnSelectSetupDelete", "trPlanSetups").IsSuccess);
			// The refusals come back as failed results, with no message box.
			Assert.Empty(host.MessageBoxes);
			Assert.Equal(3, Database.Scalar("SELECT Divisor FROM BudgetBillingPlanSetup WHERE Code = 'GOLD'"));

			// Adding 42672 is enough for a new setup to be created and saved.
			Environment.SetEnvironmentVariable("WELRIRIX_ACCESS", "42671,42672");
			Assert.True(NewSetup("SILVER").Click("OnClickSetupSave", null).IsSuccess);
			Assert.Equal("SILVER", Database.Scalar("SELECT Code FROM BudgetBillingPlanSetup WHERE Code = 'SILVER'"));
		}

		[Fact]
		public void DeleteIsRefusedWhileAPlanUsesTheSetup()
		{
			CreateSetup("GOLD");
			Database.Insert("INSERT INTO BudgetBillingPlan (AccountKey, BudgetBillingPlanSetup, PlanStartDate) VALUES (2, 'GOLD', CURRENT_DATE) RETURNING BudgetBillingPlanKey");
			AppletHost host = new AppletHost();
			host.Open("Welririx.Billing.ManageBudgetBillingPlanSetupApplet");
			host.Select("trPlanSetups", "GOLD");
			host.Click("OnSelectSetupDelete", "trPlanSetups");
			// Even when the confirmation is answered Yes, the plan that names GOLD blocks the
			// delete.
			host.Answer("Yes");
			Assert.Contains(host.MessageBoxes, b => b.Contains("Budget billing plans use this plan setup; it cannot be deleted."));
			Assert.Equal("GOLD", Database.Scalar("SELECT Code FROM BudgetBillingPlanSetup"));
		}

		[Fact]
		public void CloneOntoAnExistingCodeIsRefused()
		{
			CreateSetup("GOLD");
			CreateSetup("SILVER");
			AppletHost host = new AppletHost();
			host.Open("Welririx.Billing.ManageBudgetBillingPlanSetupApplet");
			host.Select("trPlanSetups", "GOLD");
			host.Click("OnSelectSetupClone", "trPlanSetups");
			host.Set("ebNewSetupCode", "SILVER");
			host.Click("OnClickCloneSave", null);
			Assert.Contains("validation ebNewSetupCode: SILVER already exists as a plan setup code.", host.Commands);
			// A refused clone keeps the clone applet open so the code can be changed.
			Assert.Equal("ManageBudgetBillingPlanSetupCloneApplet", host.CurrentApplet);
		}
	}
}
