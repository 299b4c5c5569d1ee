<%@ Page Language="C#" Inherits="Welririx.Billing.BudgetBillingSignup" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:EditBox ID="ebBudgetBillingPlanCode" runat="server" Bind="BudgetBillingPlan.BudgetBillingPlanSetup.Code" />
	<wx:EditBox ID="ebBillType" runat="server" Bind="BudgetBillingPlan.BillType.BillType" OnPopup="OnBillTypePopupSelect" />
	<wx:EditBox ID="ebEnrolledBy" runat="server" Bind="BudgetBillingPlan.EnrolledBy.EmployeeID" OnTextChanged="OnEnrolledByChange" />
	<wx:EditBox ID="ebEnrolledLastName" runat="server" Enabled="false" />
	<wx:EditBox ID="ebChargeBy" runat="server" />
	<wx:EditBox ID="ebChargeDate" runat="server" Format="Date" />
	<wx:GroupArea ID="gaCalculation" runat="server">
		<wx:UserControlContainer ID="uccBudgetedAmount" runat="server" />
		<wx:UserControlContainer ID="uccCalculate" runat="server" />
	</wx:GroupArea>
	<wx:GroupArea ID="gaComments" runat="server">
		<wx:TextTemplate ID="ttCommentsLink" runat="server" />
		<wx:UserControlContainer ID="uccComments" runat="server" />
	</wx:GroupArea>
	<wx:Button ID="btnDone" runat="server" Text="Save" OnClick="OnSaveClick" />
	<wx:Button ID="btnClear" runat="server" Text="Clear" OnClick="OnClickClear" />
</form></body></html>
