/*
 * Runs a modal popup that schedules settlement of a budget billing plan's pending amount, either
 * all on the next bill or spread over several bills. InitView checks the plan key, stores it in
 * state and opens the page. InitialLoad reads the key back, asks the settlement component to
 * estimate the schedule, and builds two radio buttons whose texts show the amounts.
 * OnClickOkSettle reads which button is checked and calls SetSchedule, then shows either a success
 * box or a recalculation-failure box; the Close button of either box closes the popup with a
 * refresh request. OnClickCancelSettle closes the popup with a cancel request, and
 * CleanUpStateSettings removes the stored key.
 */
#region Using Directives
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System;
using System.Globalization;
using System.Web.UI;
#endregion

namespace Welririx.Billing
{
    /// <summary>
    /// Main Class for BudgetBillingSettlementApplet
    /// </summary>
    public sealed class BudgetBillingSettlementApplet : ChildVisualApplet
    {
        #region Constants

        /// <summary>
        /// Name under which SetDefaultValues registers the settlement component; OnClickOkSettle
        /// and ShowSettlementOptions fetch it by the same string.
        /// </summary>
        private const string BudgetBillingSettlementComp = "BudgetBillingSettlement";
        /// <summary>
        /// The cancel-plan applet uses the same state name. This applet writes it in InitView,
        /// reads it in InitialLoad and OnClickOkSettle, and clears it in CleanUpStateSettings.
        /// </summary>
        private const string BudgetBillingPlanKeyStateValue = "BudgetBillingPlanKey";
        private const int SettlementOptionsWindowWidth = 640;
        private const int SettlementOptionsWindowHeight = 420;
        private const string SettlementScheduleSuccessMessageId = "SettlementScheduledSuccessfully";
        private const string MessageBoxTitle = "SettlementMessageBoxTitle";
        private const string RecalculationFailureMessageId = "FailedToRecalculateBudgetedAmountMessage";
        private const int SuccessMessageBoxWidth = 450;
        private const int SuccessMessageBoxHeight = 150;
        private const string InvalidBudgetBillingPlanKey = "InvalidBudgetBillingPlanKey";
        private const string SettlementOptionsWindowTitleId = "SettlementOptionsWindowTitle";
        private const string BudgetBillingPlanKeyNotInSession = "UnableToFetchBudgetBillingPlanKeyFromSession";
        private const string SettlementOptionNotSelectedMessageId = "SettlementOptionNotSelected";
        private const string SettleOverNextBillMessageId = "SettleOnNextBill";
        private const string SettleOverNextBillsMessageId = "SettleOnNextBills";
        /// <summary>
        /// Result code used both when InitView rejects a key and when InitialLoad cannot read one
        /// from state.
        /// </summary>
        private const long BudgetBillingPlanKeyErrorCode = 649723878829996L;
        /// <summary>
        /// OnClickOkSettle compares the SetSchedule result with this code; a match is shown to the
        /// user in a message box and not returned as an error.
        /// </summary>
        private const long GenerateChargesFailedCode = 649723878829993L;
        #endregion

        #region Private Members

        /// <summary>
        /// The ids are built from constants, which are fixed at compile time, so declaring them
        /// further down is fine. The value is "gaSettlementOptions_rb_SettleOnNextBill". The same
        /// id is used to create the button, to read its state and to target the validation message.
        /// </summary>
        private string rbSettleOnNextBillId = gaSettlementOptionsId + "_" + radioBtnSettleOnNextBill;
        private string rbSettleOnNextBillsId = gaSettlementOptionsId + "_" + radioBtnSettleOnNextBills;
        private const string settlementCommentsControlId = "settlementComments";
        private const string gaSettlementOptionsId = "gaSettlementOptions";
        private const string radioBtnSettleOnNextBill = "rb_SettleOnNextBill";
        private const string radioBtnSettleOnNextBills = "rb_SettleOnNextBills";
        /// <summary>
        /// Both radio buttons share this group name, so the browser lets at most one of them be
        /// checked.
        /// </summary>
        private const string settlementOptionsRadioButtonGroupName = "SettlementOptions";
        #endregion

        #region Constructors
        #endregion

        #region Properties
        protected override string PageUrl
        {
            // Builds the popup address by joining PagePath and the page file name with a slash.
            get { return string.Format("{0}/{1}", PagePath, "BudgetBillingSettlement.aspx"); }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// It sets the default method which has the component initialization
        /// </summary>
        /// <returns>Result class with either success or failure code</returns>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                // Create all the components to be used.
                CompList.Add(ServerApplication.NewComponent<ISettlement>(CurrentUser), BudgetBillingSettlementComp);
            }
            return result;
        }

