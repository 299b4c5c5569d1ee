<%@ Control Language="C#" Inherits="Welririx.Billing.BudgetedAmount" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<wx:EditBox ID="ebBudgetedAmount" runat="server" Format="Currency" Bind="BudgetBillingPlan.BudgetedAmount" />
