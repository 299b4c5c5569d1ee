<%@ Page Language="C#" Inherits="Welririx.Billing.BudgetBillingCancelPlan" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:EditBox ID="ebBudgetBillingPlanSetupCode" runat="server" Enabled="false" />
	<wx:EditBox ID="ebBudgetBillingPlanBillType" runat="server" Enabled="false" />
	<wx:EditBox ID="ebBudgetBillingPlanStart" runat="server" Enabled="false" Format="Date" />
	<wx:EditBox ID="ebCancelledBy" runat="server" Enabled="false" />
	<wx:EditBox ID="ebCancelledReason" runat="server" MaxLength="20" />
	<wx:EditBox ID="commentsBudgetBillingCancellation" runat="server" TextMode="MultiLine" />
	<wx:Button ID="btnCancelPlan" runat="server" Text="Cancel Plan" OnClick="OnClickCancelPlan" />
</form></body></html>