        /// <summary>
        /// Initializes the view based on the BudgetBillingPlanKey passed
        /// </summary>
        /// <param name="budgetBilingPlanKey"></param>
        /// <returns></returns>
        public Result InitView(int budgetBilingPlanKey)
        {
            Result result = Result.Success;

            //Get the title for the popup window
            string title = string.Empty;
            ServerApplication.Strings.LoadLocalString(ref title, this, SettlementOptionsWindowTitleId);

            //validate the budgetBillingPlanKey
            if (budgetBilingPlanKey > 1)
            {
                //save the BudgetBillingPlanKey in the SessionState to retrieve it later.
                SaveStateValue(BudgetBillingPlanKeyStateValue, budgetBilingPlanKey);

                // Only keys above 1 get here. The key is saved before the window opens so the
                // popup's InitialLoad can read it back.
                result += OpenModalWindow(PageUrl, SettlementOptionsWindowWidth, SettlementOptionsWindowHeight, title);
            }
            else
            {
                // Keys of 1 or less are rejected with the key in the message, e.g.
                // "InvalidBudgetBillingPlanKey:0", and no window opens.
                result += new Result(this, BudgetBillingPlanKeyErrorCode,
                                    ResultSeverity.Error, string.Format("{0}:{1}",InvalidBudgetBillingPlanKey, budgetBilingPlanKey));
            }
            return result;
        }

        #endregion

