<%-- Stand-in view of the bill types module's bill type lookup popup (TransactionLookupBillTypePopupApplet); not the vendor's. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:Grid ID="gdLookup" runat="server" PrimaryColumn="BillTypeKey">
		<wx:GridColumn ID="BillTypeKey" Caption="Key" />
		<wx:GridColumn ID="BillType" Caption="Bill Type" />
		<wx:GridColumn ID="Description" Caption="Description" />
	</wx:Grid>
	<wx:Button ID="btnSelect" runat="server" Text="Select" OnClick="OnClickSelect" />
</form></body></html>
