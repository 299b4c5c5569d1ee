/*
 * Backs the info viewer page for one budget billing plan. InitView saves the plan key in applet
 * state and opens the page. InitialLoad then loads the plan by that key, shows or hides the action
 * links, draws a three-series monthly bar chart and fills the settlement schedule and budgeted
 * amount history grids. Toolbar navigation, the recalculation message box and child applet
 * callbacks all reload from the same stored key, so the key must be saved before any reload.
 * Recalculate, settle variance and cancel plan each open a confirm box whose callback receives the
 * user's choice; settle and cancel also check access rights and hand the work to a child applet
 * whose close triggers a page refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.UI.WebControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.Charts;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Criteria;
using Welririx.Core.Data.Paging;
using Welririx.Billing.BusinessComponents;
using System.Globalization;

namespace Welririx.Billing
{
    /// <summary>
    /// Information Viewer Applet for Budget Billing Plan
    /// </summary>
    public class BudgetBillingPlanInfoViewerApplet : InfoViewerApplet
    {
        //Consts Component names
        const string BudgetBillingPlanComp = "budgetBillingPlan";
        /// <summary>
        /// Component ids in this group are keys into CompList. SetDefaultValues adds each component
        /// under its id and handlers fetch it back with GetById, so a changed id must match on both
        /// sides.
        /// </summary>
        const string BudgetedBillsComp = "budgetedBills";
        const string SettlementsComp = "settlements";
        const string SettlementComp = "BBSettlement";
        const string BudgetedAmountHistoriesComp = "budgetedAmountHistories";

        //Stored information
        const string BudgetBillingPlanKeyStateValue = "BudgetBillingPlanKey";
        const string graphYearStateValue = "graphYear"; //stores the year used for graph calculations.

        /// <summary>
        /// Page file name that PageUrl appends to the base page path.
        /// </summary>
        const string BudgetBillingPlanInfoviewerPage = "BudgetBillingPlanInfoViewerPage.aspx";

        //string Resources IDs
        private const String DebitVarianceMessageId = "DebitVarianceMessage";
        /// <summary>
        /// Resource ids in this group go to LoadLocalString, which fills a local string with
        /// localized text. Only the recalculation success text is later run through String.Format,
        /// with the previous and new amounts as arguments 0 and 1.
        /// </summary>
        private const String CreditVarianceMesssageId = "CreditVarianceMessage";
        private const String SettlementMessageTitleId = "SettlementMessageTitle";
        private const String NoAccessRightMessageId = "UserHasNoAccRight";
        private const String RecalculationConfirmationMessageId = "RecalculateConfirmationMessage";
        private const String RecalculatePopupTitleId = "RecalculateBudgetedAmountPopupTitle";
        private const String RecalculationSuccessfullMessageId = "RecalculatedBudgetedAmountMessage";
        private const String RecalculationFailureMessageId = "FailedToRecalculateBudgetedAmountMessage";
        private const String CancelPlanConfirmationMessageId = "CancelBudgetBillingPlanConfirmationMessage";
        private const String CancelPlanPopupTitleId = "CancelBudgetBillingPlanPopupTitle";
        private const String PlanAlreadyCancelledMessageId = "BudgetBillingPlanAlreadyCancelled";
        private const String NoVarianceToSettleMessageId = "NoVarianceToSettle";
        private const String SettlementScheduleSuccessMessageId = "SettlementScheduledSuccessfully";

        /// <summary>
        /// Sizes are passed to OpenMessageBox as width then height. The recalculation confirm box
        /// reuses the settlement size.
        /// </summary>
        const int SettlementWindowHeight = 250, SettlementWindowWidth = 600;
        const int CancelPlanWindowHeight = 200, CancelPlanWindowWidth = 600;
        const int NoVarianceMessageWindowHeight = 150, NoVarianceMessageWindowWidth=400;
        const int InformationMessageBoxWidth = 450;
        const int InformationMessageBoxHeight = 150;

        //AppletMonikers
        const string AppletMoniker_BudgetBillingSettlement = "Welririx.Billing.BudgetBillingSettlementApplet";//applet moniker for Budget Billing Settlement Applet
        /// <summary>
        /// Monikers are passed to CallChildApplet together with the plan key from state.
        /// </summary>
        const string AppletMoniker_BudgetBillingCancelPlan = "Welririx.Billing.BudgetBillingCancelPlanApplet";//Applet Moniker for Budget Billing Cancel Plan applet

        //Access IDs
        const int BudgetBillingSettleVarianceAccessId = 42711; //Budget Billing Settle Variance access ID
        /// <summary>
        /// Checked with CurrentUser.HasAccess before the settle and cancel flows. Without access, a
        /// message box replaces the action.
        /// </summary>
        const int BudgetBillingCancelPlanAccessId = 42704; //Budget Billing Cancel Plan access ID

        //Control Ids
        const string CurrentVarianceEditBox = "ebVariance";
        const string VariancePercentageEditBox = "ebVarianceInPercentage";

        /// <summary>
        /// Control ids are resolved with FindControl, GetControlValue or GetControlValContaining
        /// when grids are built or refreshed.
        /// </summary>
        const string BudgetedBillsGrid = "gdBudgetedBills";
        const string SettlementsGrid = "gdSettlements";
        /// <summary>
        /// Link ids are shown or hidden by SetControlsValues according to plan status and end date.
        /// </summary>
        const string RecalculateBudgetedAmountLink = "ttRecalculateBudgetedAmount";
        const string SettleVarianceLink =  "ttSettleVariance";
        const string CancelPlanLink = "ttCancelPlan";
        const string BudgetedAmountCalculationGridCtrlId = "gdBudgetedAmountCalculations";

        /// <summary>
        /// Gets the actual page location to be displayed by the Info Viewer Applet
        /// </summary>
        protected override String PageUrl
        {
            get
            {
                // Joins the base path and the page file with a slash. For example, a PagePath of
                // "/Billing" yields "/Billing/BudgetBillingPlanInfoViewerPage.aspx".
                return base.PagePath + "/" + BudgetBillingPlanInfoviewerPage;
            }
        }

        /// <summary>
        /// Default Initialization
        /// </summary>
        public BudgetBillingPlanInfoViewerApplet()
        {
        }

        /// <summary>
        /// Clean Up State Settings
        /// </summary>
        override protected void CleanUpStateSettings()
        {
            // Base cleanup runs first. The two keys owned by this applet are then cleared, so a
            // later open cannot read a stale plan key from state.
            base.CleanUpStateSettings();
            ClearStateValue(BudgetBillingPlanKeyStateValue);
            ClearStateValue(graphYearStateValue);
        }

        /// <summary>
        /// Registers five fresh components in CompList, but only when the base defaults succeeded.
        /// None is loaded here; the plan is loaded by key later, in SetControlsValues and similar
        /// methods.
        /// </summary>
        override protected Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            if (result.IsSuccess == true)
            {
                // Created empty. BudgetBillingPlanKey is assigned from state and LoadByKey is
                // called before any display reads it.
                IBudgetBillingPlan budgetBillingPlan = ServerApplication.NewComponent<IBudgetBillingPlan>();
                CompList.Add(budgetBillingPlan, BudgetBillingPlanComp);

                IBillCollection budgetedBills = ServerApplication.NewComponent<IBillCollection>();
                CompList.Add(budgetedBills, BudgetedBillsComp);

                // Settlement component is not directly used in this applet; used indirectly using already existing Budget billing settlement applet.
                CompList.Add(ServerApplication.NewComponent<ISettlement>(), SettlementComp);

                ISettlementCollection settlementSchedules = ServerApplication.NewComponent<ISettlementCollection>();
                CompList.Add(settlementSchedules, SettlementsComp);

                IBudgetedAmountHistoryCollection bbCalculationHistories = ServerApplication.NewComponent<IBudgetedAmountHistoryCollection>();
                CompList.Add(bbCalculationHistories, BudgetedAmountHistoriesComp);
           }

            return result;
        }

        /// <summary>
        /// Called by infoviewer container to open the browser window
        /// </summary>
        /// <returns></returns>
        override public Result InitView(Object budgetBillingPlanKey)
        {
            Result result = Result.Success;

            // A null key skips everything and returns Success without opening a window.
            if (budgetBillingPlanKey != null)
            {
                // The key is stored in state before the page opens because every later load reads
                // it from there rather than from the argument.
                int key = Converter.CastToInt(budgetBillingPlanKey);
                SaveStateValue(BudgetBillingPlanKeyStateValue, key);                
                InitInfoViewer(Converter.CastToInt(budgetBillingPlanKey), BudgetBillingPlanComp);

                if (result.IsSuccess == true)
                {
                    string url = NullDefault.StringDefault;
                    // Opens the page at PageUrl with the fixed size arguments 925 and 800.
                    result += OpenWindow(this.PageUrl,925,800);
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Object failed to load in InitView.");
                }
            }

            return result;
        }

        /// <summary>
        /// Initial Load Display
        /// </summary>
        /// <returns></returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            // Base load runs first, then the plan controls, chart and both grids.
            // DrawBudgetedAmountChart reads the plan component that SetControlsValues has just
            // loaded, so their order matters.
            result += base.InitialLoad();

            //Load values into Controls in page
            SetControlsValues();
            //Draw the Budgeted Amount Chart
            result += DrawBudgetedAmountChart();
            //Load Settlement Schedules subgrid
            result += LoadSettlementScheduleSubgrid();
            result += LoadBudgetedAmountHistoriesGrid();
            //Set Focus and disable Account Number
            result += Page.AddCommand(new CmdSetFocus("ebAccountNumber"));
            // The edit box is disabled on the client through its decorated name, so the account
            // number stays read-only while the focus command above is still queued.
            result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAccountNumber"), "enabled", false));

            // A second focus command is added after the one for ebAccountNumber, which is disabled
            // just above.
            result += Page.AddCommand(new CmdSetFocus("htmlComments"));

            return result;

        }

        /// <summary>
        /// Account Number is clicked. Open account info viewer applet.
        /// </summary>
        /// <returns></returns>
        public Result OnClickAccountNumber()
        {
            Result result = Result.Success;
            IBudgetBillingPlan budgetBillingPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);
            // Reads the account key from the plan component as currently loaded in CompList.
            int accountKey = budgetBillingPlan.Account.AccountKey;
            // Only keys greater than 1 open the account viewer. For any other key the method
            // returns Success and does nothing.
            if (accountKey > 1)
            {
                // The callback argument is null, so nothing on this page is refreshed when the
                // account viewer closes.
                result += CallChildApplet("Welririx.Billing.AccountInformationViewerApplet",null,accountKey);
            }
            return result;
        }

        /// <summary>
        /// Updates the comments that have been entered on the InfoViewer Page into the database.
        /// </summary>
        /// <returns>Result</returns>
        override public Result DefaultSaveRule()
        {
            Result result = Result.Success;
            IBudgetBillingPlan budgetBillingPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);

            //commit the transaction to DB.
            result += budgetBillingPlan.Comments.SaveComments();
            // Comments are saved first, then the plan is updated. Both results are accumulated, so
            // the update still runs after a failed comment save, and the returned result carries
            // both outcomes.
            result += budgetBillingPlan.Update();
            return result;
        }

        /// <summary>
        /// To Recalculate Budgeted Amount
        /// </summary>
        /// <returns></returns>
        public Result OnClickRecalculateBudgetedAmount()
        {
            Result result = Result.Success;
            String messageText = String.Empty;
            String messageTitle = String.Empty;
            // The confirm text and title are loaded before the box opens. Any load failure is
            // accumulated, but the box is still opened.
            result += ServerApplication.Strings.LoadLocalString(ref messageText, this, RecalculationConfirmationMessageId, new string[] { });
            result += ServerApplication.Strings.LoadLocalString(ref messageTitle, this, RecalculatePopupTitleId, new string[] { });
            // A Yes/No box. The user's choice is passed to OnConfirmRecalculate as the first
            // option.
            result += OpenMessageBox(messageText, CmdShowMessageBox.MessageBoxType.YesNo, messageTitle, null, SettlementWindowWidth, SettlementWindowHeight, false, OnConfirmRecalculate);
            return result;
        }

        /// <summary>
        /// To Recalculate Budgeted Amount
        /// </summary>
        /// <param name="userSelectedOptions"></param>
        /// <returns></returns>
        public Result OnConfirmRecalculate(params object[] userSelectedOptions)
        {
            Result result = Result.Success;

            String sMessageText = String.Empty;
            String sMessageTitle = String.Empty;
            CultureInfo culture = null;
            NumberFormatInfo nfi = null;
            // Proceeds only when the first option is exactly "Yes", compared case-sensitively. The
            // cancel plan callback upper-cases its option first; this one does not. Any other
            // answer returns Success with no action.
            if ((userSelectedOptions != null) && (userSelectedOptions.Length > 0) && (Converter.CastToString(userSelectedOptions[0]).Equals("Yes")))
            {
                // Filled by reference during recalculation. Together with the plan's
                // BudgetedAmount read after the call, it supplies the two amounts in the success
                // message.
                decimal previousAmount = new Decimal(0);
                IBudgetBillingPlan budgetBillingPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);
                if (budgetBillingPlan != null)
                {
                    result += ServerApplication.Strings.LoadLocalString(ref sMessageTitle, this, RecalculatePopupTitleId, new string[] { });
                    result += budgetBillingPlan.RecalculateBudgetedAmount(true, ref previousAmount);

                    // The result here also includes the title load above, so a failed title load
                    // sends the flow to the failure message as well.
                    if (result.IsSuccess == true)
                    {
                        result += ServerApplication.Strings.LoadLocalString(ref sMessageText, this, RecalculationSuccessfullMessageId, new string[] { });

                        culture = ServerApplication.SysConfig.Culture;
                        // A fresh CultureInfo built with useUserOverride false gives a writable
                        // NumberFormat. Setting two decimal digits then changes only this copy,
                        // not the system culture. For example, 1234.5 under en-US formats as
                        // "$1,234.50".
                        nfi = new CultureInfo(culture.Name, false).NumberFormat;
                        nfi.CurrencyDecimalDigits = 2;
                        // The localized text is used as a format string: argument 0 is the
                        // previous amount and argument 1 is the recalculated BudgetedAmount, both
                        // as currency.
                        sMessageText = String.Format(sMessageText, previousAmount.ToString("C", nfi), budgetBillingPlan.BudgetedAmount.ToString("C", nfi));
                    }
                    else
                    {
                        // The failure result is replaced by Success, so the failure message box
                        // still opens and the error is not returned to the caller.
                        result = Result.Success;
                        result += ServerApplication.Strings.LoadLocalString(ref sMessageText, this, RecalculationFailureMessageId, new string[] { });
                    }

                    // An OK-only information box. Closing it calls OnCloseRecalculateMessageBox,
                    // which reloads the history grid so the new calculation appears.
                    result += OpenMessageBox(sMessageText, CmdShowMessageBox.MessageBoxType.Ok, sMessageTitle, null, InformationMessageBoxWidth, InformationMessageBoxHeight, false, OnCloseRecalculateMessageBox, CmdShowMessageBox.MessageBoxButton.OK);
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponentInCompList, ResultSeverity.Error, "BudgetBillingPlan component is null in OnConfirmRecalculate()");
                }
            }

            return result;
        }

        /// <summary>
        /// Refresh information after recalculation is finished..
        /// </summary>
        /// <param name="userSelectedOptions"></param>
        /// <returns></returns>
        public Result OnCloseRecalculateMessageBox(params object[] userSelectedOptions)
        {
            Result result = Result.Success;
            // Only the budgeted amount history grid is reloaded here; the plan controls and the
            // chart are left as they were.
            result += LoadBudgetedAmountHistoriesGrid();
            return result;
        }

        /// <summary>
        /// Button Click
        /// </summary>
        /// <returns></returns>
        public Result OnClickSettleVariance()
        {
            Result result = Result.Success;
            String messageText = String.Empty;
            String informationText = String.Empty;
            String messageTitle = String.Empty;

            // The title is loaded before the access check because both the settlement prompts and
            // the no-access message use it.
            result += ServerApplication.Strings.LoadLocalString(ref messageTitle, this, SettlementMessageTitleId, new String[] { });

            if (CurrentUser.HasAccess(BudgetBillingSettleVarianceAccessId))
            {
                ISettlement settlement = CompList.GetById<ISettlement>(SettlementComp);
                if (settlement != null)
                {
                    // The plan key comes from state, not from the plan component.
                    int budgetBillingPlanKey = GetStateValue<int>(BudgetBillingPlanKeyStateValue);
                    // Fills PendingSettlementAmount on the settlement component. Its sign chooses
                    // the message that follows.
                    result += settlement.GetPendingSettlementAmount(budgetBillingPlanKey);

                    if (result.IsSuccess == true)
                    {
                        // A positive amount shows the debit variance prompt and a negative one the
                        // credit prompt; both route Yes/No to OnConfirmSettleVariance. Zero shows
                        // an information box with no callback. For example, -25.00 shows the
                        // credit prompt.
                        if (settlement.PendingSettlementAmount > 0)
                        {
                            result += ServerApplication.Strings.LoadLocalString(ref messageText, this, DebitVarianceMessageId, new String[] { });
                            result += OpenMessageBox(messageText, CmdShowMessageBox.MessageBoxType.YesNo, messageTitle, null, SettlementWindowWidth, SettlementWindowHeight, false, OnConfirmSettleVariance);
                        }
                        else if (settlement.PendingSettlementAmount < 0)
                        {
                            result += ServerApplication.Strings.LoadLocalString(ref messageText, this, CreditVarianceMesssageId, new String[] { });
                            result += OpenMessageBox(messageText, CmdShowMessageBox.MessageBoxType.YesNo, messageTitle, null, SettlementWindowWidth, SettlementWindowHeight, false, OnConfirmSettleVariance);

                        }
                        else
                        {

                            result += ServerApplication.Strings.LoadLocalString(ref informationText, this, NoVarianceToSettleMessageId, new String[] { });
                            // A different OpenMessageBox overload is used here: width and height
                            // come before the title, and there is no callback.
                            result += OpenMessageBox(informationText, CmdShowMessageBox.MessageBoxType.Ok, NoVarianceMessageWindowWidth, NoVarianceMessageWindowHeight, false, messageTitle, string.Empty);

                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponentInCompList, ResultSeverity.Error, "Settlement component is null in OnClickSettleVariance()");
                }
            }
            else
            {
                // The title is passed as the extra argument, so any {0} placeholder in the
                // no-access text receives the settlement title.
                result += DisplayMessage(NoAccessRightMessageId, messageTitle);
            }
            return result;

        }

        /// <summary>
        /// Confirm Settle Variance
        /// </summary>
        /// <param name="userSelectedOptions"></param>
        /// <returns></returns>
        public Result OnConfirmSettleVariance(params Object[] userSelectedOptions)
        {
            Result result = Result.Success;
            String text = String.Empty;
            String header = String.Empty;

            // Proceeds only on an exact, case-sensitive "Yes". Anything else returns Success.
            if ((userSelectedOptions != null) && (userSelectedOptions.Length > 0) && (Converter.CastToString(userSelectedOptions[0]).Equals("Yes")))
            {
                int budgetBillingPlanKey = GetStateValue<int>(BudgetBillingPlanKeyStateValue);

                ISettlement settlement = CompList.GetById<ISettlement>(SettlementComp);
                if (settlement != null)
                {
                    // EstimateSchedule recomputes the pending amount for the plan. The child
                    // applet opens only when that call succeeds and the amount is not zero;
                    // otherwise nothing is shown.
                    result += settlement.EstimateSchedule(budgetBillingPlanKey);
                    if (result.IsSuccess == true && settlement.PendingSettlementAmount != 0)
                    {
                        // The settlement applet receives the plan key. When it closes,
                        // OnSettlementOptionsAndCancelWindowClose decides whether to refresh.
                        result += CallChildApplet(AppletMoniker_BudgetBillingSettlement, OnSettlementOptionsAndCancelWindowClose, budgetBillingPlanKey);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponentInCompList, ResultSeverity.Error, "Settlement component is null in OnConfirmSettleVariance()");
                }
            }

            return result;
        }

        /// <summary>
        /// On Click Cancel Plan
        /// </summary>
        /// <returns></returns>
        public Result OnClickCancelPlan()
        {
            Result result = Result.Success;
            String messageText = String.Empty;
            String informationText = String.Empty;
            String messageTitle = String.Empty;
            
            // The title is loaded before the access check because it is also used in the no-access
            // message.
            result += ServerApplication.Strings.LoadLocalString(ref messageTitle, this, CancelPlanPopupTitleId, new String[] { });
            if (CurrentUser.HasAccess(BudgetBillingCancelPlanAccessId))
            {
                IBudgetBillingPlan budgetBillingPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);
                if (budgetBillingPlan != null)
                {
                    // The plan is reloaded from the stored key so the end-date check uses current
                    // data rather than whatever the component last held.
                    budgetBillingPlan.BudgetBillingPlanKey = GetStateValue<int>(BudgetBillingPlanKeyStateValue);
                    result += budgetBillingPlan.LoadByKey();

                    if (result.IsSuccess == true)
                    {
                        // An end date still equal to NullDefault.DateTimeDefault asks for
                        // confirmation. Any set end date instead shows the already-cancelled
                        // information box without a callback.
                        if (budgetBillingPlan.PlanEndDate == NullDefault.DateTimeDefault)
                        {
                            result += ServerApplication.Strings.LoadLocalString(ref messageText, this, CancelPlanConfirmationMessageId, new String[] { });
                            // Explicit YES and NO buttons. The answer goes to
                            // OnConfirmCancelPlanConfirm.
                            result += OpenMessageBox(messageText, CmdShowMessageBox.MessageBoxType.YesNo, messageTitle, null, CancelPlanWindowWidth, CancelPlanWindowHeight, false, OnConfirmCancelPlanConfirm, CmdShowMessageBox.MessageBoxButton.YES, CmdShowMessageBox.MessageBoxButton.NO);
                        }
                        else
                        {
                            result += ServerApplication.Strings.LoadLocalString(ref informationText, this, PlanAlreadyCancelledMessageId, new String[] { });
                            result += OpenMessageBox(informationText, CmdShowMessageBox.MessageBoxType.Ok, InformationMessageBoxWidth, InformationMessageBoxHeight, false, messageTitle, string.Empty);

                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponentInCompList, ResultSeverity.Error, "BudgetBillingPlan component is null in OnClickCancelPlan()");
                }

            }
            else
            {
                result += DisplayMessage(NoAccessRightMessageId, messageTitle);
            }
            return result;
        }

        /// <summary>
        /// Cancel Budget Billing Plan Confirm
        /// </summary>
        /// <param name="userSelectedOptions"></param>
        /// <returns></returns>
        public Result OnConfirmCancelPlanConfirm(params Object[] userSelectedOptions)
        {
            Result result = Result.Success;
            String text = String.Empty;
            string headerText = string.Empty;
            // Upper-casing the option lets "Yes", "yes" and "YES" all continue to the cancel plan
            // applet.
            if ((userSelectedOptions != null) && (userSelectedOptions.Length > 0) && (Converter.CastToString(userSelectedOptions[0]).ToUpper().Equals("YES")))
            {
                // The plan key is read from state and passed to the cancel applet. Its close uses
                // the same refresh callback as settlement.
                result += CallChildApplet(AppletMoniker_BudgetBillingCancelPlan, OnSettlementOptionsAndCancelWindowClose, GetStateValue<int>(BudgetBillingPlanKeyStateValue));
            }
            return result;
        }

        /// <summary>
        /// Method to refresh controls in infoviewer page after settlement or cancel action..
        /// </summary>
        /// <param name="userSelection"></param>
        /// <returns></returns>
        public Result OnSettlementOptionsAndCancelWindowClose(params Object[] userSelection)
        {
            Result result = Result.Success;

            // Refreshes only when the child applet returns "Refresh" as its first value. Any other
            // value, or none, leaves the page as it is.
            if (userSelection != null && userSelection.Length >= 0 && userSelection.Length > 0 && Converter.CastToString(userSelection[0]).Equals("Refresh"))
            {
               // SetControlsValues reloads the plan first; the chart drawn next reads that
               // reloaded component, so this order must be kept.
               result += SetControlsValues();
               result += DrawBudgetedAmountChart();
               result += LoadBudgetedAmountHistoriesGrid();
               result += LoadSettlementScheduleSubgrid();
            }
            return result;
        }

        /// <summary>
        /// Called when Next button is clicked on the toolbar.
        /// </summary>
        /// <returns>Result</returns>
        override public Result InfoNextButtonClicked(Object val, bool windowClosed)
        {
            Result result = Result.Success;

            // Base navigation runs first. val carries the key of the plan being moved to.
            result += base.InfoNextButtonClicked(val, windowClosed);
            // A null or whitespace key leaves only the base handling. Otherwise the key is saved
            // to state before the reloads, because each of them reads the key from state.
            if ((val != null) && (!String.IsNullOrEmpty(val.ToString().Trim())))
            {
                //update the key
                this.SaveStateValue(BudgetBillingPlanKeyStateValue, val);
                //refresh BB plan values
                result += SetControlsValues();
                //Refresh graph
                result += DrawBudgetedAmountChart();
                result += LoadBudgetedAmountHistoriesGrid();
            }
            return result;
        }        

        /// <summary>
        /// Called when Previous button is clicked on the toolbar.
        /// </summary>
        /// <returns>InfoResult</returns>
        override public Result InfoPreviousButtonClicked(Object val, bool windowClosed)
        {
            Result result = Result.Success;

            result += base.InfoPreviousButtonClicked(val, windowClosed);
            // Same as next: a non-blank key is saved to state first, then the plan controls, chart
            // and history grid are reloaded from it.
            if ((val != null) && (!String.IsNullOrEmpty(val.ToString().Trim())))
            {
                //update the key
                this.SaveStateValue(BudgetBillingPlanKeyStateValue, val);
                //refresh BB plan values
                result += SetControlsValues();
                //Refresh graph
                result += DrawBudgetedAmountChart();
                result += LoadBudgetedAmountHistoriesGrid();
            }
            return result;
        }

        //Bill Number Click
        /// <summary>
        /// Bill Number Click (zoom event)
        /// </summary>
        /// <returns></returns>
        public Result OnClickBillNumber(params object[] keys)
        {
            Result result = Result.Success;
            // keys[0] is converted to an int and passed as the key for the bill viewer. Empty or
            // null keys do nothing.
            if(keys != null && keys.Length > 0)
            {                                
                // When the bill viewer closes, RefreshInfoviewer reloads the whole page, since the
                // bill may have changed plan data.
                result += CallChildApplet("Welririx.Billing.BillInfoViewerApplet", RefreshInfoviewer, Converter.ConvertToInt32(keys[0]));
            }
            return result;
        }

        /// <summary>
        /// Reloads the plan from the stored key, orders its bills newest first and refreshes the
        /// bills grid. It then runs the same control, chart and grid reloads as the settlement
        /// close callback.
        /// </summary>
        public Result RefreshInfoviewer(params object[] keys)
        {
            Result result = Result.Success;
            //set the BB Plan
            IBudgetBillingPlan budgetBillingPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);
            int budgetBillingPlanKey = GetStateValue<int>(BudgetBillingPlanKeyStateValue);
            budgetBillingPlan.BudgetBillingPlanKey = budgetBillingPlanKey;
            // LoadByKey uses the key assigned just above. A failure is accumulated but does not
            // stop the reloads that follow.
            result += budgetBillingPlan.LoadByKey();

            //load bb plan bill records
            result += budgetBillingPlan.Bills.SetOrderBy<IBill>(x => OrderBy.Desc(x.BillDate));

            // The bills grid state is refreshed only when the control value is a GridState.
            // Otherwise the cast yields null and the refresh is skipped.
            GridState bills = GetControlValue(BudgetedBillsGrid) as GridState;
            if (bills != null)
            {
                result += bills.Refresh(true);
            }

            //Load values into Controls in page
            result += SetControlsValues();
            //Draw the Budgeted Amount Chart
            result += DrawBudgetedAmountChart();
            //display subgrid information
            result += LoadBudgetedAmountHistoriesGrid();
            //Load Settlement Schedules subgrid
            result += LoadSettlementScheduleSubgrid();
            return result;
        }

        /// <summary>
        /// Draw the chart that is displayed in BB plan. The data calculated here will
        /// be first saved into a component before loading into the actual display.
        /// As we see in BB standard applet,12 months
        /// roll on (Jan to Dec) for current, prior and budgeted amounts.
        /// </summary>
        /// <returns></returns>
        private Result DrawBudgetedAmountChart()
        {
            // Builds a BarChart from a 3-by-12 decimal table returned by GetGraphData. Row 0 is
            // the current plan year, row 1 the prior year and row 2 the budgeted amounts; each
            // column is a month. Any exception becomes an error result rather than escaping.
            Result result = Result.Success;
            String graphTitle = String.Empty;
            IBudgetBillingPlan budgetBillingPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);
            String XAxisCaption = string.Empty;
            String YAxisCaption = string.Empty;
            String CaptionTitle = string.Empty;

            try
            {
                BarChart chart = new BarChart();
                decimal[,] totals;
                result += budgetBillingPlan.GetGraphData(out totals);

                // With null totals the chart has no bars, but the captions are still set and the
                // chart is still sent.
                if (totals != null)
                {
                    // Each of the three rows gets its own localized label and a fixed standard
                    // color pair, keyed by the same index i.
                    for (int i = 0; i < 3; i++)
                    {
                        BarChart.BarChartItem item = new BarChart.BarChartItem();
                        String barType = string.Empty;
                        switch (i)
                        {
                            case 0:
                                result += ServerApplication.Strings.LoadLocalString(ref barType, this, "CurrentPlanYear", new string[] { });
                                item.Label = barType;
                                chart.VisualSettings.SetItemColor(i, Chart.StandardColor1);
                                chart.VisualSettings.SetItemHighlightColor(i, Chart.StandardHighlightColor1);
                                break;
                            case 1:
                                result += ServerApplication.Strings.LoadLocalString(ref barType, this, "PriorYear", new string[] { });
                                item.Label = barType;
                                chart.VisualSettings.SetItemColor(i, Chart.StandardColor2);
                                chart.VisualSettings.SetItemHighlightColor(i, Chart.StandardHighlightColor2);
                                break;
                            case 2:
                                result += ServerApplication.Strings.LoadLocalString(ref barType, this, "Budgeted", new string[] { });
                                item.Label = barType;
                                chart.VisualSettings.SetItemColor(i, Chart.StandardColor7);
                                chart.VisualSettings.SetItemHighlightColor(i, Chart.StandardHighlightColor7);
                                break;
                        }

                        // Reads exactly 12 columns. A table narrower than 3 by 12 throws an index
                        // exception, which the catch below turns into an error result.
                        for (int j = 0; j < 12; j++)
                        {
                            // Decimal totals are converted to double for the chart. For example,
                            // totals[2,0] of 85.50 becomes the first value of the budgeted series.
                            item.Values.Add(Convert.ToDouble(totals[i, j]));
                        }

                        chart.Items.Add(item);
                    }
                }

                result += ServerApplication.Strings.LoadLocalString(ref XAxisCaption, this, "xAxisCaption", new string[] { });
                chart.XLabel = XAxisCaption;
                // Month names on the x axis are rendered in the system culture.
                chart.SetMonthXLabels(1, 1, 12, ServerApplication.SysConfig.Culture);

                result += ServerApplication.Strings.LoadLocalString(ref YAxisCaption, this, "yAxisCaption", new string[] { });
                chart.YLabel = YAxisCaption;

                result += ServerApplication.Strings.LoadLocalString(ref CaptionTitle, this, "ChartCaption", new string[] { });
                chart.Title = CaptionTitle;

                // The chart update command is added only if no earlier step failed. The assignment
                // then replaces a result that is already a success.
                if (result.IsSuccess == true)
                {
                    //Add the JS for updating the chart to the page.
                    String chartId = "chtBudgetBilling";
                    result = Page.AddCommand(new CmdChartUpdate(chartId, chart));
                }
            }
            catch (Exception e)
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "DrawBudgetedAmountChart()." + e.Message, e);
            }

            return result;
        }

        private Result SetControlsValues()
        {
            Result result = Result.Success;
            try
            {
                //set is called in case the user clicks on Next or Previous buttons
                //set the BB Plan
                IBudgetBillingPlan budgetBillingPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlanComp);
                // The key is read from state on every call, so after Next or Previous this loads
                // the newly selected plan.
                int budgetBillingPlanKey = this.GetStateValue<int>(BudgetBillingPlanKeyStateValue);
                budgetBillingPlan.BudgetBillingPlanKey = budgetBillingPlanKey;
                // LoadByKey failure is accumulated. The visibility checks below still run against
                // whatever the component then holds.
                result += budgetBillingPlan.LoadByKey();

                //load bb plan bill records
                result += budgetBillingPlan.Bills.SetOrderBy<IBill>(x => OrderBy.Desc(x.BillDate));

                //Enable or Disable controls based on BB Plan status
                
                result += this.ShowHideControls<TextTemplate>(RecalculateBudgetedAmountLink, budgetBillingPlan.Status == BudgetBillingPlanStatus.Active && budgetBillingPlan.PlanEndDate == NullDefault.DateTimeDefault);
                // Recalculate and settle links are visible only for an Active plan with no end
                // date. The cancel link below depends only on the end date, so a plan that is not
                // Active but has no end date still shows cancel.
                result += this.ShowHideControls<TextTemplate>(SettleVarianceLink, budgetBillingPlan.Status == BudgetBillingPlanStatus.Active && budgetBillingPlan.PlanEndDate == NullDefault.DateTimeDefault);
                result += this.ShowHideControls<TextTemplate>(CancelPlanLink, budgetBillingPlan.PlanEndDate == NullDefault.DateTimeDefault);
                
            }
            catch (Exception e)
            {
                // Any exception, for example from a missing plan component, is returned as a
                // FAILEDOperation error instead of being thrown.
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "SetControlsValues()." + e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Load the SettlementScheduleSubgrid
        /// </summary>
        /// <returns></returns>
        private Result LoadSettlementScheduleSubgrid()
        {
            Result result = Result.Success;
            try
            {
                // When FindControl returns the grid, a sub-column bound to each settlement's
                // SettlementSchedules is built with five columns. Otherwise the existing grid
                // state is refreshed.
                Grid gdSettlements = FindControl<Grid>(SettlementsGrid);
                if (gdSettlements != null)
                {
                    GridSubColumnBind scheduleBind = new GridSubColumnBind();
                    gdSettlements.Columns.Add(scheduleBind);
                    // Child column bind paths below are relative to each SettlementSchedules item.
                    // For example, "SettlementLineItem.Bill.BillNumber" walks from the schedule to
                    // its bill.
                    scheduleBind.Bind = "SettlementSchedules";

                    GridColumn scheduledDate = new GridColumn("gcScheduledDate", "Scheduled Date", "SettlementScheduledDate");
                    scheduledDate.Format = EditBox.TextFormats.Date;
                    scheduledDate.Width = Unit.Pixel(80);
                    scheduleBind.Columns.Add(scheduledDate);

                    GridColumn settlementAmount = new GridColumn("gcSettlementAmount", "Amount", "SettlementAmount");
                    settlementAmount.Format = EditBox.TextFormats.Currency;
                    settlementAmount.DecimalPlaces = 2;
                    settlementAmount.Width = Unit.Pixel(80);
                    scheduleBind.Columns.Add(settlementAmount);

                    GridColumn lineItem = new GridColumn("gcSettlementLI", "Line Item", "SettlementLineItemSetup.Code");
                    lineItem.Format = EditBox.TextFormats.Text;
                    lineItem.Width = Unit.Pixel(80);
                    scheduleBind.Columns.Add(lineItem);

                    //Bill Number and Bill Key
                    GridColumn gcBillNumber = new GridColumn("gcSettlementBillNo", "Bill #", "SettlementLineItem.Bill.BillNumber");
                    // ConvertNullRecs is set on both bill columns because the schedule path to a
                    // bill may be null. Zoom opens the bill viewer using the value in the hidden
                    // key column.
                    gcBillNumber.Format = EditBox.TextFormats.Text;
                    gcBillNumber.HideAlways = false;
                    gcBillNumber.ConvertNullRecs = true;
                    gcBillNumber.ZoomColumn = "gcSettlementBillKey";
                    gcBillNumber.Zoom = "Welririx.Billing.BillInfoViewerApplet";
                    gcBillNumber.Width = Unit.Pixel(50);
                    scheduleBind.Columns.Add(gcBillNumber);

                    GridColumn gcBillKey = new GridColumn("gcSettlementBillKey", "BillKey", "SettlementLineItem.Bill.BillKey");
                    gcBillKey.Format = EditBox.TextFormats.Integer;
                    // Kept hidden but present so the bill number column can zoom with its key.
                    gcBillKey.HideAlways = true;
                    gcBillKey.ConvertNullRecs = true;
                    gcBillKey.Width = Unit.Pixel(50);
                    scheduleBind.Columns.Add(gcBillKey);
                }
                else
                {
                    // Looked up by containing id rather than FindControl. A null state skips the
                    // refresh.
                    GridState gridState = GetControlValContaining<GridState>(SettlementsGrid);
                    if (gridState != null)
                    {
                        result += gridState.Refresh(true);
                    }
                }

            }
            catch (Exception e)
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "LoadSettlementScheduleSubgrid()." + e.Message);
            }

            return result;

        }

        /// <summary>
        /// Common code to display a message to the user when applet is loaded.
        /// </summary>
        /// <param name="sMsgID"></param>
        /// <returns></returns>
        private Result DisplayMessage(string sMsgID)
        {
            // Loads the text only when the string service exists. A box opens only for a
            // successful, non-empty load; otherwise the load result is returned and nothing is
            // shown.
            Result nResult = Result.Success;
            string sMessage = null;


            if (ServerApplication.Strings != null)
            {
                nResult = ServerApplication.Strings.LoadLocalString(ref sMessage, this, sMsgID, new string[] { });
            }


            if ((nResult.IsSuccess) && (sMessage != null) && (sMessage.Length > 0))
                OpenMessageBox(sMessage);
            return nResult;
        }

        /// <summary>
        /// Like the single-argument form, but sExtra is formatted into the text when it is
        /// non-empty. For example, text "{0}: access denied" with extra "Settle Variance" becomes
        /// "Settle Variance: access denied".
        /// </summary>
        private Result DisplayMessage(string sMsgID, String sExtra)
        {
            Result nResult = Result.Success;
            string sMessage = null;


            if (ServerApplication.Strings != null)
            {
                nResult = ServerApplication.Strings.LoadLocalString(ref sMessage, this, sMsgID, new string[] { });
            }


            if ((nResult.IsSuccess) && (sMessage != null) && (sMessage.Length > 0))
            {
                // An empty or null extra leaves the text unformatted, so literal braces in it are
                // shown as they are.
                if ((sExtra != null) && (sExtra.Length > 0))
                    sMessage = String.Format(sMessage, sExtra);

                OpenMessageBox(sMessage);
            }

            return nResult;
        }

        private Result LoadBudgetedAmountHistoriesGrid()
        {
            //load the BB histories            
            Result result = Result.Success;
            // The plan key from state drives the filter, so this grid follows navigation once the
            // key is saved.
            int budgetBillingPlanKey = GetStateValue<int>(BudgetBillingPlanKeyStateValue);
            IBudgetedAmountHistoryCollection budgetedAmountHistories = CompList.GetById<IBudgetedAmountHistoryCollection>(BudgetedAmountHistoriesComp);
            // Loads only histories whose plan key matches, with the newest CalculationDate first.
            result += budgetedAmountHistories.Load<IBudgetedAmountHistory>(x => x.BudgetBillingPlan.BudgetBillingPlanKey == budgetBillingPlanKey, x => OrderBy.Desc(x.CalculationDate));
            budgetedAmountHistories.AfterPage += new EventHandler<PagerEventArgs>(budgetedAmountHistories_AfterPage);

            //Refresh the grid
            GridState state = GetControlValContaining<GridState>(BudgetedAmountCalculationGridCtrlId);//find the gridstate with that name
            if (state != null)
            {
                // Refreshing the grid state makes the grid show the collection just reloaded. When
                // no state is found, the data is loaded but the grid is not redrawn.
                state.Refresh();//this will help refresh the Grid to display new data.
            }
            return result;
        }

        void budgetedAmountHistories_AfterPage(object sender, PagerEventArgs e)
        {
            IPager pager = e.Pager;
        }

        /// <summary>
        /// Show/Hide Controls based on visibility condition passed
        /// </summary>
        /// <typeparam name="TControlType"></typeparam>
        /// <param name="controlId"></param>
        /// <param name="shouldBeVisible"></param>
        /// <returns></returns>
        private Result ShowHideControls<TControlType>(String controlId, bool shouldBeVisible)
        {
            // A control found on the server side has its visibility set with ShowControl.
            // Otherwise the element's CSS display is set to block or none on the client by id.
            Result result = Result.Success;
            TControlType control = FindControl<TControlType>(controlId);
            if (control != null)
            {
                result += ShowControl(controlId, shouldBeVisible);
            }
            else
            {
                result += SetControlStyle(controlId, "display",(shouldBeVisible ? "block" : "none"));
            }
            return result;
        }

        /// <summary>
        /// List of Success ResultCodes for this applet
        /// </summary>
        public struct ResultCodesApplet
        {
            /// <summary>
            /// Success -> Null Component In Component List
            /// </summary>
            public const Int64 NULLComponentInCompList = 0;
            /// <summary>
            /// Success -> Failed Operation
            /// </summary>
            public const Int64 FAILEDOperation = 1;
        }

    }
}
