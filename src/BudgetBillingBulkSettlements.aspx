<%@ Page Language="C#" Inherits="Welririx.Billing.BudgetBillingBulkSettlements" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:RadioButton ID="rbSettleLumpSum" runat="server" GroupName="BulkSettlement" Checked="true" Text="Settle as a lump sum on the next bill" OnCheckedChanged="OnSettlementOptionChange" />
	<wx:RadioButton ID="rbDistribute" runat="server" GroupName="BulkSettlement" Text="Spread over the distribution period" OnCheckedChanged="OnSettlementOptionChange" />
	<wx:Button ID="btnSettle" runat="server" Text="Settle" OnClick="OnBulkSettle" />
</form></body></html>
