<%@ Page Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<html>
<body>
<form runat="server">
	<wx:GroupArea ID="gaSearch" runat="server" GroupingText="Search">
		<wx:EditBox ID="ebBBPlanCode" runat="server" />
		<wx:EditBox ID="ebNextSettlementDateFrom" runat="server" Format="Date" />
		<wx:EditBox ID="ebNextSettlementDateTo" runat="server" Format="Date" />
		<wx:EditBox ID="ebNextRecalculationDateFrom" runat="server" Format="Date" />
		<wx:EditBox ID="ebNextRecalculationDateTo" runat="server" Format="Date" />
		<wx:DropDownBox ID="ddbVarianceComparison" runat="server" Values="All,Severity1,Severity2,Severity3" />
		<wx:CheckBox ID="cbInDelinquency" runat="server" Text="In delinquency" />
		<wx:EditBox ID="ebAccountClass" runat="server" />
		<wx:EditBox ID="ebBillingCycle" runat="server" />
		<wx:EditBox ID="ebGroup" runat="server" />
		<wx:EditBox ID="ebSubgroup" runat="server" />
		<wx:EditBox ID="ebBillingStatus" runat="server" />
		<wx:Button ID="btnSearch" runat="server" Text="Search" OnClick="OnClickSearch" />
		<wx:Button ID="btnClear" runat="server" Text="Clear" OnClick="OnClickClear" />
	</wx:GroupArea>
	<wx:Grid ID="gdBudgetBillingPlans" runat="server" PrimaryColumn="BudgetBillingPlanKey" SelectionMode="Multiple">
		<wx:GridColumn ID="BudgetBillingPlanKey" Caption="Plan" HideAlways="true" />
		<wx:GridColumn ID="AccountNumber" Caption="Account" />
		<wx:GridColumn ID="BudgetBillingPlanSetup" Caption="Plan Setup" />
		<wx:GridColumn ID="BudgetedAmount" Caption="Budgeted Amount" Format="Currency" />
		<wx:GridColumn ID="NextSettlementDate" Caption="Next Settlement" Format="Date" />
		<wx:GridColumn ID="NextRecalculationDate" Caption="Next Recalculation" Format="Date" />
		<wx:GridColumn ID="AccountBalance" Caption="Account Balance" Format="Currency" AllowSort="false" />
		<wx:GridColumn ID="PastDueBalance" Caption="Past Due" Format="Currency" AllowSort="false" />
		<wx:GridColumn ID="LastRecalculationDate" Caption="Last Recalculation" Format="Date" AllowSort="false" />
		<wx:GridColumn ID="ActualPercentString" Caption="Variance %" AllowSort="false" />
		<wx:GridColumn ID="AccountStatus" Caption="Account Status" />
		<wx:GridColumn ID="RemovalWarningNoticeDate" Caption="Warning Notice" Format="Date" />
	</wx:Grid>
	<wx:Button ID="btnRecalculate" runat="server" Text="Recalculate" OnClick="OnClickRecalculateActionButton" />
	<wx:Button ID="btnRemove" runat="server" Text="Remove" OnClick="OnClickRemoveActionButton" />
	<wx:Button ID="btnSettle" runat="server" Text="Settle" OnClick="OnClickSettleActionButton" />
	<wx:Button ID="btnWarn" runat="server" Text="Send Warning Notice" OnClick="OnClickWarnActionButton" />
</form>
</body>
</html>
