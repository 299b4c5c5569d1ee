using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class ReviewTests
	{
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
	}
}
