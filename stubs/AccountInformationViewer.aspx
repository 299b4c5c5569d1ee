<%-- Stand-in view of the accounts module's account information viewer (AccountInformationViewerApplet); not the vendor's. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:EditBox ID="ebAccountNumber" runat="server" Enabled="false" Bind="account.AccountNumber" />
	<wx:EditBox ID="ebAccountStatus" runat="server" Enabled="false" Bind="account.AccountStatus" />
	<wx:EditBox ID="ebTotalBalance" runat="server" Enabled="false" Format="Currency" Bind="account.TotalBalance" />
	<wx:EditBox ID="ebPastDueBalance" runat="server" Enabled="false" Format="Currency" Bind="account.PastDueBalance" />
</form></body></html>