        #region Protected

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // Removes the stored plan key together with the base state.
            ClearStateValue(BudgetBillingPlanKeyStateValue);
        }

        /// <summary>
        /// Initial Load Method which is to be overridden
        /// </summary>
        /// <returns>Result</returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            // A missing state value becomes an empty string through Convert.ToString, and TryParse
            // rejects it, so an absent key takes the error branch instead of throwing. Unlike
            // InitView, this path does not check that the key is above 1.
            int budgetBillingPlanKey;
            //retrieve the key from the previous view.
            if (int.TryParse(Convert.ToString(GetStateValue(BudgetBillingPlanKeyStateValue)), out budgetBillingPlanKey))
            {
                result += ShowSettlementOptions(budgetBillingPlanKey);
            }
            else
            {
                // string.Format with no arguments returns the message id unchanged.
                result += new Result(this, BudgetBillingPlanKeyErrorCode,
                                    ResultSeverity.Error, string.Format(BudgetBillingPlanKeyNotInSession));
            }
            return result;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Settles the Plan based on the options chosen.
        /// </summary>
        /// <returns></returns>
        public Result OnClickOkSettle()
        {
            Result result = Result.Success;
            string comments = null;
            string title = string.Empty;
            string message = string.Empty;
            string failureCode = string.Empty;
            int budgetBillingPlanKey = 0;

            // bool.Parse accepts only "True" or "False" text, ignoring case and surrounding
            // spaces, and throws on anything else. Both radio buttons must therefore give back a
            // value of that form.
            bool isSettleOnNextBill = (bool.Parse(GetControlValue(rbSettleOnNextBillId).ToString()));
            bool isSettleOverNextBills = (bool.Parse(GetControlValue(rbSettleOnNextBillsId).ToString()));

            // The title is loaded once and used by both message boxes below.
            result += ServerApplication.Strings.LoadLocalString(ref title, this, MessageBoxTitle);

            // When neither option is checked, a validation message is shown and no settlement is
            // attempted.
            if (isSettleOnNextBill || isSettleOverNextBills)
            {
                ISettlement settlement = CompList.GetById<ISettlement>(BudgetBillingSettlementComp);
                if (settlement != null
                    && int.TryParse(Convert.ToString(GetStateValue(BudgetBillingPlanKeyStateValue)), out budgetBillingPlanKey)
                    && budgetBillingPlanKey > 1)
                {
                    // The as-cast yields null when the control value is not a string, and that
                    // null is passed on as the comments.
                    comments = GetControlValue(settlementCommentsControlId) as string;

                    // True asks for settlement on the next bill. False can only mean the spread
                    // option here, because at least one of the two buttons is checked.
                    result += settlement.SetSchedule(budgetBillingPlanKey, isSettleOnNextBill, comments, SettlementType.Settlement);

                    if (result.IsSuccess)
                    {
                        result += ServerApplication.Strings.LoadLocalString(ref message, this, SettlementScheduleSuccessMessageId);
                        result += OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OK,
                                  title, String.Empty, SuccessMessageBoxWidth, SuccessMessageBoxHeight, false, OnMessageBoxClose,
                                  CmdShowMessageBox.MessageBoxButton.OK, CmdShowMessageBox.MessageBoxButton.Close);
                    }
                    else if (result.Code == GenerateChargesFailedCode)
                    {
                        // The recalculation failure is replaced by Success, so the caller sees no
                        // error and the user is told through the message box instead. Any other
                        // failure code is returned as it is, with no message box.
                        result = Result.Success;
                        result += ServerApplication.Strings.LoadLocalString(ref failureCode, this, RecalculationFailureMessageId);
                        result += OpenMessageBox(failureCode, CmdShowMessageBox.MessageBoxType.OK,
                                  title, String.Empty, SuccessMessageBoxWidth, SuccessMessageBoxHeight, false, OnMessageBoxClose,
                                  CmdShowMessageBox.MessageBoxButton.OK, CmdShowMessageBox.MessageBoxButton.Close);
                    }
                }
                else
                {
                    // The same error is added whether the component is missing, the stored key is
                    // absent or unparsable, or the key is 1 or less.
                    result += new Result(this, ResultCodesApplet.NULLComponentInCompList,
                                         ResultSeverity.Error, "Settlement object is null in the list in OnClickOkSettle()");
                }
            }
            else
            {
                // The message targets the first radio button, so it appears next to the options
                // when that button is on the page.
                result += DisplayMessage(SettlementOptionNotSelectedMessageId, rbSettleOnNextBillId);
            }

            return result;
        }

        /// <summary>
        /// Closes the popup on clicking cancel.
        /// </summary>
        /// <returns></returns>
        public Result OnClickCancelSettle()
        {
            Result result = Result.Success;

            // Closes with "Cancel" rather than the "Refresh" sent after a settlement, so whatever
            // receives the close arguments can tell the two outcomes apart.
            result += CloseModalView(true, new object[] { "Cancel" });

            return result;
        }

        public Result OnClickClear()
        {
            Result result = Result.Success;
            // Empties the comments box. The method reports success no matter what SetControlValue
            // returns.
            SetControlValue(settlementCommentsControlId, string.Empty);
            return result;
        }

        public Result OnMessageBoxClose(params object[] userSelection)
        {
            Result result = Result.Success;
            // Acts only when the first element reads exactly "Close"; a null or empty array, or
            // any other value, leaves the popup open.
            if (userSelection != null && userSelection.Length >= 0 && userSelection.Length > 0
               && Converter.CastToString(userSelection[0]).Equals("Close"))
            {
                result += CloseModalView(true, new object[] { "Refresh" });
            }
            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Populates the view with Settlement Options
        /// </summary>
        /// <param name="budgetBillingPlanKey"></param>
        /// <returns></returns>
        private Result ShowSettlementOptions(int budgetBillingPlanKey)
        {
            Result result = Result.Success;

            ISettlement settlement = CompList.GetByID(BudgetBillingSettlementComp) as ISettlement;
            if (settlement != null)
            {
                // The estimate must succeed before SetSettlementChoices reads the pending amount
                // and distribution period from the component.
                result += settlement.EstimateSchedule(budgetBillingPlanKey);
                if (result.IsSuccess)
                {
                    result += SetSettlementChoices(settlement);
                }
                else
                {
                    // A failed estimate keeps its own result and also adds this generic error.
                    result += new Result(this, ResultCodesApplet.FAILEDOperation,
                                        ResultSeverity.Error, string.Format("Failed to load settlement options information."));
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponentInCompList,
                                    ResultSeverity.Error, string.Format("Settlement component is null in CompList in ShowSettlementOptions"));
            }
            return result;
        }

        /// <summary>
        /// Dynamically sets the Text of the Radio Buttons
        /// </summary>
        /// <param name="settlement"></param>
        /// <returns></returns>
        private Result SetSettlementChoices(ISettlement settlement)
        {
            Result result = Result.Success;
            string settleOnNextBillText = string.Empty;
            string settleOverNextBillsText = string.Empty;

            //Formatting properties
            var ci = ServerApplication.SysConfig.Culture;
            // A new CultureInfo gives a writable copy of the configured culture's number format.
            // Forcing two currency decimals therefore does not change the shared culture, and
            // false ignores user overrides of the machine's settings.
            var numberFormat = new CultureInfo(ci.Name, false).NumberFormat;
            numberFormat.CurrencyDecimalDigits = 2;

            // The group area is looked up by its decorated name; if it is not found, the
            // ControlNotFound error below is added.
            GroupArea gaSettlementOptionsControl = (GroupArea)FindControl(GetDecoratedName(gaSettlementOptionsId));
            if (gaSettlementOptionsControl != null)
            {
                DynamicGUI dgui = new DynamicGUI(gaSettlementOptionsControl);
                if (dgui != null)
                {
                    ServerApplication.Strings.LoadLocalString(ref settleOnNextBillText, this, SettleOverNextBillMessageId);
                    ServerApplication.Strings.LoadLocalString(ref settleOverNextBillsText, this, SettleOverNextBillsMessageId);

                    dgui.SetToDefaultParent();

                    decimal settlementAmount = settlement.PendingSettlementAmount;
                    int distributionPeriod = settlement.PendingDistributionPeriod;
                    // For example, 150.00 over 4 periods gives 37.50, and 100.00 over 3 gives
                    // 33.33. Math.Round on a decimal rounds half to even, so 0.125 becomes 0.12.
                    // The per-period amount times the count can differ from the total by a few
                    // cents.
                    decimal amountPerPeriod = Math.Round(settlementAmount / distributionPeriod, 2);

                    RadioButton rbSettleOnNextBill = new RadioButton();
                    rbSettleOnNextBill.ID = rbSettleOnNextBillId;
                    rbSettleOnNextBill.GroupName = settlementOptionsRadioButtonGroupName;
                    // The localized text's {0} receives the full amount as currency, e.g. 150
                    // shows as $150.00 under en-US. The tooltip repeats the same text.
                    rbSettleOnNextBill.Text = string.Format(settleOnNextBillText, settlementAmount.ToString("C", numberFormat));
                    rbSettleOnNextBill.ToolTip = rbSettleOnNextBill.Text;

                    result += dgui.AddRadioButton(rbSettleOnNextBill);

                    RadioButton rbSettleOnNextBills = new RadioButton();
                    rbSettleOnNextBills.ID = rbSettleOnNextBillsId;
                    rbSettleOnNextBills.GroupName = settlementOptionsRadioButtonGroupName;
                    // Here {0} receives the rounded per-period amount and {1} the number of
                    // periods, e.g. 37.50 and 4.
                    rbSettleOnNextBills.Text = string.Format(settleOverNextBillsText, amountPerPeriod.ToString("C", numberFormat), distributionPeriod);
                    rbSettleOnNextBills.ToolTip = rbSettleOnNextBills.Text;

                    result += dgui.AddRadioButton(rbSettleOnNextBills);
                }
                else
                {
                    // Error for the case where no DynamicGUI wrapper is available for the group
                    // area.
                    result += new Result(this, ResultCodesApplet.ComponentIsNull,
                                      ResultSeverity.Error, "DynamicGUI object is null in SetSettlementChoices()");
                }
            }
            else
            {
                // The options cannot be built without the group area, so neither radio button is
                // added.
                result += new Result(this, ResultCodesApplet.ControlNotFound,
                                     ResultSeverity.Error, "Group Area gaSettlementOptions is not found in SetSettlementChoices()");
            }

            return result;
        }

        /// <summary>
        /// Displays a message box with a message
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="controlId">Control Id</param>
        /// <returns></returns>
        private Result DisplayMessage(string messageId, string controlId)
        {
            Result result = Result.Success;
            // If the strings service is missing, the method returns success and shows nothing.
            if (ServerApplication.Strings != null)
            {
                string message = string.Empty;
                string title = string.Empty;

                result += ServerApplication.Strings.LoadLocalString(ref title, this, MessageBoxTitle);
                result += ServerApplication.Strings.LoadLocalString(ref message, this, messageId);

                // An empty message, or a failed load of the title or the message, adds the
                // UnableToReadResourceFile error and shows nothing.
                if (result.IsSuccess && !string.IsNullOrWhiteSpace(message))
                {
                    // A message box is used when there is no control id or no such radio button on
                    // the page. Its callback is null, so closing it leaves the popup open.
                    if (string.IsNullOrWhiteSpace(controlId) || null == FindControl<RadioButton>(controlId))
                    {
                        result += OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OK,
                                 title, String.Empty, SuccessMessageBoxWidth, SuccessMessageBoxHeight, false, null,
                                 CmdShowMessageBox.MessageBoxButton.OK, CmdShowMessageBox.MessageBoxButton.Close);
                    }
                    else
                    {
                        // Otherwise the message is attached to the radio button as a validation
                        // message.
                        result += Page.AddCommand(new CmdSetValidationMsg(controlId, message));
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.UnableToReadResourceFile,
                                      ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
                }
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
            public const long NULLComponentInCompList = 0;
            public const long FAILEDOperation = 1;
            public const long ControlNotFound = 2;
            public const long ComponentIsNull = 3;
            public const long UnableToReadResourceFile = 4;
        }
        #endregion
    }
}
