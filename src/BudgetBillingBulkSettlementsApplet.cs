/*
 * Runs a modal window that settles a chosen set of budget billing plans in one step, either as a
 * lump sum or distributed. InitView stores the caller's plan list in state and opens the page, and
 * SetDefaultValues starts the option at lump sum. OnSettlementOptionChange keeps that option in
 * step with the radio buttons. OnBulkSettle reads both state values and passes them to the plan
 * collection, so InitView must run first. CleanUpStateSettings clears both state values.
 */
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using System.Collections.Generic;

namespace Welririx.Billing
{
  public class BudgetBillingBulkSettlementsApplet : ChildVisualApplet
  {
    #region Properties
    protected override string PageUrl
    {
      get
      {
        return PagePath + "/BudgetBillingBulkSettlements.aspx";
      }
    }

    private const string AsLumpSumOptionState = "AsLumpSumOption";

    private const string SelectBudgetBillingPlansState = "SelectedBBplans";

    private const string BulkSettlementsTitle = "BulkSettlementsTitle";
    #endregion

    #region Control Name Constants
    private const string SettleAsLumSumRadioButton = "rbSettleLumpSum";
    private const string SettleAsDistributedRadioButton = "rbDistribute";

    #endregion

    #region Methods

    #region Constructor
    public BudgetBillingBulkSettlementsApplet()
    {
    }
    #endregion

    #region Public virtual Methods

    #region CleanUpStateSettings
    protected override void CleanUpStateSettings()
    {
      ClearStateValue(SelectBudgetBillingPlansState);
      ClearStateValue(AsLumpSumOptionState);
      base.CleanUpStateSettings();
    }
    #endregion

    #region InitView
    /// <summary>
    /// Contains the logic to perform when when display view is invoked
    /// </summary>
    /// <param name="list">a list of Budget Billing Plan keys</param>
    /// <returns>Success/Failure status</returns>
    public override Result InitView(object list)
    {
      Result result = Result.Success;

      // A null argument returns a Fatal result and opens no window; any non-null value is stored
      // as it is.
      if (list != null)
      {
        SaveStateValue(SelectBudgetBillingPlansState, list);

        var modalWindowTitle = ServerApplication.Strings.LoadLocalString(BulkSettlementsTitle, this);
        result += OpenModalWindow(PageUrl, 500, 336, modalWindowTitle);

      }
      else
        result = new Result(0, ResultSeverity.Fatal, "Parameter must be a list of Budget Billing Plan keys");

      return result;
    }
    #endregion

    /// <summary>
    /// Contains the logic to be performed to set default values
    /// </summary>
    /// <returns>Success/Failure status</returns>
    protected override Result SetDefaultValues()
    {
      Result result = Result.Success;
      result += base.SetDefaultValues();

      // Lump sum stays the option unless OnSettlementOptionChange later saves false.
      SaveStateValue(AsLumpSumOptionState, true);

      return result;
    }

    /// <returns>Success/Failure status</returns>
    public Result OnSettlementOptionChange()
    {
      Result result = Result.Success;

      // Only the lump-sum button is read, so when it is unchecked the saved option is false.
      var asLumpSum = (bool)GetControlValueContaining(GetDecoratedName(SettleAsLumSumRadioButton));

      SaveStateValue(AsLumpSumOptionState, asLumpSum);

      return result;
    }

    /// <returns>Success/Failure status</returns>
    public Result OnBulkSettle()
    {
      Result result = Result.Success;

      var asLumpSum = GetStateValue<bool>(AsLumpSumOptionState);

      // The object InitView saved is read back as a list of plan keys.
      var selectedPlans = GetStateValue<List<int>>(SelectBudgetBillingPlansState);

      var bbPlans = ServerApplication.NewComponent<IBudgetBillingPlanCollection>();

      result += bbPlans.SettleBudgetBillingPlansInBulk(selectedPlans, asLumpSum);

      // The window closes with true and "Refresh" only after a successful settlement; on failure
      // it stays open and the failed result is returned.
      if (result.IsSuccess)
        result = CloseModalView(true, "Refresh");

      return result;
    }
    #endregion

    #endregion
  }
}
