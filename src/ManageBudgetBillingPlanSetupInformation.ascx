<%@ Control Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<wx:GroupArea ID="gaMain" runat="server">
	<wx:GroupArea ID="gaPlan" runat="server">
		<wx:EditBox ID="ebCode" runat="server" Bind="BudgetBillingPlanSetup.Code" MaxLength="20" />
		<wx:EditBox ID="ebEffectiveDate" runat="server" Format="Date" Bind="BudgetBillingPlanSetup.EffectiveDate" />
		<wx:EditBox ID="ebExpireDate" runat="server" Format="Date" Bind="BudgetBillingPlanSetup.ExpireDate" />
	</wx:GroupArea>
	<wx:GroupArea ID="gaEligibility" runat="server">
		<wx:CheckBox ID="cbDelinquencyEligible" runat="server" Bind="BudgetBillingPlanSetup.IsDelinquencyEligible" />
		<wx:CheckBox ID="cbPastDue" runat="server" OnCheckedChanged="OnPastDueAmountSelectionChange" />
		<wx:EditBox ID="ebPastDueAmount" runat="server" Format="Currency" Bind="BudgetBillingPlanSetup.MaximumPastDueAmount" Enabled="false" />
		<wx:CheckBox ID="cbCreditRating" runat="server" OnCheckedChanged="OnCreditRatingSelectionChange" />
		<wx:EditBox ID="ebCreditRating" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.MinimumCreditRating" Enabled="false" />
		<wx:CheckBox ID="cbBillHistory" runat="server" OnCheckedChanged="OnBillHistorySelectionChange" />
		<wx:EditBox ID="ebBillHistory" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.NumberOfMonthsBillHistory" Enabled="false" />
		<wx:CheckBox ID="cbEnrollmentEligibilityFormula" runat="server" OnCheckedChanged="OnEnrollmentEligibilityFormulaSelectionChange" />
		<wx:EditBox ID="ebEnrollmentEligibilityFormula" runat="server" Bind="BudgetBillingPlanSetup.EnrollmentEligibilityFormula.HandlerDisplayName" Enabled="false" OnPopup="OnEnrollmentEligibilityFormulaPopup" OnTextChanged="OnEnrollmentEligibilityFormulaChange" />
		<wx:CheckBox ID="cbAllowOverride" runat="server" Bind="BudgetBillingPlanSetup.IsOverrideAllowed" />
		<wx:EditBox ID="ebStartOnFromDate" runat="server" ToolTip="MM/dd" />
		<wx:EditBox ID="ebStartToDate" runat="server" ToolTip="MM/dd" />
	</wx:GroupArea>
	<wx:GroupArea ID="gaCalculation" runat="server">
		<wx:EditBox ID="ebNumberOfBillsToSum" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.NumberOfBillsToSum" OnTextChanged="OnCalculationFieldsChange" />
		<wx:EditBox ID="ebDivisor" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.Divisor" OnTextChanged="OnCalculationFieldsChange" />
		<wx:EditBox ID="ebPercentageToIncrease" runat="server" Format="Currency" Bind="BudgetBillingPlanSetup.PercentageToIncrease" OnTextChanged="OnCalculationFieldsChange" />
		<wx:EditBox ID="ebBudgetedAmountFormula" runat="server" Bind="BudgetBillingPlanSetup.BudgetedAmountFormula.HandlerDisplayName" OnPopup="OnBudgetedAmountFormulaPopup" OnTextChanged="OnBudgetedAmountFormulaChange" />
		<wx:CheckBox ID="cbUponSettlement" runat="server" Bind="BudgetBillingPlanSetup.IsRecalculatedUponSettlement" />
		<wx:CheckBox ID="cbRecalculationFrequency" runat="server" OnCheckedChanged="OnRecalculationFrequencySelectionChange" />
		<wx:EditBox ID="ebRecalculationFrequency" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.RecalculationFrequency" Enabled="false" />
	</wx:GroupArea>
	<wx:GroupArea ID="gaSettlement" runat="server">
		<wx:RadioButton ID="rbSettledOnLastBill" runat="server" GroupName="Settlement" Bind="BudgetBillingPlanSetup.IsSettledOnLastBill" OnCheckedChanged="OnSettlementOptionChange" />
		<wx:RadioButton ID="rbVarianceDistributionPeriod" runat="server" GroupName="Settlement" OnCheckedChanged="OnSettlementOptionChange" />
		<wx:EditBox ID="ebVarianceDistributionPeriod" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.VarianceDistributionPeriod" Enabled="false" />
		<wx:EditBox ID="ebHighVariance" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HighVariancePercentage" />
		<wx:EditBox ID="ebHigherVariance" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HigherVariancePercentage" />
		<wx:EditBox ID="ebHighestVariance" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HighestVariancePercentage" />
		<wx:EditBox ID="ebLowVariance" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowVariancePercentage" />
		<wx:EditBox ID="ebLowerVariance" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowerVariancePercentage" />
		<wx:EditBox ID="ebLowestVariance" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowestVariancePercentage" />
	</wx:GroupArea>
	<wx:GroupArea ID="gaColors" runat="server">
		<wx:EditBox ID="ebHighBackground" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HighBackground" />
		<wx:EditBox ID="ebHighText" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HighText" />
		<wx:EditBox ID="ebHigherBackground" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HigherBackground" />
		<wx:EditBox ID="ebHigherText" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HigherText" />
		<wx:EditBox ID="ebHighestBackground" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HighestBackground" />
		<wx:EditBox ID="ebHighestText" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.HighestText" />
		<wx:EditBox ID="ebLowBackground" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowBackground" />
		<wx:EditBox ID="ebLowText" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowText" />
		<wx:EditBox ID="ebLowerBackground" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowerBackground" />
		<wx:EditBox ID="ebLowerText" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowerText" />
		<wx:EditBox ID="ebLowestBackground" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowestBackground" />
		<wx:EditBox ID="ebLowestText" runat="server" Format="Integer" Bind="BudgetBillingPlanSetup.LowestText" />
		<wx:TextTemplate ID="ttDefaultColors" runat="server" OnClick="OnClickSetupUseDefaultColors" />
	</wx:GroupArea>
	<wx:GroupArea ID="gaNotices" runat="server">
		<wx:EditBox ID="ebRemovalWarningNotice" runat="server" OnPopup="OnClickCorrespondenceProcessSetup" />
		<wx:EditBox ID="ebRemovalNotice" runat="server" OnPopup="OnClickCorrespondenceProcessSetup" />
	</wx:GroupArea>
</wx:GroupArea>
