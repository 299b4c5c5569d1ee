<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html><body><form runat="server">
	<wx:Button ID="btnSave" runat="server" Text="Save" />
	<wx:GroupArea ID="gaPlan" runat="server">
		<wx:EditBox ID="ebAccountNumber" runat="server" Bind="budgetBillingPlan.Account.AccountNumber" OnClick="OnClickAccountNumber" />
		<wx:EditBox ID="ebPlanSetup" runat="server" Enabled="false" Bind="budgetBillingPlan.BudgetBillingPlanSetup.Code" />
		<wx:EditBox ID="ebBillType" runat="server" Enabled="false" Bind="budgetBillingPlan.BillType.BillType" />
		<wx:EditBox ID="ebStatus" runat="server" Enabled="false" Bind="budgetBillingPlan.Status" />
		<wx:EditBox ID="ebPlanStartDate" runat="server" Enabled="false" Format="Date" Bind="budgetBillingPlan.PlanStartDate" />
		<wx:EditBox ID="ebPlanEndDate" runat="server" Enabled="false" Format="Date" Bind="budgetBillingPlan.PlanEndDate" />
		<wx:EditBox ID="ebBudgetedAmount" runat="server" Enabled="false" Format="Currency" Bind="budgetBillingPlan.BudgetedAmount" />
		<wx:EditBox ID="htmlComments" runat="server" TextMode="MultiLine" Bind="budgetBillingPlan.Comments.Text" />
		<wx:TextTemplate ID="ttRecalculateBudgetedAmount" runat="server" OnClick="OnClickRecalculateBudgetedAmount" />
		<wx:TextTemplate ID="ttSettleVariance" runat="server" OnClick="OnClickSettleVariance" />
		<wx:TextTemplate ID="ttCancelPlan" runat="server" OnClick="OnClickCancelPlan" />
	</wx:GroupArea>
	<wx:Grid ID="gdBudgetedBills" runat="server" Bind="budgetBillingPlan.Bills" PrimaryColumn="BillKey">
		<wx:GridColumn ID="BillKey" Caption="Bill" HideAlways="true" />
		<wx:GridColumn ID="BillNumber" Caption="Bill #" />
		<wx:GridColumn ID="BillDate" Caption="Bill Date" Format="Date" />
		<wx:GridColumn ID="Amount" Caption="Actual" Format="Currency" />
		<wx:GridColumn ID="BudgetedAmount" Caption="Budgeted" Format="Currency" />
	</wx:Grid>
	<wx:Grid ID="gdSettlements" runat="server" Bind="budgetBillingPlan.Settlements" PrimaryColumn="SettlementKey">
		<wx:GridColumn ID="SettlementKey" Caption="Settlement" HideAlways="true" />
		<wx:GridColumn ID="SettlementDate" Caption="Date" Format="Date" />
		<wx:GridColumn ID="SettlementType" Caption="Type" />
		<wx:GridColumn ID="Comments" Caption="Comments" />
	</wx:Grid>
	<wx:Grid ID="gdBudgetedAmountCalculations" runat="server" Bind="budgetedAmountHistories">
		<wx:GridColumn ID="CalculationDate" Caption="Calculated" Format="Date" />
		<wx:GridColumn ID="BudgetedAmount" Caption="Budgeted Amount" Format="Currency" />
	</wx:Grid>
</form></body></html>
