/*
 * Runs a modal popup that cancels one budget billing plan. InitView checks the plan key, stores it
 * in state under BudgetBillingPlanKey and opens the popup page. When that page loads, InitialLoad
 * reads the key back, loads the plan and fills the display fields. OnClickCancelPlan first
 * force-cancels the settlement schedules if the plan is pending settlement, then reloads the plan,
 * copies the reason, comments and current employee onto it, cancels it, and shows a confirmation
 * box; the box's Close button closes the popup with a refresh request. SetDefaultValues registers
 * the components that the later steps fetch by name, and CleanUpStateSettings removes the stored
 * key.
 */
#region Using Directives
using System;
using System.Web.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;
#endregion

namespace Welririx.Billing
{
    /// <summary>
    /// Main Class for BudgetBillingCancelPlanApplet
    /// </summary>
    public sealed class BudgetBillingCancelPlanApplet : ChildVisualApplet
    {
        #region Constants
        /// <summary>
        /// SetDefaultValues registers components in CompList under these names, and the plan and
        /// settlement names are used again to fetch them, so renaming one means changing both
        /// places.
        /// </summary>
        private const string BudgetBillingPlanComp = "BudgetBillingPlan";
        private const string BudgetBillingSettlementComp = "BudgetBillingSettlement";
        private const string BudgetBillingCancelReasonComp = "BudgetBillingCancelReason";
        /// <summary>
        /// This state name is written by InitView, read by PrePopulatePlanInformation and
        /// OnClickCancelPlan, and cleared by CleanUpStateSettings.
        /// </summary>
        private const string BudgetBillingPlanKeyStateValue = "BudgetBillingPlanKey";
        private const int CancelPlanWindowWidth = 700;
        private const int CancelPlanWindowHeight = 475;
        private const int PlanCancelSuccessMessageBoxWidth = 450;
        private const int PlanCancelSuccessMessageBoxHeight = 150;
        private const string PopUpWindowTitleId = "CancelBudgetBillingPlanPopupTitle";
        private const string InvalidBudgetBillingPlanKey = "InvalidBudgetBillingPlanKey";
        private const string PlanSuccessfullyCancelledMessageId = "BudgetBillingPlanCancelledSuccessfully";
        /// <summary>
        /// These ids are passed as they are to SetControlValue, while the reason and comments are
        /// read back through GetDecoratedName.
        /// </summary>
        private const string PlanSetupCodeControlId = "ebBudgetBillingPlanSetupCode";
        private const string PlanBillTypeControlId = "ebBudgetBillingPlanBillType";
        private const string PlanStartControlId = "ebBudgetBillingPlanStart";
        private const string CancelledReasonControlId = "ebCancelledReason";
        private const string CancelledByControlId = "ebCancelledBy";
        private const string CommentsControlId = "commentsBudgetBillingCancellation";
        private const long BudgetBillingPlanKeyErrorCode = 649723878829996L;
        #endregion

        #region Constructors
        #endregion

        #region Properties

        protected override string PageUrl
        {
            // Builds the popup address by joining PagePath and the page file name with a slash.
            get { return string.Format("{0}/{1}", PagePath, "BudgetBillingCancelPlan.aspx"); }
        }
        #endregion

        #region Commands

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // Removes the stored plan key together with the base state, so a stale key is not read
            // by a later load.
            ClearStateValue(BudgetBillingPlanKeyStateValue);
        }

