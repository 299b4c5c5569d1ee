using System.Linq;
using Welririx.Core;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class RecalcTaskTests
	{
		private const string Task = "Welririx.Billing.RecalcBudgetedAmountTaskManagerApplet";

		public RecalcTaskTests()
		{
			Database.Reset();
			foreach (string table in new[] { "BudgetBillingPlanSetup", "AccountGroup", "SubGroup", "AccountClass", "AccountArea", "BillingCycle" })
			{
				Database.Insert("INSERT INTO " + table + " (Code) VALUES ('OK') RETURNING 0");
			}
		}

		[Fact]
		public void NewTaskConditionIsValidatedSavedAsXmlAndReopened()
		{
			AppletHost host = new AppletHost();
			Assert.True(host.Open(Task, 5).IsSuccess);
			host.Set("ebBudgetBillingPlanSetupCode", "OK");
			host.Set("ebGroup", "OK");
			Assert.True(host.Validate().IsSuccess);
			string config;
			Assert.True(host.Condition(out config).IsSuccess);
			Assert.Contains("<BudgetBillingPlanSetupCode>OK</BudgetBillingPlanSetupCode>", config);
			Assert.Contains("<Group>OK</Group>", config);

			host = new AppletHost();
			Assert.True(host.Open(Task, 5, config).IsSuccess);
			Assert.Equal("OK", host.Value("ebBudgetBillingPlanSetupCode"));
			Assert.Equal("OK", host.Value("ebGroup"));
			Assert.Equal("", host.Value("ebSubGroup"));
		}

		[Theory]
		[InlineData("ebBudgetBillingPlanSetupCode", 649722200154204L, "The budget billing plan setup code is not valid.")]
		[InlineData("ebGroup", 649722200154201L, "The account group is not valid.")]
		[InlineData("ebSubGroup", 649722200154208L, "The account subgroup is not valid.")]
		[InlineData("ebAccountClass", 649722200154205L, "The account class is not valid.")]
		[InlineData("ebAccountArea", 649722200154202L, "The account area is not valid.")]
		[InlineData("ebBillingCycle", 649722200154203L, "The billing cycle is not valid.")]
		public void UnknownCodeStopsValidationAndCondition(string box, long code, string message)
		{
			AppletHost host = new AppletHost();
			host.Open(Task, 5);
			foreach (string other in new[] { "ebBudgetBillingPlanSetupCode", "ebGroup", "ebSubGroup", "ebAccountClass", "ebAccountArea", "ebBillingCycle" })
			{
				host.Set(other, "OK");
			}
			host.Set(box, "NO");
			Result result = host.Validate();
			Assert.Equal(code, result.Code);
			Assert.Equal(message, result.Description);
			string config;
			Assert.Equal(code, host.Condition(out config).Code);
			Assert.Null(config);
		}

		[Fact]
		public void EmptyBoxIsNoFilter()
		{
			AppletHost host = new AppletHost();
			host.Open(Task, 5);
			host.Set("ebBillingCycle", "OK");
			string config;
			Assert.True(host.Condition(out config).IsSuccess);
			Assert.Contains("<Group />", config);
			Assert.Contains("<BillingCycle>OK</BillingCycle>", config);
		}
	}
}
