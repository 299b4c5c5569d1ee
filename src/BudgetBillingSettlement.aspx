<%@ Page Language="C#" Inherits="Welririx.Billing.BudgetBillingSettlement" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:GroupArea ID="gaSettlementOptions" runat="server" />
	<wx:EditBox ID="settlementComments" runat="server" TextMode="MultiLine" />
	<wx:Button ID="btnOk" runat="server" Text="OK" OnClick="OnClickOkSettle" />
	<wx:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="OnClickCancelSettle" />
	<wx:Button ID="btnClear" runat="server" Text="Clear" OnClick="OnClickClear" />
</form></body></html>
