using System;
using System.Linq;
using Welririx.Billing.BusinessComponents;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class SignupTests
	{
		private const string Signup = "Welririx.Billing.BudgetBillingSignupApplet";

		public SignupTests()
		{
			Database.Reset();
			Environment.SetEnvironmentVariable("WELRIRIX_USER", "E1");
			Database.Insert("INSERT INTO Employee VALUES ('E1', 'Smith') RETURNING 0");
			Database.Insert("INSERT INTO BillType (BillType, IsEnrollmentDefault) VALUES ('REG', true) RETURNING 0");
		}

		[Fact]
		public void AccountWithBillsIsEnrolledAtTheWorkedOutAmount()
		{
			Data.Setup("GOLD");
			int account = Data.Account("", "", 120, 110, 100, 500);
			AppletHost host = new AppletHost();
			host.Open(Signup, account);
			Assert.Equal("GOLD", host.Value("ebBudgetBillingPlanCode"));
			Assert.Equal("REG", host.Value("ebBillType"));
			Assert.Equal("E1", host.Value("ebEnrolledBy"));
			Assert.Equal("Smith", host.Value("ebEnrolledLastName"));
			Database.Insert("INSERT INTO BillType (BillType) VALUES ('BB') RETURNING 0");
			host.Click("OnBillTypePopupSelect", "ebBillType");
			host.Select("gdLookup", "3");
			host.Click("OnClickSelect", null);
			Assert.Equal("BB", host.Value("ebBillType"));

			Assert.True(host.Click("OnSaveClick", null).IsSuccess);

			Assert.Null(host.CurrentApplet);
			Assert.Equal(121.00m, Database.Scalar("SELECT BudgetedAmount FROM BudgetBillingPlan WHERE AccountKey = @p0 AND Status = 'A' AND EnrolledBy = 'E1'", account));
			Assert.Equal(121.00m, Database.Scalar("SELECT BudgetedAmount FROM BudgetedAmountHistory"));
			Assert.Equal(3, Database.Scalar("SELECT BillTypeKey FROM BudgetBillingPlan"));
		}

		[Fact]
		public void WarningRefusesAndNamesTheAccountStatus()
		{
			Data.Setup("GOLD");
			AppletHost host = new AppletHost();
			host.Open(Signup, Data.Account(", AccountStatus", ", 'I'", 100));
			host.Click("OnSaveClick", null);
			Assert.Contains("message box Information [Ok] : The account is Inactive; it cannot be enrolled.", host.MessageBoxes);
			Assert.Equal("BudgetBillingSignupApplet", host.CurrentApplet);
			Assert.Null(Database.Scalar("SELECT BudgetBillingPlanKey FROM BudgetBillingPlan"));
		}

		[Fact]
		public void UnknownBillTypeIsShownAndEnrollsNothing()
		{
			Data.Setup("GOLD");
			AppletHost host = new AppletHost();
			host.Open(Signup, Data.Account("", "", 100));
			host.Set("ebBillType", "XYZ");
			Assert.Equal("No bill type XYZ.", host.Click("OnSaveClick", null).Description);
			Assert.Equal("BudgetBillingSignupApplet", host.CurrentApplet);
			Assert.Null(Database.Scalar("SELECT BudgetBillingPlanKey FROM BudgetBillingPlan"));
		}

		[Theory]
		[InlineData("No", false)]
		[InlineData("Yes", true)]
		public void QueryIsAcceptedOrRefused(string answer, bool enrolled)
		{
			Data.Setup("GOLD", ", IsOverrideAllowed, MaximumPastDueAmount", ", true, 100");
			AppletHost host = new AppletHost();
			host.Open(Signup, Data.Account(", PastDueBalance", ", 450", 100));
			host.Click("OnSaveClick", null);
			Assert.Contains(host.MessageBoxes, b => b.Contains("past due balance is above the plan setup's maximum"));
			host.Answer(answer);
			Assert.Equal(enrolled, Database.Scalar("SELECT BudgetBillingPlanKey FROM BudgetBillingPlan") != null);
		}

		[Fact]
		public void WithoutBillsTheAmountBoxAppearsAndItsAmountIsEnrolled()
		{
			Data.Setup("GOLD");
			AppletHost host = new AppletHost();
			host.Open(Signup, Data.Account("", ""));
			host.Click("OnSaveClick", null);
			Assert.Contains(host.MessageBoxes, b => b.Contains("No budgeted amount can be worked out"));
			host.Answer("Ok");
			host.Set("ebBudgetedAmount", "-5");
			host.Click("OnSaveClick", null);
			Assert.Contains(host.MessageBoxes, b => b.Contains("The budgeted amount cannot be negative."));
			host.Answer("Ok");
			host.Set("ebBudgetedAmount", "75");
			host.Click("OnSaveClick", null);
			Assert.Equal(75.00m, Database.Scalar("SELECT BudgetedAmount FROM BudgetBillingPlan"));
		}

		private static BudgetBillingPlan Plan(int account, string setup)
		{
			BudgetBillingPlan plan = new BudgetBillingPlan();
			plan.Account.AccountKey = account;
			plan.BudgetBillingPlanSetup.Code = setup;
			plan.BillType.BillType = "REG";
			return plan;
		}

		[Fact]
		public void AmountComesFromTheEntryThenTheFormulaThenTheBills()
		{
			Data.Setup("GOLD");
			int formula = Database.Insert("INSERT INTO Formula (EventName, Name, Expression) VALUES ('BudgetedAmountFormula', 'AVG', '[AverageBill] * 2') RETURNING FormulaKey");
			Data.Setup("FORM", ", BudgetedAmountFormulaKey", ", " + formula);
			int account = Data.Account("", "", 60, 40);

			BudgetBillingPlan plan = Plan(account, "GOLD");
			plan.BudgetedAmount = 50;
			Assert.True(plan.EnrollAccount().IsSuccess);
			Assert.Equal(50m, plan.BudgetedAmount);

			plan = Plan(account, "FORM");
			Result query = plan.EnrollAccount();
			Assert.Equal(BudgetBillingEnrollmentResultCodes.INFOSignUpError, query.Code);
			Assert.Equal(BudgetBillingEnrollmentErrors.BudgetedAmountChangeFormula, query.Properties["BudgetBillingEnrollmentErrors"]);
			Assert.Equal("$100.00", query.Description);
			plan.IsEnrollOverrided = true;
			Assert.True(plan.EnrollAccount().IsSuccess);
			Assert.Equal(100m, plan.BudgetedAmount);

			plan = Plan(account, "GOLD");
			plan.EnrollAccount();
			Assert.Equal(36.67m, plan.BudgetedAmount);

			plan = Plan(account, "NONE");
			Assert.Equal(ResultSeverity.Error, plan.EnrollAccount().Severity);
		}

		[Theory]
		[InlineData(", MaximumPastDueAmount", ", 100", ", PastDueBalance", ", 100.01", BudgetBillingEnrollmentErrors.PastDueAmountExceeded)]
		[InlineData(", MinimumCreditRating", ", 600", ", CreditRating", ", 599", BudgetBillingEnrollmentErrors.CreditRatingBelowMinimum)]
		[InlineData(", NumberOfMonthsBillHistory", ", 4", "", "", BudgetBillingEnrollmentErrors.InsufficientBillHistory)]
		[InlineData("", "", ", DelinquencyFlag", ", 'Y'", BudgetBillingEnrollmentErrors.AccountDelinquent)]
		[InlineData(", EnrollmentFromDate, EnrollmentToDate", ", CURRENT_DATE + 1, CURRENT_DATE + 2", "", "", BudgetBillingEnrollmentErrors.OutsideEnrollmentPeriod)]
		[InlineData(", EnrollmentEligibilityFormulaKey", ", 2", "", "", BudgetBillingEnrollmentErrors.NotEligibleByFormula)]
		[InlineData("", "", ", BlngStat", ", 'B'", BudgetBillingEnrollmentErrors.AccountCurrentlyBilling)]
		public void EligibilityCheckTriggers(string setupColumns, string setupValues, string accountColumns, string accountValues, BudgetBillingEnrollmentErrors expected)
		{
			Database.Insert("INSERT INTO Formula (EventName, Name, Expression) VALUES ('EnrollmentEligibilityFormula', 'RICH', 'IIF([TotalBalance] > 1000, 1, 0)') RETURNING 0");
			Data.Setup("GOLD", setupColumns, setupValues);
			Result result = Plan(Data.Account(accountColumns, accountValues, 100, 100, 100), "GOLD").EnrollAccount();
			Result entry = result.Single(r => !r.IsSuccess);
			Assert.Equal(expected, entry.Properties["BudgetBillingEnrollmentErrors"]);
			Assert.Equal(expected == BudgetBillingEnrollmentErrors.AccountCurrentlyBilling ? ResultSeverity.Information : ResultSeverity.Warning, entry.Severity);
		}

		[Fact]
		public void EnrollmentPeriodRunsOverTheYearEnd()
		{
			Data.Setup("GOLD", ", EnrollmentFromDate, EnrollmentToDate", ", CURRENT_DATE - 1, CURRENT_DATE - 2");
			Assert.True(Plan(Data.Account("", "", 100), "GOLD").EnrollAccount().IsSuccess);
		}

		[Fact]
		public void SetupCodeIsPrefilledOnlyWhenExactlyOneIsCurrent()
		{
			Data.Setup("GOLD");
			Database.Insert("INSERT INTO BudgetBillingPlanSetup (Code, EffectiveDate) VALUES ('LATER', CURRENT_DATE + 1), ('OLD', '2020-01-01') RETURNING 0");
			Database.Insert("UPDATE BudgetBillingPlanSetup SET ExpireDate = CURRENT_DATE - 1 WHERE Code = 'OLD' RETURNING 0");
			AppletHost host = new AppletHost();
			host.Open(Signup, Data.Account("", ""));
			Assert.Equal("GOLD", host.Value("ebBudgetBillingPlanCode"));

			Data.Setup("SILVER");
			host = new AppletHost();
			host.Open(Signup, Data.Account("", ""));
			Assert.Equal("", host.Value("ebBudgetBillingPlanCode"));
		}
	}
}
