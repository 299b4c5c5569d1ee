/*
 * Drives a modal dialog that clones a budget billing plan setup under a new code. SetDefaultValues
 * must run before the other methods, since it registers the setup component in CompList under the
 * BudgetBillingPlanSetup key and every later method fetches it from there. InitView(string) loads
 * that component by code and opens the dialog only when a record is found. InitialLoad then fills
 * the two edit boxes. OnClickCloneSave validates the input, clones under the trimmed new code,
 * reloads the clone and closes the dialog, or shows a localized duplicate-code message beside the
 * new-code box.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core.Data;


namespace Welririx.Billing
{
    public class ManageBudgetBillingPlanSetupCloneApplet : ChildVisualApplet
    {
        public struct ResultCodesApplet
        {
            public const long FAILOperation = 1;
            public static long ComponentIsNull;
        }

        /// <summary>
        /// Key under which the setup component is stored in and fetched from CompList.
        /// </summary>
        public const string BudgetBillingPlanSetup =
            "BudgetBillingPlanSetup";

        public const string BudgetBillingPlanSetups =
            "BudgetBillingPlanSetupCollection";
        private const string BudgetBillingPlanSetupMoniker =
            "Welririx.Billing.BudgetBillingPlanSetup";
        private const string BudgetBillingPlanSetupsMoniker =
            "Welririx..Billing.BudgetBillingPlanSetupCollection";
        private const string ManageBudgetBillingPlanSetupClonePage =
            "ManageBudgetBillingPlanSetupClone.aspx";
        /// <summary>
        /// Raw control IDs, always passed through GetDecoratedName before they are used in page
        /// commands or value lookups.
        /// </summary>
        private const string NewSetupCodeEditBox = "ebNewSetupCode";
        private const string CloneSetupCodeEditBox = "ebCloneSetupCode";

        protected override string PageUrl
        {
            get
            {
                return PagePath + "/" + ManageBudgetBillingPlanSetupClonePage;
            }
        }

        public ManageBudgetBillingPlanSetupCloneApplet()
        {
        }

        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                IBudgetBillingPlanSetup budgetBillingPlanSetup = ServerApplication.NewComponent<IBudgetBillingPlanSetup>();
                CompList.Add(budgetBillingPlanSetup, BudgetBillingPlanSetup);
         }


            return result;
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
        }

        public override Result InitView()
        {
            Result result = Result.Success;

            result += base.InitView();

            return result;
        }

        /// <summary>
        /// Sets the code on the shared component and loads that record. The modal opens only when
        /// the load succeeds and finds data, so an unknown code returns without any dialog.
        /// </summary>
        public Result InitView(string setupCode)
        {
            Result result = Result.Success;

            IBudgetBillingPlanSetup budgetBillingPlanSetup =
                        CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
            budgetBillingPlanSetup.Code = setupCode;


            result += budgetBillingPlanSetup.LoadByKey();
            if (result.IsSuccess && !(result.IsNoDataFound))
            {
                result += OpenModalWindow(PageUrl, 450, 196, "Clone Budget Billing Plan Setup");
            }


            return result;
        }
        
        protected override Result InitialLoad()
        {
            Result result = base.InitialLoad();
            IBudgetBillingPlanSetup budgetBillingPlanSetup =
                        CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
            // The new-code box is preset to a single space, and the clone-code box shows the code
            // loaded by InitView(string).
            result += Page.AddCommand(new CmdSetControlAttribute(
                        GetDecoratedName(NewSetupCodeEditBox), "TextValue", " "));
            result += Page.AddCommand(new CmdSetControlAttribute(
            GetDecoratedName(CloneSetupCodeEditBox), "TextValue", budgetBillingPlanSetup.Code));
        return result;
        }
            public Result OnClickCloneSave()
        {
            Result result = Result.Success;
            if (ValidatePageControls())
            {
                IBudgetBillingPlanSetup budgetBillingPlanSetup =
                        CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
                // The entered code is trimmed, so " ABC " clones as "ABC" and the reload below
                // searches for the same trimmed value.
                string newSetupCode = (GetControlValue(GetDecoratedName(NewSetupCodeEditBox)).ToString()).Trim();
                result += budgetBillingPlanSetup.CreateClonedSetup(newSetupCode);
                if (result.IsSuccess)
                {
                    // Reloads the component by an equality match on the new code, so it holds the
                    // clone rather than the source. The clone's code is then passed with "Refresh"
                    // when the dialog closes.
                    DBOperativeCollection selectCollection = new DBOperativeCollection();
                    selectCollection.Add(new IDOperativeByCommonID("Billing", "BudgetBillingPlanSetup.Code", ComparisonOperator.EQ,
                                                                    newSetupCode));
                    result += budgetBillingPlanSetup.Load(selectCollection);
                    result += CloseModalView(true, "Refresh", budgetBillingPlanSetup.Code);
                }
                else if (result.Code == 6011) //Duplicate Plan code error code
                {
                    string resultMessage = NullDefault.StringDefault;
                    string localMessage = NullDefault.StringDefault;
                    resultMessage = "ERRORPlanCodeDuplicate";
                    result += ServerApplication.Strings.LoadLocalString(ref localMessage, this, resultMessage);

                    // Prefixes the localized text with the entered code and a space. For example,
                    // "ABC" gives "ABC " followed by the message loaded for
                    // ERRORPlanCodeDuplicate.
                    string newResultMessage = Converter.CastToString(GetControlValueContaining(GetDecoratedName(NewSetupCodeEditBox))).Trim() + (" ");
                    localMessage = localMessage.Insert(0, newResultMessage);
                    // Assigns rather than adds, so the caller receives DisplayMessage's result in
                    // place of the failed clone result.
                    result = DisplayMessage(localMessage, resultMessage, GetDecoratedName(NewSetupCodeEditBox));

                }
            }
            return result;
        }


        /// <summary>
        /// Uses the given message when it is non-null and non-empty; otherwise it loads the local
        /// string for messageID. The validation message is attached only when controlID is non-null
        /// and differs from NullDefault.StringDefault, so with no control ID nothing is displayed.
        /// </summary>
        private Result DisplayMessage(string message, string messageID, string controlID)
        {
            Result result = Result.Success;

            string localMessage = NullDefault.StringDefault;
            if (message != null)
            {
                localMessage = message;
            }

            if (localMessage.Length <= 0)
            {
                result += ServerApplication.Strings.LoadLocalString(ref localMessage, this, messageID);
            }

            string aControlID =
                NullDefault.StringDefault;
            if (controlID != null)
            {
                aControlID = controlID;
            }

            if (aControlID != NullDefault.StringDefault)
            {
                result += Page.AddCommand(new CmdSetValidationMsg(aControlID, localMessage));
            }

            return result;
        }
    }
}
