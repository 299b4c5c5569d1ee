using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welririx.Billing
{
  /// <summary>
  /// Modal applet that enrolls one account in budget billing. Enrollment can return warnings and
  /// queries that are shown one at a time and can be overridden before enrolling again.
  /// </summary>
  public class BudgetBillingSignupApplet : ChildVisualApplet
  {
    #region Constants

    public struct ResultCodesApplet
    {
      /// <summary>
      /// Only this code is a const; the other three are static fields and can be changed at run
      /// time.
      /// </summary>
      public const long UNABLEToReadResourceFile = 0x0000000000000004;
      public static long NULLComponent = 0x0000000000000000;
      public static long FAILEDLoad = 0x0000000000000001;
      public static long FAILEDOperation = 0x0000000000000002;
    }

    private const string BudgetBillingPlan = "BudgetBillingPlan";

    private const string EnrollmentError = "BudgetBillingEnrollmentErrors";
    private const string SVEnrollmentErrors = "EnrollmentErrors";
    private const string SVAccountKey = "AccountKey";
    private const string SVFormulaMessage = "FormulaMessage";
    private const string BillTypeSearchApplet = "Welririx.Billing.TransactionLookupBillTypePopupApplet";
    #endregion


    #region Properties

    protected override string PageUrl
    {
      get
      {
        return PagePath + "/BudgetBillingSignup.aspx";
      }
    }
    #endregion

    #region Methods
    #region Constructor
    public BudgetBillingSignupApplet()
    {
    }
    #endregion

    #region Public virtual Methods
    #region CleanUpStateSettings
    /// <summary>
    /// Clears the warning queue, account key and formula message so a new sign up does not replay
    /// the previous one's prompts.
    /// </summary>
    protected override void CleanUpStateSettings()
    {
      ClearStateValue(SVEnrollmentErrors);
      ClearStateValue(SVAccountKey);
      ClearStateValue(SVFormulaMessage);
      base.CleanUpStateSettings();
    }
    #endregion

    #region SetDefaultValues
    /// <summary>
    /// Contains the logic to be performed to initialize state
    /// </summary>
    /// <returns>Success/Failure status</returns>
    protected override Result SetDefaultValues()
    {
      Result result = Result.Success;
      result = result + base.SetDefaultValues();

      if (result.IsSuccess)
      {
        // The plan component is registered under BudgetBillingPlan; every later lookup uses that
        // ID and quietly does nothing when it is missing.
        IBudgetBillingPlan bbPlan = ServerApplication.NewComponent<IBudgetBillingPlan>();
        if (bbPlan != null)
        {
          CompList.Add(bbPlan, BudgetBillingPlan);
        }
      }

      return result;
    }
    #endregion

    #region PrePopulateEnrolledBy
    /// <summary>
    /// Pre-populates the "Enrolled By" (EmployeeID) field of the specified account with the
    /// current logged in user's employee ID, and also gets the user's last name to populate
    /// the corresponding field.
    /// </summary>
    /// <returns>Result object containing the Setting Control Value</returns>
    private Result PrePopulateEnrolledBy()
    {
      Result result = Result.Success;
      // The enrolled by box defaults to the logged in user, and the name is looked up only if
      // setting the ID succeeded.
      result = SetControlValue("ebEnrolledBy", CurrentUser.Employee.EmployeeID);
      if (result.IsSuccess)
      {
        result = result + PopulateEnrolledByName();
      }
      return result;
    }

    /// <summary>
    /// Pre-populates the defulat plan setup for the budget billing.
    /// </summary>
    /// <returns>Result object containing the Setting Control Value</returns>
    private Result PrePopulatePlanSetup()
    {
      Result result = Result.Success;

      IBudgetBillingPlanSetupCollection bbPlanSetups = ServerApplication.NewComponent<IBudgetBillingPlanSetupCollection>();

      DBOperativeCollection opCol = new DBOperativeCollection();
      DBOperativeCollection planDateCol = new DBOperativeCollection();
      DBOperativeCollection expireDateCol = new DBOperativeCollection();

      // An open ended setup (no expire date) or one expiring today or later counts as current.
      expireDateCol.Add(new IDOperativeByCommonID("Billing", "BudgetBillingPlanSetup.ExpireDate", ComparisonOperator.IsNull, NullDefault.DateTimeDefault));
      expireDateCol.Add(new IDOperativeByCommonID("Billing", "BudgetBillingPlanSetup.ExpireDate", ComparisonOperator.GreaterThanOrEqualTo, DateTime.Today));

      opCol.Add(new IDOpNestCollection(expireDateCol, Concatinator.AND));

      // Only setups already in effect by today are loaded, so future dated ones never appear as
      // the default.
      planDateCol.Add(new IDOperativeByCommonID("Billing", "BudgetBillingPlanSetup.EffectiveDate", ComparisonOperator.LessThanOrEqualTo, DateTime.Today));

      opCol.Add(new IDOpNestCollection(planDateCol, Concatinator.AND));

      result += bbPlanSetups.Load(opCol);

      // A code is prefilled only when exactly one setup is current; with none or several the user
      // must choose.
      if (bbPlanSetups.Count == 1)
      {
        result += SetControlValue("ebBudgetBillingPlanCode", bbPlanSetups[0].Code);
      }

      return result;
    }

    /// <summary>
    /// Pre-populates the bill type of the budget billing plan with the default
    /// enrollment bill type.
    /// </summary>
    /// <returns>Result object containing the Setting Control Value</returns>
    private Result PrePopulateBillType()
    {
      Result result = Result.Success;

      try
      {
        IBudgetBillingPlan bbPlan = CompList.GetByID(BudgetBillingPlan) as IBudgetBillingPlan;

        if (bbPlan != null)
        {
          IBillType billType = bbPlan.GetDefaultEnrollmentBillType();

          if (billType != null)
          {
            bbPlan.BillType.BillType = billType.BillType;
            bbPlan.BillType.BillTypeKey = billType.BillTypeKey;
          }
        }
      }
      catch (ResultException e)
      {
        result = e.Result;
      }

      return result;
    }
    #endregion

    #region InitView
    /// <summary>
    /// Contains the logic to perform when when display view is invoked
    /// </summary>
    /// <param name="accountKey">a value that contains Account Key</param>
    /// <returns>Success/Failure status</returns>
    public override Result InitView(object accountKey)
    {
      Result result = Result.Success;

      if (accountKey != null)
      {
        IBudgetBillingPlan bbPlan = CompList.GetByID(BudgetBillingPlan) as IBudgetBillingPlan;
        if (bbPlan != null)
        {
          // The account key is set on the plan before the window opens, so the later EnrollAccount
          // call works on this account.
          bbPlan.Account.AccountKey = Converter.CastToInt(accountKey);
        }
        result = result + OpenModalWindow(PageUrl, 724, 547, "Budget Billing Sign up");
      }
      else
      {
        result = new Result(ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to get Account Key in InitView.");
      }

      return result;
    }
    #endregion

    #region InitialLoad
    /// <summary>
    /// The InitialLoad method here pre-populates the plan setup, the bill type
    /// and the enrolled by fields.
    /// </summary>
    /// <returns>Success/Failure status in Result object</returns>
    protected override Result InitialLoad()
    {
      Result result = Result.Success;
      // The three prefills run in this order and their results are combined, so one failure does
      // not stop the others from running.
      result += base.InitialLoad();

      // Pre populate plan setup
      result += PrePopulatePlanSetup();

      // Pre populate bill type
      result += PrePopulateBillType();

      // Pre populate enrolled by
      result += PrePopulateEnrolledBy();

      return result;
    }
    #endregion
    #endregion

    #region Event handlers
    /// <summary>
    /// This method contains the logic to perform when Clear button is clicked.
    /// This method resets all the control values based of the current view state.
    /// </summary>
    /// <returns>Result object containing the Setting Control Value</returns>
    public Result OnClickClear()
    {
      Result result = Result.Success;

      // Keys are copied out first because setting values while enumerating ControlValues would
      // change the collection being walked.
      System.Collections.IDictionaryEnumerator enumerator = VContext.ControlValues.GetEnumerator();

      System.Collections.ArrayList keyList = new System.Collections.ArrayList();

      while (enumerator.MoveNext())
      {
        keyList.Add(Converter.CastToString(enumerator.Key));
      }

      foreach (object item in keyList)
      {
        result += SetControlValueContaining(Converter.CastToString(item), NullDefault.StringDefault);
      }

      return result;
    }

    /// <summary>
    /// Opens the bill type search popup.
    /// </summary>
    /// <returns>Result object containing the Setting Control Value</returns>
    public Result OnBillTypePopupSelect()
    {
      Result result = Result.Success;

      IBudgetBillingPlan bbPlan = CompList.GetByID(BudgetBillingPlan) as IBudgetBillingPlan;
      if (bbPlan != null)
      {
        // The current bill type is passed as the starting search value; the selection comes back
        // through OnBillTypePopupClose.
        result += CallChildApplet(BillTypeSearchApplet,
                               new EventDelegate(OnBillTypePopupClose),
                               bbPlan.BillType.BillType);
      }
      else
      {
        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null Component BudgetBillingPlan object in OnBillTypePopupSelect().");
      }

      return result;
    }

    /// <summary>
    /// Handles the close of the popup for the bill type search and update the values
    /// in the edit box controls.
    /// </summary>
    /// <param name="p_GridState">the sender object</param>
    public Result OnBillTypePopupClose(params object[] p_GridState)
    {
      Result result = Result.Success;

      IBudgetBillingPlan bbPlan = CompList.GetByID(BudgetBillingPlan) as IBudgetBillingPlan;

      if (bbPlan != null)
      {
        // A popup closed without a selection sends no grid state or no selected rows, and the
        // plan's bill type is then left as it was.
        if (p_GridState != null && p_GridState.Length > 0)
        {
          GridState state = p_GridState[0] as GridState;
          if (state.SelectedRows.Count > 0)
          {
            bbPlan.BillType.BillType = Converter.CastToString(state.SelectedRows[0].Cells.GetByInternalColumnID("BillType").Value);
            bbPlan.BillType.BillTypeKey = Converter.CastToInt(state.SelectedRows[0].Cells.GetByInternalColumnID("BillTypeKey").Value);
          }
        }
      }
      else
      {
        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "BudgetBillingPlan component is null in OnBillTypePopupClose().");
      }

      return result;
    }

    /// <summary>
    /// This method contains the logic to perform to process, validate and save the values.
    /// </summary>
    public Result OnSaveClick()
    {
      return Enroll();
    }

    /// <summary>
    /// This method contains the logic to perform when Enrolled By ID is modified
    /// </summary>
    /// <returns>Result object containing the Setting Control Value</returns>
    public Result OnEnrolledByChange()
    {
      return PopulateEnrolledByName();
    }

    /// <summary>
    /// This method contains the logic to perform when Enrolled by id is changed and
    /// a corresponding employee name has to be populated.
    /// </summary>
    /// <returns>Result object containing the Setting Control Value</returns>
    public Result PopulateEnrolledByName()
    {
      Result result = Result.Success;
      string employeeID = GetControlValue(GetDecoratedName("ebEnrolledBy")).ToString();
      // An empty ID skips the lookup and leaves the last name field unchanged.
      if (employeeID.Length > 0)
      {
        Resources.IEmployee emp = (Resources.IEmployee)NewComponent("Welririx.Resources.Employee", this.CurrentUser);
        if (emp != null)
        {
          emp.EmployeeID = employeeID;
          result = result + emp.LoadByID();
        }
        // The name is filled only when the employee was found; with no match the result carries no
        // data found and the field is left alone.
        if (result.IsSuccess && !result.IsNoDataFound)
        {
          result += SetControlValue(GetDecoratedName("ebEnrolledLastName"), emp.Name);
        }
      }
      return result;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// This method contains the logic to enroll an account.
    /// </summary>
    /// <returns>Result object containing the enrollment result.</returns>
    private Result Enroll()
    {
      Result result = Result.Success;

      if (Validate())
      {
        IBudgetBillingPlan bbPlan = CompList.GetById<IBudgetBillingPlan>(BudgetBillingPlan);
        result = bbPlan.EnrollAccount();
        // This must be read before ProcessEnrollmentResult, which strips the INFO and WARNING
        // results from the chain.
        bool hasOverride = result.Where(r => r.HasCode(BudgetBillingEnrollmentResultCodes.INFOSignUpError) ||
            r.HasCode(BudgetBillingEnrollmentResultCodes.WARNINGSignUpError)).Any();

        result = ProcessEnrollmentResult(result);
        // The window stays open while a warning or query is shown, so the user can answer it or
        // enter a budgeted amount.
        if (result.IsSuccess & !hasOverride) // Here Process enrollment results is done, so we should close modal window
        {
          result = result + CloseModalView(bbPlan.BudgetBillingPlanKey);
        }
      }


      return result;
    }
    /// <summary>
    /// Validates the user inputs.
    /// </summary>
    /// <returns>true if all the inputs are valid.</returns>
    private bool Validate()
    {
      var success = true;
      // Only a budgeted amount below the decimal default is rejected; a missing or blank entry is
      // not treated as invalid here.
      if ((GetDecoratedName("ebBudgetedAmount") != null) && (Converter.ConvertToDecimal(GetControlValue(GetDecoratedName("ebBudgetedAmount"))) < NullDefault.DecimalDefault))
      {
        DisplayMessage("InvalidBudgetedAmount");
        success = false;
      }
      return success;
    }

    private Result DisplayEnrollmentWarnings(string warning)
    {
      // The formula warning offers only OK and goes on through AcknowledgementFormulaWarning; the
      // others offer Yes and No and go through ProcessUserAcknowledgement.
      if (warning == BudgetBillingEnrollmentErrors.BudgetedAmountChangeFormula.ToString())
      {
        return DisplayEnrollmentWarnings(
          warning,
          Convert.ToString(GetStateValue(SVFormulaMessage)),
          AcknowledgementFormulaWarning,
          //include OK button
          CmdShowMessageBox.MessageBoxButton.OK);
      }
      else if (warning == BudgetBillingEnrollmentErrors.AccountCurrentlyBilling.ToString())
      {
        return DisplayEnrollmentWarnings(
          warning,
          Convert.ToString(GetStateValue(SVFormulaMessage)),
          ProcessUserAcknowledgement,
          //include Yes buttons
          CmdShowMessageBox.MessageBoxButton.Yes,
          CmdShowMessageBox.MessageBoxButton.No);
      }
      else
      {
        return DisplayEnrollmentWarnings(
          warning,
          string.Empty,
          ProcessUserAcknowledgement,
          //include Yes buttons
          CmdShowMessageBox.MessageBoxButton.Yes,
          CmdShowMessageBox.MessageBoxButton.No);
      }
    }

    /// <summary>
    /// The localized text is looked up with the warning name as its key; formulaMessage, when
    /// given, fills the {0} placeholder in that text.
    /// </summary>
    private Result DisplayEnrollmentWarnings(
      string warning,
      string formulaMessage,
      EventDelegate callBackDelegate,
      params CmdShowMessageBox.MessageBoxButton[] buttons)
    {
      Result result = Result.Success;
      string msg = NullDefault.StringDefault;

      // Load the localized message
      result += ServerApplication.Strings.LoadLocalString(
                          ref msg,
                          this,
                          warning);

      if (result.IsSuccess)
      {
        // A key with no localized text shows nothing and still returns success, which leaves the
        // user without a prompt.
        if (!msg.Equals(NullDefault.StringDefault))
        {
          if (!formulaMessage.IsNullOrWhitespace())
          {
            msg = string.Format(msg, formulaMessage);
          }

          //Show a message box prompt
          result = OpenMessageBox(
                                msg,
                                CmdShowMessageBox.MessageBoxType.Question,
                                callBackDelegate,
                                buttons);

          if (!result.IsSuccess)
          {
            //Popup failed so return error result
            result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Display Message	failed.	in	DisplayMessage().");
          }
        }
      }
      else
      {
        //Reading the message failed so return error result
        result += new Result(this, ResultCodesApplet.UNABLEToReadResourceFile, ResultSeverity.Error, "Unable to read resource file	in	DisplayMessage().");
      }

      return result;
    }

    /// <summary>
    /// This method contains the logic to process the enrollment result. If there is any exception
    /// encountered during the enroll process, the appropriate warning messages will be displayed
    /// to the user.
    /// </summary>
    /// <param name="enrollmentResult">The enroll account result</param>
    /// <returns>summary of the enroll account result</returns>
    private Result ProcessEnrollmentResult(Result enrollmentResult)
    {
      Result result = Result.Success;

      // WARNING results take priority; only the first one is shown, and it cannot be overridden.
      if (enrollmentResult.HasCode(BudgetBillingEnrollmentResultCodes.WARNINGSignUpError))
      {
        Result warningResult = enrollmentResult.Where(r => r.Code == BudgetBillingEnrollmentResultCodes.WARNINGSignUpError).First();
        // For an inactive account the result description is inserted into the message text.
        if ((BudgetBillingEnrollmentErrors)warningResult.Properties[EnrollmentError] == BudgetBillingEnrollmentErrors.AccountInactive)
        {
          result += DisplayMessage(warningResult.Properties[EnrollmentError].ToString(), warningResult.Description);
        }
        else if (warningResult.Properties[EnrollmentError] is BudgetBillingEnrollmentErrors)
        {
          result += DisplayMessage(warningResult.Properties[EnrollmentError].ToString());
        }
      }
      //INFO warning code used for 'Query Required' messages.
      else if (enrollmentResult.HasCode(BudgetBillingEnrollmentResultCodes.INFOSignUpError))
      {
        // Overridable queries are queued and shown one at a time; each confirmation pops the next
        // one in ProceedToEnroll until the queue is empty.
        Queue<BudgetBillingEnrollmentErrors> queue = new Queue<BudgetBillingEnrollmentErrors>();
        foreach (Result eResult in enrollmentResult.Where(r => r.Code == BudgetBillingEnrollmentResultCodes.INFOSignUpError))
        {
          if (eResult.Properties.ContainsKey(EnrollmentError) &&
            eResult.Properties[EnrollmentError] is BudgetBillingEnrollmentErrors)
          {

            if ((BudgetBillingEnrollmentErrors)eResult.Properties[EnrollmentError] == BudgetBillingEnrollmentErrors.BudgetAmountUnavailable)
            {
              // A missing budgeted amount does not enter the queue; the amount box is shown
              // instead so the user can type one and save again.
              result += ShowBudgetedAmountEditBox();
              result += DisplayMessage(BudgetBillingEnrollmentErrors.BudgetAmountUnavailable.ToString());
            }
            else if ((BudgetBillingEnrollmentErrors)eResult.Properties[EnrollmentError] == BudgetBillingEnrollmentErrors.BudgetedAmountChangeFormula ||
                    (BudgetBillingEnrollmentErrors)eResult.Properties[EnrollmentError] == BudgetBillingEnrollmentErrors.AccountCurrentlyBilling)
            {
              // Only one formula message is kept, so if both the formula and currently billing
              // queries arrive, the later description is the one shown for both.
              SaveStateValue(SVFormulaMessage, eResult.Description);
              queue.Enqueue((BudgetBillingEnrollmentErrors)eResult.Properties[EnrollmentError]);
            }
            else
            {
              queue.Enqueue((BudgetBillingEnrollmentErrors)eResult.Properties[EnrollmentError]);
            }
          }
        }

        SaveStateValue(SVEnrollmentErrors, queue);
        if (queue.Count > 0)
        {
          result += DisplayEnrollmentWarnings(queue.Dequeue().ToString());
        }
      }
      //remove any warnings or query messages
      result += enrollmentResult.GetResultChainWhereNot(r => r.Code == BudgetBillingEnrollmentResultCodes.INFOSignUpError ||
                                                            r.Code == BudgetBillingEnrollmentResultCodes.WARNINGSignUpError);

      return result;
    }

    private Result ProcessEnrollmentFormulaResult(Result enrollmentResult)
    {
      Result result = Result.Success;

      return result;
    }

    /// <summary>
    /// Displays the message.
    /// </summary>
    /// <param name="error">The error key for the message to be shown.</param>
    private Result DisplayMessage(string error)
    {
      return DisplayMessage(error, string.Empty);
    }

    /// <summary>
    /// Displays the message.
    /// </summary>
    /// <param name="error">The error key for the message to be shown.</param>
    /// <param name="resultError">The specific result error to display.</param>
    private Result DisplayMessage(string error, string resultError)
    {
      Result result = Result.Success;
      string msg = NullDefault.StringDefault;

      // Load the localized message
      result += ServerApplication.Strings.LoadLocalString(
                          ref msg,
                          this,
                          error);

      if (result.IsSuccess)
      {
        if (!msg.Equals(NullDefault.StringDefault))
        {
          if (!resultError.IsNullOrWhitespace())
          {
            msg = string.Format(msg, resultError);
          }

          //Show a message box prompt
          result = OpenMessageBox(
                                msg,
                                CmdShowMessageBox.MessageBoxType.Information);

          if (!result.IsSuccess)
          {
            //Popup failed so return error result
            result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Display Message	failed.	in	DisplayMessage().");
          }
        }
      }
      else
      {
        //Reading the message failed so return error result
        result += new Result(this, ResultCodesApplet.UNABLEToReadResourceFile, ResultSeverity.Error, "Unable to read resource file	in	DisplayMessage().");
      }

      return result;
    }

    /// <summary>
    /// Shows the edit box for the budgeted amount.
    /// </summary>
    public Result ShowBudgetedAmountEditBox()
    {
      // The budgeted amount control is loaded into the uccBudgetedAmount container so
      // ebBudgetedAmount can be seen and read by Validate.
      return SwapView("uccBudgetedAmount", PagePath + "/BudgetedAmount.ascx");
    }

    /// <summary>
    /// Processes the user acknowledgement to enroll the account.
    /// </summary>
    /// <param name="buttonPressed">The button pressed that resulted in this action.</param>
    public Result ProcessUserAcknowledgement(params object[] buttonPressed)
    {
      Result result = Result.Success;

      if (buttonPressed != null)
      {
        string buttonPressedValue = (Converter.CastToString(buttonPressed[0]));

        // The compared strings are the labels of the buttons pressed, "Yes" here and "Ok" for
        // the formula prompt; any other button, such as No, ends with nothing enrolled.
        if (buttonPressedValue.Equals("Yes"))
        {
          result = ProceedToEnroll();
        }
      }

      return result;
    }

    /// <summary>
    /// Processes the user acknowledgement to enroll the account.
    /// </summary>
    /// <param name="buttonPressed">The button pressed that resulted in this action.</param>
    public Result AcknowledgementFormulaWarning(params object[] buttonPressed)
    {
      Result result = Result.Success;

      if (buttonPressed != null)
      {
        string buttonPressedValue = (Converter.CastToString(buttonPressed[0]));

        if (buttonPressedValue.Equals("Ok"))
        {
          result = ProceedToEnroll();
        }
      }

      return result;
    }

    /// <summary>
    /// Proceeds to enroll.
    /// </summary>
    private Result ProceedToEnroll()
    {
      Result result = Result.Success;

      IBudgetBillingPlan bbPlan = CompList.GetByID(BudgetBillingPlan) as IBudgetBillingPlan;
      Queue<BudgetBillingEnrollmentErrors> queue = GetStateValue(SVEnrollmentErrors) as Queue<BudgetBillingEnrollmentErrors>;
      //process the next enrollment warning if it exists
      if (queue != null && queue.Count > 0)
      {
        result += DisplayEnrollmentWarnings(queue.Dequeue().ToString());
      }
      // otherwise, we're ready to apply the user defined edit values and enroll
      else
      {
        // With every query answered, the plan is marked as overridden and enrollment runs again
        // with the same plan.
        bbPlan.IsEnrollOverrided = true;
        result = Enroll();
      }

      return result;
    }
    #endregion
    #endregion
  }
}
