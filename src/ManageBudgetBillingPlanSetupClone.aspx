<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:EditBox ID="ebCloneSetupCode" runat="server" Enabled="false" />
	<wx:EditBox ID="ebNewSetupCode" runat="server" Required="true" MaxLength="20" />
	<wx:Button ID="btnSave" runat="server" Text="Save" OnClick="OnClickCloneSave" />
</form></body></html>
