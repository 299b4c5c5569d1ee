<%-- Stand-in view of the formulas module's formula popup (FormulaPopupApplet); not the vendor's. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:Grid ID="gdLookup" runat="server" PrimaryColumn="FormulaKey">
		<wx:GridColumn ID="FormulaKey" Caption="Key" />
		<wx:GridColumn ID="Name" Caption="Formula" />
		<wx:GridColumn ID="Expression" Caption="Expression" />
	</wx:Grid>
	<wx:Button ID="btnSelect" runat="server" Text="Select" OnClick="OnClickSelect" />
</form></body></html>
