<%-- Stand-in view of the correspondence module's correspondence setup lookup (CorrespondenceSetupLookupApplet); not the vendor's. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:Grid ID="gdLookup" runat="server" PrimaryColumn="CorrespondenceProcessSetupKey">
		<wx:GridColumn ID="CorrespondenceProcessSetupKey" Caption="Key" />
		<wx:GridColumn ID="Name" Caption="Setup" />
		<wx:GridColumn ID="CorrespondenceType" Caption="Type" />
	</wx:Grid>
	<wx:Button ID="btnSelect" runat="server" Text="Select" OnClick="OnClickSelect" />
</form></body></html>
