<%-- Stand-in view of the bills module's bill information viewer (BillInfoViewerApplet); not the vendor's. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:EditBox ID="ebBillNumber" runat="server" Enabled="false" Bind="bill.BillNumber" />
	<wx:EditBox ID="ebBillDate" runat="server" Enabled="false" Format="Date" Bind="bill.BillDate" />
	<wx:EditBox ID="ebAmount" runat="server" Enabled="false" Format="Currency" Bind="bill.Amount" />
	<wx:EditBox ID="ebBudgetedAmount" runat="server" Enabled="false" Format="Currency" Bind="bill.BudgetedAmount" />
</form></body></html>
