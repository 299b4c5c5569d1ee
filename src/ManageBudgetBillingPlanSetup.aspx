<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:Button ID="btnSave" runat="server" Text="Save" OnClick="OnClickSetupSave" />
	<wx:Tree ID="trPlanSetups" runat="server" OnNodeClick="OnClickSetupNode" />
	<wx:UserControlContainer ID="uccInformation" runat="server" Src="ManageBudgetBillingPlanSetupInformation.ascx" />
</form></body></html>