        /// <summary>
        /// It sets the default method which has the component initialization
        /// </summary>
        /// <returns>Result class with either success or failure code</returns>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            // The components are created only when the base defaults succeed; otherwise the base
            // failure is returned with nothing added.
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                // Create all the components to be used.
                CompList.Add(ServerApplication.NewComponent<IBudgetBillingPlan>(), BudgetBillingPlanComp);
                CompList.Add(ServerApplication.NewComponent<ISettlement>(), BudgetBillingSettlementComp);
                CompList.Add(ServerApplication.NewComponent<IBudgetBillingCancelReason>(), BudgetBillingCancelReasonComp);
            }
            return result;
        }

        public Result InitView(int budgetBilingPlanKey)
        {
            Result result = Result.Success;

            //Get the title for the popup window
            string title = string.Empty;
            ServerApplication.Strings.LoadLocalString(ref title, this, PopUpWindowTitleId);

            // Keys of 1 or less, including 0 and negative values, are rejected. The error message
            // carries the bad key, e.g. "InvalidBudgetBillingPlanKey:1", and no window opens.
            if (budgetBilingPlanKey > 1)
            {
                //save the BudgetBillingPlanKey in the SessionState to retrieve it later.
                SaveStateValue(BudgetBillingPlanKeyStateValue, budgetBilingPlanKey);

                // The key is saved before the window opens so that the popup's InitialLoad can
                // read it back from state.
                result += OpenModalWindow(PageUrl, CancelPlanWindowWidth, CancelPlanWindowHeight, title);
            }
            else
            {
                result += new Result(this, BudgetBillingPlanKeyErrorCode,
                                ResultSeverity.Error, string.Format("{0}:{1}", InvalidBudgetBillingPlanKey, budgetBilingPlanKey));
            }

            return result;
        }


        /// <summary>
        /// Loads the budget billing plan details on load of view 
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result += base.InitialLoad();
            // PrePopulatePlanInformation runs even if the base load reported a failure; both
            // outcomes are merged into the returned result.
            result += PrePopulatePlanInformation();

            return result;
        }

        /// <summary>
        /// Cancels the budget billing plan with the entered details and shows a confirmation message.
        /// </summary>
        /// <returns></returns>
        public Result OnClickCancelPlan()
        {
            Result result = Result.Success;

            string successCode = string.Empty;
            string title = string.Empty;

            IBudgetBillingPlan plan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);
            ISettlement settlement = CompList.GetById<ISettlement>(BudgetBillingSettlementComp);
            if (plan != null && settlement != null)
            {
                // This is the key stored by InitView for this popup.
                int budgetBillingPlanKey = GetStateValue<int>(BudgetBillingPlanKeyStateValue);

                //Cancels all the pending settlements
                if(plan.Status == BudgetBillingPlanStatus.PendingSettlement)
                {
                    // Status is read here, before PopulateBudgetBillingPlanObject reloads the
                    // plan. A plan pending settlement has its schedules force-set to Cancel before
                    // the plan itself is cancelled.
                    result += settlement.ForceSetSchedules(budgetBillingPlanKey, null, SettlementType.Cancel);
                }

                // A failure while forcing the schedules stops here, before the plan is reloaded or
                // cancelled.
                if (result.IsSuccess)
                {
                    result += PopulateBudgetBillingPlanObject(plan, budgetBillingPlanKey);

                    if (result.IsSuccess)
                    {
                        // CancelPlan runs only after the reload and the copying of cancellation
                        // details have both succeeded.
                        result += plan.CancelPlan(SettlementType.Cancel);
                        if (result.IsSuccess)
                        {
                            result += ServerApplication.Strings.LoadLocalString(ref title, this, PopUpWindowTitleId);
                            result += ServerApplication.Strings.LoadLocalString(ref successCode, this, PlanSuccessfullyCancelledMessageId);
                            // OnMessageBoxClose is passed as the callback, so choosing Close in
                            // this box closes the popup with a refresh request.
                            result += OpenMessageBox(successCode, CmdShowMessageBox.MessageBoxType.OK,
                                    title, String.Empty, PlanCancelSuccessMessageBoxWidth, PlanCancelSuccessMessageBoxHeight, false, OnMessageBoxClose,
                                    CmdShowMessageBox.MessageBoxButton.OK, CmdShowMessageBox.MessageBoxButton.Close);
                        }
                    }
                }
            }
            else
            {
                // The message names the missing component; when both are null, it reports the
                // plan.
                result += new Result(this, ResultCodesApplet.NULLComponent,
                                    ResultSeverity.Error, (plan == null) ?"BudgetBillingPlan component is null in OnClickCancelPlan()": "Settlement component is null in OnClickCancelPlan()");
            }

            return result;
        }

        public Result OnMessageBoxClose(params object[] userSelection)
        {
            Result result = Result.Success;
            // Acts only when the first element reads exactly "Close". A null or empty array, or
            // any other first value, leaves the popup open.
            if (userSelection != null && userSelection.Length >= 0 && userSelection.Length > 0
               && Converter.CastToString(userSelection[0]).Equals("Close"))
            {
                // Sends "Refresh" as the close argument after a successful cancellation.
                result += CloseModalView(true, new object[] { "Refresh" }); 
            }
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method to Pre Populate the Plan Information
        /// </summary>
        private Result PrePopulatePlanInformation()
        {
            Result result = Result.Success;
            try
            {
                // If the plan component is missing, the method returns success without filling any
                // field.
                IBudgetBillingPlan budgetBillingPlan = CompList.GetByID(BudgetBillingPlanComp) as IBudgetBillingPlan;
                if (budgetBillingPlan != null)
                {
                    //Get the budgetBillingPlanKey from the SessionInfo
                    int budgetBillingPlanKey = GetStateValue<int>(BudgetBillingPlanKeyStateValue);

                    // The key must be set before LoadByKey, which loads the plan it names.
                    budgetBillingPlan.BudgetBillingPlanKey = budgetBillingPlanKey;
                    result += budgetBillingPlan.LoadByKey();

                    if (result.IsSuccess)
                    {
                        result += SetControlValue(PlanSetupCodeControlId, budgetBillingPlan.BudgetBillingPlanSetup.Code);
                        result += SetControlValue(PlanBillTypeControlId, budgetBillingPlan.BillType.BillType);
                        result += SetControlValue(PlanStartControlId, budgetBillingPlan.PlanStartDate);
                        // Shows the logged-in employee's ID. PopulateBudgetBillingPlanObject takes
                        // the same value from CurrentUser, not from this control.
                        result += SetControlValue(CancelledByControlId, CurrentUser.Employee.EmployeeID);
                    }
                }
            }
            catch (ResultException re)
            {
                // The exception's result replaces everything gathered so far rather than being
                // added to it.
                result = re.Result;
            }

            return result;
        }

        private Result PopulateBudgetBillingPlanObject(IBudgetBillingPlan plan, int budgetBillingPlanKey)
        {
            Result result = Result.Success;

            plan.BudgetBillingPlanKey = budgetBillingPlanKey;
            // This is an assignment, not +=, so the result is exactly the load outcome. The
            // cancellation fields are written only when the load succeeds.
            result = plan.LoadByKey();
            if (result.IsSuccess)
            {
                string cancelledByValue = CurrentUser.Employee.EmployeeID;
                string cancelledReasonValue = GetControlValue(GetDecoratedName(CancelledReasonControlId)).ToString();
                string commentsValue = GetControlValue(GetDecoratedName(CommentsControlId)).ToString();

                // Cancelled-by comes from the current user; the reason code and comments come from
                // the form controls.
                plan.CancelledBy.EmployeeID = cancelledByValue;
                plan.CancelledReason.Code = cancelledReasonValue;
                plan.Comments.Text = commentsValue;
            }

            return result;
        }
        #endregion

        #region ResultCode
        /// <summary>
        /// Small codes for Results this applet raises; they start at zero and are distinct only
        /// within this struct.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long NULLComponent = 0;
            public static long FAILEDLoad = 1;
            public static long FAILEDOperation = 2;
        }
        #endregion
    }
}
