<%@ Control Language="C#" Inherits="Welririx.Billing.RecalcBudgetedAmountTaskManager" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<wx:GroupArea ID="gaCondition" runat="server" GroupingText="Plans to recalculate">
	<wx:EditBox ID="ebBudgetBillingPlanSetupCode" runat="server" />
	<wx:EditBox ID="ebGroup" runat="server" />
	<wx:EditBox ID="ebSubGroup" runat="server" />
	<wx:EditBox ID="ebAccountClass" runat="server" />
	<wx:EditBox ID="ebAccountArea" runat="server" />
	<wx:EditBox ID="ebBillingCycle" runat="server" />
</wx:GroupArea>
