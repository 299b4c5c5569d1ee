/*
 * Manages budget billing plan setups. A tree lists the setups by code, and a swappable pane shows
 * either a blank control or an information control bound to one shared IBudgetBillingPlanSetup
 * component, which is kept in CompList under the key BudgetBillingPlanSetup. SetDefaultValues
 * registers that component and InitialLoad builds the tree nodes and their context menus. Node
 * clicks and the create, clone and delete handlers then load, clear or save the shared component
 * and re-render the tree and the pane. The "Action" state value (Create or Modify) decides whether
 * Save adds or updates, and CurrentSwapPage tells SetPageControls whether the information pane is
 * showing. Checkbox handlers switch the enabled and Required attributes of their edit boxes and
 * reset the matching component field when unchecked, and save failures are mapped by result code
 * to messages placed beside the offending control.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Correspondence;

using CheckBox = Welririx.UI.Web.Controls.CheckBox;
using RadioButton = Welririx.UI.Web.Controls.RadioButton;

namespace Welririx.Billing
{
	/// <summary>
	/// Required because of the structure of ManageBudgetBillingPlanSetupApplet.ascx
	/// </summary>
	public class ManageBudgetBillingPlanSetupApplet : VisualApplet
	{
		//***************************************************************
		//* Result Codes
		//***************************************************************
		public struct ResultCodesApplet
		{
			/// <summary>
			/// Codes for Results this applet raises itself. FAILOperation marks failed formula
			/// validation and failures inside SetPageControls and DisableSetupPane.
			/// </summary>
			public const long FAILOperation = 1L;
			public const long NOTFOUNDControl = 3L;
			/// <summary>
			/// Reported when OnClickSetupUseDefaultColors catches an exception, and when
			/// OnSelectSetupClone finds no tree selection state.
			/// </summary>
			public static long ComponentIsNull = 0L;
			/// <summary>
			/// Reported by OnClickSetupNode and OnConfirmSetupDelete when the tree returns no
			/// TreeSelectionState.
			/// </summary>
			public static long TreeStateIsNull = 2L;
		}

		#region Class Constants


		#region Access IDs
		//
		//	Access IDs used in this Applet.
		//
		//----- This Applet is will use by Access Rights table
		//------------Create
		private const int AccIdCreate  = 42672;  //--Create
		//------------Modify
		private const int AccIdModify = 42673;	 //--Modify
		//------------Delete
		private const int AccIdDelete = 42674;	 //--Delete
		//------------Inquire
		private const int AccIdInquire = 42671;  //--View/Inquire
		#endregion Access IDs


		#region Applet Constants
		/// <summary>
		/// Child applet opened by both formula popup handlers. Its close callback,
		/// OnFormulaPopupClose, receives the chosen formula key and name.
		/// </summary>
		private const string FormulaPopupApplet			= "Welririx.EventMaintenance.FormulaPopupApplet";
		private const string FormulaPopup = "FORMULAPopup";
		/// <summary>
		/// Event names passed both to the formula popup and to AppletUtilities.ValidateFormula.
		/// Each one selects which formula slot of the setup is being edited.
		/// </summary>
		private const string EnrollmentEligibilityEventName = "EnrollmentEligibilityFormula";
		private const string	BudgetedAmountEventName = "BudgetedAmountFormula";
		/// <summary>
		/// Child applet that clones a setup. It receives the selected node id, and its close
		/// callback is OnSelectSetupClonePopupClose.
		/// </summary>
		private const string ManageBudgetBillingPlanSetupCloneApplet  = "Welririx.Billing.ManageBudgetBillingPlanSetupCloneApplet";
		/// <summary>
		/// Lookup applet opened from either removal notice edit box.
		/// OnClickCorrespondenceProcessSetupClosed takes the key it returns.
		/// </summary>
		private const string CorrespondenceSetupApplet             = "Welririx.Core.Correspondence.CorrespondenceSetupLookupApplet";

		//------------Budget Plan Setup
		/// <summary>
		/// BudgetBillingPlanSetup - this IBudgetBillingPlanSetup Component
		/// </summary> 
		public const string BudgetBillingPlanSetup				= "BudgetBillingPlanSetup";
		/// <summary>
		/// BudgetBillingPlanSetups - this IBudgetBillingPlanSetupCollection Collection
		/// </summary>
		public const string BudgetBillingPlanSetups			= "BudgetBillingPlanSetupCollection";
		
		//--Moniker Constants
		private const string BudgetBillingPlanSetupPMoniker  = "Welririx.Billing.BudgetBillingPlanSetup";
		private const string BudgetBillingPlanSetupsMoniker = "Welririx.Billing.BudgetBillingPlanSetupCollection";
		/// <summary>
		/// Moniker handed to the formula popup. The typed-name validation in the formula change
		/// handlers passes BudgetBillingPlanSetupPMoniker instead.
		/// </summary>
		private const string BudgetBillingPlanMoniker = "Welririx.Billing.BudgetBillingPlan";

		//------------Animation
		private const string ManageBudgetBillingPlanSetupPage = "ManageBudgetBillingPlanSetup.aspx";
		/// <summary>
		/// The two user controls swapped into the "uccInformation" container. The swap helpers
		/// record which one is current in CurrentSwapPage, and SetPageControls only fills controls
		/// while the information control is shown.
		/// </summary>
		private const string ManageBudgetBillingPlanSetupInformationPage = "ManageBudgetBillingPlanSetupInformation.ascx";
		private const string ManageBudgetBillingPlanSetupBlankPage = "ManageBudgetBillingPlanSetupBlank.ascx";

		//------------Control Definitions
		private const string TreeName							    = "trPlanSetups";
		/// <summary>
		/// Id of the tree root. Clicking it enters create mode, and AddContextMenu gives it only
		/// the create command; every other node's id is a setup Code.
		/// </summary>
		private const string NodeSetupsRoot						  = "Root";
		/// <summary>
		/// Save button id, shown, hidden, enabled or disabled through internal button commands
		/// depending on access rights and on whether a setup is loaded.
		/// </summary>
		private const string SaveButton							    = "btnSave";
		
		/// <summary>
		/// Disabled for existing records in SetPageControls, focused when creating, and the target
		/// of the code blank and duplicate messages in OutputErrorMessage.
		/// </summary>
		private const string PlanCodeEditBox					  	= "ebCode";
		private const string EffectiveDateEditBox				  = "ebEffectiveDate";
		private const string ExpireDateEditBox					  = "ebExpireDate";

		//-- Delinquency
		private const string DelinquencyEligibleCheckBox  = "cbDelinquencyEligible";
		/// <summary>
		/// Each delinquency checkbox drives its edit box through its selection-change handler.
		/// SetPageControls re-derives the checkbox from a nonzero component value, because the
		/// component holds no separate flag.
		/// </summary>
		private const string PastDueCheckBox						  = "cbPastDue";
		private const string PastDueAmountEditBox				  = "ebPastDueAmount";
		private const string CreditRatingCheckBox				  = "cbCreditRating";
		private const string CreditRatingEditBox				  = "ebCreditRating";
		private const string BillHistoryCheckBox				  = "cbBillHistory";
		private const string BillHistoryEditBox					  = "ebBillHistory";

		//-- Enrollment
		private const string EnrollmentEligibilityFormulaCheckBox = "cbEnrollmentEligibilityFormula";
		/// <summary>
		/// OnFormulaPopupClose and the correspondence handlers compare VContext.SourceID with the
		/// decorated names of these boxes to learn which field opened the popup.
		/// </summary>
		private const string EnrollmentEligibilityFormulaEditBox  =	"ebEnrollmentEligibilityFormula";
		private const string AllowOverrideCheckBox				  = "cbAllowOverride";
		/// <summary>
		/// Enrollment window boxes. ValidatePlanStartFromToDates parses them into the component,
		/// and SetPageControls writes them back as month/day text.
		/// </summary>
		private const string StartOnFromDateEditBox				  = "ebStartOnFromDate";
		private const string StartToDateEditBox					  = "ebStartToDate";

		//-- Calculation
		private const string NumberOfBillsToSumEditBox			  = "ebNumberOfBillsToSum"; 
		/// <summary>
		/// These two boxes become Required once any calculation field is above its default (see
		/// OnCalculationFieldsChange).
		/// </summary>
		private const string DivisorEditBox						  = "ebDivisor";
		private const string PercentageToIncreaseEditBox		  = "ebPercentageToIncrease";
		private const string BudgetedAmountFormulaEditBox		  = "ebBudgetedAmountFormula";
		private const string UponSettlementCheckBox				  = "cbUponSettlement";
		private const string RecalculationFrequencyCheckBox		  = "cbRecalculationFrequency";
		private const string RecalculationFrequencyEditBox		  = "ebRecalculationFrequency";

		//-- Settlement
		private const string SettledOnLastBillRadioButton		  = "rbSettledOnLastBill";
		/// <summary>
		/// The radio button and its period box are kept in step with IsSettledOnLastBill by
		/// OnSettlementOptionChange.
		/// </summary>
		private const string VarianceDistributionPeriodRadioButton = "rbVarianceDistributionPeriod";
		private const string VarianceDistributionPeriodEditBox	  = "ebVarianceDistributionPeriod";
		/// <summary>
		/// The variance threshold boxes are referenced here only as targets for the validation
		/// messages in OutputErrorMessage.
		/// </summary>
		private const string HighestVarianceEditBox				  = "ebHighestVariance";
		private const string HigherVarianceEditBox				  = "ebHigherVariance";
		private const string HighVarianceEditBox				  = "ebHighVariance";
		private const string LowVarianceEditBox					  = "ebLowVariance";
		private const string LowerVarianceEditBox				  = "ebLowerVariance";
		private const string LowestVarianceEditBox				  = "ebLowestVariance";

		//-- Removal Warning Notice
		private const string RemovalWarningNoticeEditBox		  = "ebRemovalWarningNotice";

		//-- Removal Notice
		private const string RemovalNoticeEditBox				  = "ebRemovalNotice";

		/// <summary>
		/// Text template hidden by DisableSetupPane when the user may only view the setup.
		/// </summary>
		private const string TTDefaultColors					  = "ttDefaultColors";

		#endregion Applet Constants


		#region Misc. Constants
		//------------State Or Session State Variable Names
		private const string ActionStateValue					  = "Action";

		//------------State Or Session State Constants
		private const string ActionCreate						  = "Create";
		/// <summary>
		/// Values of the "Action" state entry. Create makes Save call AddSetup and Modify makes it
		/// call UpdateSetup; RenderSetupPane sets Modify whenever a setup loads.
		/// </summary>
		private const string ActionModify						  = "Modify";


		#endregion State Or Session State Constants

		#endregion Class Constants


		#region Properties

		#region State Or Session State Variable

		/// <summary>
		/// State key for CurrentSwapPage, cleared in CleanUpStateSettings so a reopened applet does
		/// not keep a stale pane name.
		/// </summary>
		private const string ID_CurrentSwapPage					  = "CurrentSwapPage";
		protected string CurrentSwapPage
		{
			// Read from applet state. It holds nothing until InitView or one of the swap helpers
			// stores a pane name.
			get { return base.GetStateValue<string>(ID_CurrentSwapPage); }
			set { SaveStateValue(ID_CurrentSwapPage, value); }
		}//CurrentSwapPage
		#endregion State Or Session State Variable

		#region Applet Deployment File Path
		/// <summary>
		/// Url path that is used by the Core framework to find the location of
		/// the applet's .aspx deployment pages
		/// </summary>
		protected override string PageUrl
		{
			// PagePath plus the .aspx name, so the deployment folder comes from the base class.
			get	{ return PagePath + "/" + ManageBudgetBillingPlanSetupPage; }
		}
		#endregion Applet Deployment File Path

		#endregion Properties


		#region Event Handlers


		#region On Applet Construction 

		/// <summary>
		/// Contructor
		/// Place any custom initialization code here
		/// </summary>
		public ManageBudgetBillingPlanSetupApplet()
		{
		}

		//--On Restore InitView
		/// <summary>
		/// Setup the Applet with Component Definition for program working.
		/// This is the first step to set up all Component Definition
		/// This runs before the InitialLoad
		/// </summary>
		/// <returns></returns>
		protected override Result SetDefaultValues()
		{
			Result res = Result.Success;

			// Base defaults run first, and the setup component is registered only if they succeed.
			res += base.SetDefaultValues();
			PageValidationMode = PageValidationMode.Dynamic;

			if (res.IsSuccess)
			{
				// A new empty component is registered once under BudgetBillingPlanSetup. The
				// handlers here fetch this same instance, so it is reused for whichever setup is
				// selected or being created.
				IBudgetBillingPlanSetup setup = ServerApplication.NewComponent<IBudgetBillingPlanSetup>();
				base.CompList.Add(setup, BudgetBillingPlanSetup);
			}// if result.IsSuccess

			return res;
		}// SetDefaultValues

		protected override void CleanUpStateSettings()
		{
			// Action and CurrentSwapPage are cleared after the base cleanup so the next opening
			// starts in neither create nor modify mode and with no remembered pane.
			base.CleanUpStateSettings();

			//--Make sure Action was cleared.
			ClearStateValue(ActionStateValue);

			ClearStateValue(ID_CurrentSwapPage);
		}// CleanUpStateSettings

		/// <summary>
		/// Opens the View of the applet in its initial state
		/// </summary>
		/// <returns></returns>
		public override Result InitView()
		{
			Result res = Result.Success;

			// The information page is recorded as current before the view is set, matching the
			// control the .aspx first shows.
			SaveStateValue(ID_CurrentSwapPage, ManageBudgetBillingPlanSetupInformationPage);
			res += SetViewPage(this.PageUrl);	

			return res;
		}// InitView

		#endregion On Applet Construction 

		//***************************************************************
		//* Initial Page State
		//***************************************************************
		#region Initial Load Operation(s)
		protected override Result InitialLoad()
		{
			Result res = Result.Success;

			res += base.InitialLoad();

			if (res.IsSuccess)
			{//--Load and set Page Title
				// The tab title comes from the localized "Title" string; a load failure stops the
				// button and tree setup below.
				string pageTitle = NullDefault.StringDefault;
				res += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref pageTitle, this, "Title");
				res += base.SetViewTabTitle(pageTitle);
			}// if result.IsSuccess
			
			// Save starts disabled and is enabled only when a setup node is clicked or a create
			// begins.
			if (res.IsSuccess)
			{
				// Initially disable Save Button
				res += Page.AddCommand(new CmdSetInternalButtonDisabled(SaveButton, true));

				// if no ACL3 Access of Create, No Creation is allowed.
				if (!CurrentUser.HasAccess(AccIdCreate) && (!CurrentUser.HasAccess(AccIdModify)))
				{
					// Users with neither Create nor Modify access never see Save. Users with only
					// one of the two still see it, disabled until a setup is chosen.
					res += Page.AddCommand(new CmdSetInternalButtonVisible(SaveButton, false));
				}// if ! HasAccess - Create

				//--Set the Tree Data - No Highlighting Set.
				res += RenderSetupNodes();

				if (res.IsSuccess)
				{
					//--Set the Tree Context Menu - Root
					res += AddContextMenu(NodeSetupsRoot);
				}// IF result.IsSuccess
			}// if result.IsSuccess

			return res;
		}// InitialLoad

		protected override Result InitialLoad(string controlId)
		{
			Result res = Result.Success;

			// The shared component registered in SetDefaultValues; its Code is the id of the node
			// to re-select.
			IBudgetBillingPlanSetup setup = (IBudgetBillingPlanSetup) CompList.GetByID(BudgetBillingPlanSetup);

			if (res.IsSuccess)
			{//-- Re-Select the Tree Node and its Context Information 
				TreeSelectionState state = new TreeSelectionState();

				// In Modify mode the tree is told to select the node whose id is setup.Code, so
				// the highlight matches the loaded setup. In Create mode the component is cleared
				// and the default colors are applied instead. With no Action an empty selection is
				// written, so no node is highlighted.
				if (GetStateValue(ActionStateValue) != null)
				{
					if (Converter.CastToString(GetStateValue(ActionStateValue)) != ActionCreate)
					{//-- Force to select the current setup
						state.SelectedNodeIds.Add(Converter.CastToString(setup.Code));
					}
					else
					{
						res += setup.Clear();

						//--Set Default Colors
						res += OnClickSetupUseDefaultColors();
					}
				}// if Action.ActionEdit

				// The selection state is written on every successful path, including the empty one
				// that leaves no node selected.
				res += SetControlValue(GetDecoratedName(TreeName), state);
			}// if result.IsSuccess

			return res;
		}// InitialLoad
		#endregion Page Load Operation(s)


		#region Budgeted Amount Changes

		/// <summary>
		/// Reads IsSettledOnLastBill from the component, which is already bound from the radio
		/// buttons, and sets the variance radio's checked state, the box's enabled state and its
		/// Required flag to the opposite. Example: settled on last bill is true, so all three
		/// become false.
		/// </summary>
		public Result OnSettlementOptionChange()
		{
			Result res = Result.Success;

			IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(VarianceDistributionPeriodRadioButton), "checked", !plan.IsSettledOnLastBill));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(VarianceDistributionPeriodEditBox), "enabled", !plan.IsSettledOnLastBill));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(VarianceDistributionPeriodEditBox), "Required", !plan.IsSettledOnLastBill));

			if (plan.IsSettledOnLastBill)
			{
				// A zero period keeps a stale distribution value from being saved alongside
				// settle-on-last-bill.
				plan.VarianceDistributionPeriod = 0;//It is either settle on last period or settle with variances historically. Both can not be true.
			}// if plan.IsSettledOnLastBill

			return res;
		}

		/// <summary>
		/// The checkbox value is cast straight to bool. The edit box's enabled and Required flags
		/// follow it, and unchecking resets RecalculationFrequency to 0 so a hidden value is not
		/// saved.
		/// </summary>
		public Result OnRecalculationFrequencySelectionChange()
		{
			Result res = Result.Success;

			bool hasRecalculationFrequency = NullDefault.BoolDefault;

			hasRecalculationFrequency = (bool)GetControlValueContaining(GetDecoratedName(RecalculationFrequencyCheckBox));

			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(RecalculationFrequencyEditBox), "enabled", hasRecalculationFrequency));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(RecalculationFrequencyEditBox), "Required", hasRecalculationFrequency));

			IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			if (!hasRecalculationFrequency)//If there is no recalculation anymore.
			{
				plan.RecalculationFrequency = 0;
			}

			return res;
		}
		/// <summary>
		/// Opens the formula popup for the budgeted amount formula. Only the event name differs
		/// from the enrollment eligibility handler, and the title is the localized FORMULAPopup
		/// string.
		/// </summary>
		public Result OnBudgetedAmountFormulaPopup()
		{
			Result res = Result.Success;

			res += CallChildApplet(FormulaPopupApplet, new EventDelegate(OnFormulaPopupClose), new object[] { true, BudgetBillingPlanMoniker, BudgetedAmountEventName, -1, ServerApplication.Strings.LoadLocalString(FormulaPopup, this), 0, 0, 0 });

			return res;
		}//OnBudgetedAmountFormulaPopup

		public Result OnEnrollmentEligibilityFormulaPopup()
		{
			Result res = Result.Success;

			res += CallChildApplet(FormulaPopupApplet, new EventDelegate(OnFormulaPopupClose), new object[] { true, BudgetBillingPlanMoniker, EnrollmentEligibilityEventName, -1, ServerApplication.Strings.LoadLocalString(FormulaPopup, this), 0, 0, 0 });

			return res;
		}//OnEnrollmentEligibilityFormulaPopup

		/// <summary>
		/// Acts only when exactly two values come back: the formula key, then its display name. Any
		/// other shape is ignored and success is returned. The target formula is chosen by
		/// VContext.SourceID, the control that opened the popup.
		/// </summary>
		public Result OnFormulaPopupClose(params object[] p_objFormulaGridState)
		{
			Result res = Result.Success;
			if (p_objFormulaGridState != null && p_objFormulaGridState.Length == 2)
			{
				int formulaKey = Converter.CastToInt(p_objFormulaGridState[0]);
				string formulaName = Converter.CastToString(p_objFormulaGridState[1]);

				IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
				if (VContext.SourceID.Equals(GetDecoratedName(EnrollmentEligibilityFormulaEditBox)))
				{
					plan.EnrollmentEligibilityFormula.HandlerKey = formulaKey;
					// Only the key is stored on the component, while the name is written straight
					// into the edit box the popup came from.
					res += SetControlValue(VContext.SourceID, formulaName);
				}
				else if (VContext.SourceID.Equals(GetDecoratedName(BudgetedAmountFormulaEditBox)))
				{
					plan.BudgetedAmountFormula.HandlerKey = formulaKey;
					res += SetControlValue(VContext.SourceID, formulaName);
				}
			}
			return res;
		}

		/// <summary>
		/// Resolves the formula name the user typed into the edit box. A blank or whitespace-only
		/// name clears the formula. Otherwise ValidateFormula looks up the key and canonical name,
		/// and both are stored only when the key is above 1; a key of 1 or less leaves the typed
		/// name and the old key in place.
		/// </summary>
		public Result OnBudgetedAmountFormulaChange()
		{
			Result res = Result.Success;

			IBudgetBillingPlanSetup plan = CompList.GetById<IBudgetBillingPlanSetup>(BudgetBillingPlanSetup);

			if (plan.BudgetedAmountFormula.HandlerDisplayName.Trim().Length > 0)
			{
				int formulaKey = NullDefault.IntDefault;
				string formulaDisplayName = NullDefault.StringDefault;

				AppletUtilities util = new AppletUtilities();

				res += util.ValidateFormula(CurrentUser, BudgetBillingPlanSetupPMoniker, BudgetedAmountEventName, plan.BudgetedAmountFormula.HandlerDisplayName, out formulaKey, out formulaDisplayName);
				if (res.IsSuccess)
				{
					if (formulaKey > 1)
					{
						plan.BudgetedAmountFormula.HandlerKey = formulaKey;
						plan.BudgetedAmountFormula.HandlerDisplayName = formulaDisplayName;
					}
				}
				else
				{
					// A failed validation appends a FAILOperation error to the failure result that
					// ValidateFormula already returned.
					res += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, "Error when validating formula in OnBudgetedAmountFormulaChange");
				}
			}
			else
			{
				res += plan.BudgetedAmountFormula.Clear();
			}

			return res;
		}

		/// <summary>
		/// Same flow as OnBudgetedAmountFormulaChange, but for the enrollment eligibility formula
		/// and its event name.
		/// </summary>
		public Result OnEnrollmentEligibilityFormulaChange()
		{
			Result res = Result.Success;

			IBudgetBillingPlanSetup plan = CompList.GetById<IBudgetBillingPlanSetup>(BudgetBillingPlanSetup);

			if (plan.EnrollmentEligibilityFormula.HandlerDisplayName.Trim().Length > 0)
			{
				int formulaKey = NullDefault.IntDefault;
				string formulaDisplayName = NullDefault.StringDefault;

				AppletUtilities util = new AppletUtilities();

				res += util.ValidateFormula(CurrentUser, BudgetBillingPlanSetupPMoniker, EnrollmentEligibilityEventName, plan.EnrollmentEligibilityFormula.HandlerDisplayName, out formulaKey, out formulaDisplayName);
				if (res.IsSuccess)
				{
					if (formulaKey > 1)
					{
						plan.EnrollmentEligibilityFormula.HandlerKey = formulaKey;
						plan.EnrollmentEligibilityFormula.HandlerDisplayName = formulaDisplayName;
					}
				}
				else
				{
					res += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, "Error when validating formula in OnEnrollmentEligibilityFormulaChange");
				}
			}
			else
			{
				res += plan.EnrollmentEligibilityFormula.Clear();
			}

			return res;
		}

		/// <summary>
		/// When any of bills to sum, divisor or percentage to increase is above its NullDefault
		/// value, bills to sum and divisor become Required. When all three equal the default,
		/// neither is Required. Any other mix, such as a value below the default, leaves both flags
		/// as they were. Example: NumberOfBillsToSum 12 with the others at default makes both
		/// Required.
		/// </summary>
		public Result OnCalculationFieldsChange()
		{
			Result res = Result.Success;

			IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			if (plan.NumberOfBillsToSum > NullDefault.IntDefault
				||  plan.Divisor > NullDefault.IntDefault
				||  plan.PercentageToIncrease > NullDefault.DecimalDefault)
			{
				res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(NumberOfBillsToSumEditBox), "Required", true));
				res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(DivisorEditBox), "Required", true));
			}// if Bills To Sum or Percentage To Increase
			else if (plan.NumberOfBillsToSum == NullDefault.IntDefault
				&&  plan.Divisor == NullDefault.IntDefault
				&&  plan.PercentageToIncrease == NullDefault.DecimalDefault)
			{
				res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(NumberOfBillsToSumEditBox), "Required", false));
				res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(DivisorEditBox), "Required", false));
			}

			return res;
		}

		#endregion Budgeted Amount Changes


		#region Eligibility Changes


		/// <summary>
		/// Besides enabled and Required, the box's ShowPopupWhenDisabled follows the checkbox.
		/// Unchecking clears the formula's key and name through Clear.
		/// </summary>
		public Result OnEnrollmentEligibilityFormulaSelectionChange()
		{
			Result res = Result.Success;

			bool hasEnrollmentEligibilityFormula = NullDefault.BoolDefault;

			hasEnrollmentEligibilityFormula = (bool)GetControlValueContaining(GetDecoratedName(EnrollmentEligibilityFormulaCheckBox));

			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(EnrollmentEligibilityFormulaEditBox), "ShowPopupWhenDisabled", hasEnrollmentEligibilityFormula));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(EnrollmentEligibilityFormulaEditBox), "enabled", hasEnrollmentEligibilityFormula));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(EnrollmentEligibilityFormulaEditBox), "Required", hasEnrollmentEligibilityFormula));

			IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			if (!hasEnrollmentEligibilityFormula)//If there is no eligibility formula anymore.
			{
				res += plan.EnrollmentEligibilityFormula.Clear();
			}

			return res;
		}

		/// <summary>
		/// The bill history box follows its checkbox, and unchecking zeroes
		/// NumberOfMonthsBillHistory. SetPageControls later treats zero as unchecked.
		/// </summary>
		public Result OnBillHistorySelectionChange()
		{
			Result res = Result.Success;

			bool hasBillHistory = NullDefault.BoolDefault;

			hasBillHistory = (bool)GetControlValueContaining(GetDecoratedName(BillHistoryCheckBox));
			
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(BillHistoryEditBox), "enabled", hasBillHistory));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(BillHistoryEditBox), "Required", hasBillHistory));

			IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			if (!hasBillHistory)//If there is no bill history check anymore.
			{
				plan.NumberOfMonthsBillHistory = 0;
			}

			return res;
		}

		/// <summary>
		/// The credit rating box follows its checkbox, and unchecking resets MinimumCreditRating to
		/// the int default so SetPageControls shows it unchecked on reload.
		/// </summary>
		public Result OnCreditRatingSelectionChange()
		{
			Result res = Result.Success;

			bool hasCreditRating = NullDefault.BoolDefault;

			hasCreditRating = (bool)GetControlValueContaining(GetDecoratedName(CreditRatingCheckBox));
			
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(CreditRatingEditBox), "enabled", hasCreditRating));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(CreditRatingEditBox), "Required", hasCreditRating));

			IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
			if (!hasCreditRating)//If there is no credit rating check anymore.
			{
				plan.MinimumCreditRating = NullDefault.IntDefault;
			}

			return res;
		}

		/// <summary>
		/// The past due amount box follows its checkbox, and unchecking resets MaximumPastDueAmount
		/// to the decimal default.
		/// </summary>
		public Result OnPastDueAmountSelectionChange()
		{
			Result res = Result.Success;

			bool hasPastDue = NullDefault.BoolDefault;

			hasPastDue = (bool)GetControlValueContaining(GetDecoratedName(PastDueCheckBox));
			
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(PastDueAmountEditBox), "enabled", hasPastDue));
			res += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(PastDueAmountEditBox), "Required", hasPastDue));

			IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
			if (!hasPastDue)//If there is no past due check anymore.
			{
				plan.MaximumPastDueAmount = NullDefault.DecimalDefault;
			}

			return res;
		}

		#endregion Eligibility Changes


		/// <summary>
		/// Both enrollment dates are reset to the DateTime default before parsing, so an empty box
		/// clears the stored date. Each box is parsed on its own with DateTime.TryParse, so both
		/// can report an error on one save. Unparsable text sets validDates to false and posts a
		/// validation message beside that box, and the date stays at the default.
		/// </summary>
		private Result ValidatePlanStartFromToDates(IBudgetBillingPlanSetup setup, out bool validDates)
		{
			Result res = Result.Success;

			validDates = true;

			//start on from date
			setup.EnrollmentFromDate = NullDefault.DateTimeDefault;
			object fromObj = GetControlValueContaining(StartOnFromDateEditBox);
			if (fromObj != null)
			{
				string strDate = Converter.CastToString(fromObj);
				if (!string.IsNullOrWhiteSpace(strDate))
				{
					DateTime dt;
					if (!DateTime.TryParse(strDate, out dt))
					{
						validDates = false;
						string str = NullDefault.StringDefault;
						// The message id is given so DisplayMessage can load localized text when
						// no message text is passed. The decorated control name places the message
						// beside the box.
						res += DisplayMessage(str, "EnrollmentStartDateInvalid", GetDecoratedName(StartOnFromDateEditBox));
					}
					else
					{
						setup.EnrollmentFromDate = dt;
					}
				}
			}

			//start to date
			setup.EnrollmentToDate = NullDefault.DateTimeDefault;
			object toObj = GetControlValueContaining(StartToDateEditBox);
			if (toObj != null)
			{
				string strDate = Converter.CastToString(toObj);
				if (!string.IsNullOrWhiteSpace(strDate))
				{
					DateTime dt;
					if (!DateTime.TryParse(strDate, out dt))
					{
						validDates = false;
						string str = NullDefault.StringDefault;
						res += DisplayMessage(str, "EnrollmentStartToDateInvalid", GetDecoratedName(StartToDateEditBox));
					}
					else
					{
						setup.EnrollmentToDate = dt;
					}
				}
			}

			return res;
		}
		#region Treeview Navigation Event Handlers

		/// <summary>
		/// Uses ActionNodeId, the node acted on. A root click enters create mode with Save disabled
		/// and the blank pane shown; the information pane opens only through the create context
		/// command. Any other id is a setup code, which enables Save and loads that setup into the
		/// pane.
		/// </summary>
		public Result OnClickSetupNode()
		{
			Result res = Result.Success;

			TreeSelectionState treeState = GetControlValue(TreeName) as TreeSelectionState;

			if (treeState != null)
			{
				if (treeState.ActionNodeId == NodeSetupsRoot)
				{
					// Add New Plan Setup

					SaveStateValue(ActionStateValue, ActionCreate);
					res += Page.AddCommand(new CmdSetInternalButtonDisabled(SaveButton, true));

					res += SwapBlankSetupPane();
				}
				else
				{
					res += Page.AddCommand(new CmdSetInternalButtonDisabled(SaveButton, false));
					string setupCode = treeState.ActionNodeId;

					res += RenderSetupPane(setupCode);
				}
			}
			else
			{
				//MessageBox --> The TreeState is NULL
				res += new Result(this, ResultCodesApplet.TreeStateIsNull, ResultSeverity.Error, "NULL treeState Tree State in OnClickSetupNode().");

			}// If treeState != NULL.


			return res;
		}// OnClickSetupNode

		/// <summary>
		/// Dates are validated first because that step also writes them into the component; page
		/// controls are validated only if the dates parsed. A failed step leaves the component
		/// unsaved and shows the messages already posted.
		/// </summary>
		public Result OnClickSetupSave()
		{
			Result res = Result.Success;
			IBudgetBillingPlanSetup setup = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			bool validDates = NullDefault.BoolDefault;
			res += ValidatePlanStartFromToDates(setup, out validDates);

			if (res.IsSuccess)
			{
				if (validDates && base.ValidatePageControls())
				{
					string action = Converter.CastToString(GetStateValue(ActionStateValue));

					if (action == ActionCreate)
					{
						//---------------------------------------------
						//--Concat Plan Setup Component for Create  --
						//---------------------------------------------
						res += setup.AddSetup();

						// After AddSetup succeeds, Action switches to Modify so a second Save
						// updates the record instead of adding it again. The tree is then rebuilt
						// and the new code reloaded, which also re-selects the node.
						if (res.IsSuccess && base.ValidatePageControls())
						{
							SaveStateValue(ActionStateValue, ActionModify);

							//Refresh the Tree Data
							res += RenderSetupNodes();

							//Reselect the created node
							res += RenderSetupPane(setup.Code);
						}
					}
					else if (action == ActionModify){
						//------------------------------------------------
						//--Concat Plan Setup Component for Update  --
						//------------------------------------------------
						res += setup.UpdateSetup();
					}

					// On success the applet is marked clean and an info box is shown. On failure
					// OutputErrorMessage turns the result code into a message placed beside the
					// relevant control.
					if (res.IsSuccess)
					{
						this.IsClean = true;
						res += DisplayMessage("SaveSuccess", CmdShowMessageBox.MessageBoxType.Info);

					}//if 
					else
					{
						OutputErrorMessage(ref res);
					}// res.IsSuccess
				}// if base.ValidatePageControls()
			}

			return res;
		
		}// OnClickSetupSave

		/// <summary>
		/// Sets fixed defaults for each of the six variance levels: a background, a text color and
		/// a threshold percentage. The percentages rise from 10, 25 and 50 for the low levels to
		/// 125, 150 and 200 for the high ones. Any exception, such as a missing component, becomes
		/// a ComponentIsNull error rather than propagating.
		/// </summary>
		public Result OnClickSetupUseDefaultColors()
		{
			Result res = Result.Success;

			try
			{
				IBudgetBillingPlanSetup setup = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
				setup.HighBackground = -30584; //'HIP_HIGH
				setup.HighVariancePercentage = 125;
				setup.HighText = -16777215;
				setup.HigherBackground = -65536; //'Red for Higher
				setup.HigherVariancePercentage = 150;
				setup.HigherText = -1;
				setup.HighestBackground = -7864320; //'Maroon for Highest
				setup.HighestVariancePercentage = 200;
				setup.HighestText = -1;
				setup.LowBackground = -7811841; //'Light blue for Low
				setup.LowVariancePercentage = 50;
				setup.LowText = -16777215;
				setup.LowerBackground = -16742145; //'Royal blue for Lower
				setup.LowerVariancePercentage = 25;
				setup.LowerText = -1;
				setup.LowestBackground = -16776961; //'Blue for Lowest
				setup.LowestVariancePercentage = 10;
				setup.LowestText = -1;
			}
			catch (Exception ex)
			{
				//-- unable to get the component from the Component List.
				res += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, ex);
			}// try-catch

			return res;
		}// OnClickSetupUseDefaultColors

		#endregion Treeview Navigation Event Handlers


		/// <summary>
		/// Code to execute when user selects the Clone option from the context menu
		/// of a Plan Setup node in the Nav Tree
		/// </summary>
		/// <returns></returns>
		public Result OnSelectSetupClone()
		{
			// The acted-on node's id, its setup code, is passed to the clone applet. Refreshing
			// happens in OnSelectSetupClonePopupClose.
			Result res = Result.Success;

			// NOTE: Tree State is used as a convenient way to deal with SelectedNodeIds;
			// A new "state" data type can be created if needed
			TreeSelectionState treeState = GetControlValue(TreeName) as TreeSelectionState;

			if (treeState != null)
			{
				// Add key to selected node id
				string mKey = treeState.ActionNodeId;

				// Call Child Applet to get the new cloned Setup Code, and refresh the parent data when return
				res += CallChildApplet(ManageBudgetBillingPlanSetupCloneApplet, new EventDelegate(OnSelectSetupClonePopupClose), mKey);

			}
			else
			{
				res += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "NULL Tree Selection State in OnSelectSetupClone().");
		
			}// If treeState != NULL.

			return res;
		}// OnSelectSetupClone

		// Clone Popup Close
		public Result OnSelectSetupClonePopupClose(params object[] arrInfo)
		{
			// Expects at least two values: the word "Refresh" and the new setup's code. The tree
			// is rebuilt and the clone is loaded into the pane, which also puts the applet in
			// Modify mode. Other replies change nothing.
			Result res = Result.Success;

			if ((arrInfo != null) && (arrInfo.Length >= 2))
			{
				if (arrInfo.Length > 0)
				{
					if (Converter.CastToString(arrInfo[0]).Equals("Refresh"))
					{
						string cloneKey = Converter.CastToString(arrInfo[1]);

						//Refresh the Tree Data
						res += RenderSetupNodes();

						//Reselect the created node
						res += RenderSetupPane(Converter.CastToString(arrInfo[1]));
					}
				}// if ArrInfo.Length > 0
			}//if ArrInfo is not Null

			return res;
		}// OnSelectSetupClonePopupClose

		public Result OnSelectSetupCreateSetup()
		{
			// The shared component receives default colors only. Its other fields keep whatever
			// they held, and InitialLoad(controlId) clears them when Action is Create.
			Result res = Result.Success;

			//Reset Setup Component
			IBudgetBillingPlanSetup setup = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			//--Set Default Colors
			res += OnClickSetupUseDefaultColors();

			//Switch the VIEW page to display the creation information.
			SaveStateValue(ActionStateValue, ActionCreate);
			// Action is set to Create before the swap, so SetPageControls and Save treat the pane
			// as a new record.
			res += SwapSetupPane();

			//Set focus to first Code field on new Pane.
			res += Page.AddCommand(new CmdSetFocus(GetDecoratedName(PlanCodeEditBox)));

			// Save is shown and enabled explicitly, because an earlier read-only setup may have
			// hidden it.
			res += Page.AddCommand(new CmdSetInternalButtonDisabled(SaveButton, false));
			res += Page.AddCommand(new CmdSetInternalButtonVisible(SaveButton, true));

			return res;
		}// OnSelectSetupCreate

		public Result OnSelectSetupDelete()
		{
			Result res = Result.Success;

			string
				confirm = NullDefault.StringDefault;

			// The confirmation text comes from the localized "DeleteSetup" string, and the Yes/No
			// answer is delivered to OnConfirmSetupDelete.
			res += ServerApplication.Strings.LoadLocalString(ref confirm, this, "DeleteSetup");
			res += OpenMessageBox(confirm, CmdShowMessageBox.MessageBoxType.YesNo, new EventDelegate(OnConfirmSetupDelete),
				new CmdShowMessageBox.MessageBoxButton[] { CmdShowMessageBox.MessageBoxButton.Yes,
																CmdShowMessageBox.MessageBoxButton.No });
			return res;
		}// OnSelectSetupDelete

		public Result OnConfirmSetupDelete(params object[] deleteYesNo)
		{
			Result res = Result.Success;

			// Proceeds only when the first reply value is "Yes". The setup to delete is the
			// acted-on tree node, whose id is written into Code before DeleteSetup.
			if (deleteYesNo != null && (deleteYesNo.Length > 0) && (Converter.CastToString(deleteYesNo[0]).Equals("Yes")))
			{
				TreeSelectionState treeState = GetControlValue(TreeName) as TreeSelectionState;
				if (treeState != null)
				{
					IBudgetBillingPlanSetup setup = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

					//-- Delete the setup by Code.
					setup.Code = treeState.ActionNodeId;
					res += setup.DeleteSetup();

					// After a delete the component is cleared, the tree rebuilt and the blank pane
					// shown. A failure such as DelPlanUsed goes through OutputErrorMessage, which
					// shows a warning box.
					if (res.IsSuccess)
					{
						//-- Clear the property
						res += setup.Clear();

						//Refresh the Tree Data
						res += RenderSetupNodes();

						//Back to Blank Page
						res += SwapBlankSetupPane();
					}//  IF result.IsSuccess
					else
					{
						OutputErrorMessage(ref res);
					}
				}// IF treeState != null
				else
				{
					//MessageBox --> The TreeState is NULL
					res += new Result(this, ResultCodesApplet.TreeStateIsNull, ResultSeverity.Error, "NULL Tree Selection State in OnSelectSetupDelete().");
				}//If treeState != NULL 
			}// IF deleteYesNo == YES

			return res;
		}// OnConfirmSetupDelete

		/// <summary>
		/// Chooses the existing correspondence key from whichever removal notice box raised the
		/// event. A key above 1 opens the lookup on that setup; otherwise the lookup opens with 1
		/// and 9.
		/// </summary>
		public Result OnClickCorrespondenceProcessSetup()
		{
			Result res = Result.Success;

			int correspondenceProcessSetupKey = NullDefault.IntDefault;

			IBudgetBillingPlanSetup setup = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			if (VContext.SourceID.Equals(GetDecoratedName(RemovalWarningNoticeEditBox)))
			{
				correspondenceProcessSetupKey = setup.RemovalWarningNoticeSetup.CorrespondenceProcessSetupKey;
			}
			else if (VContext.SourceID.Equals(GetDecoratedName(RemovalNoticeEditBox)))
			{
				correspondenceProcessSetupKey = setup.RemovalNoticeSetup.CorrespondenceProcessSetupKey;
			}

			if (correspondenceProcessSetupKey != NullDefault.IntDefault
				&&  correspondenceProcessSetupKey > 1)
			{
				res += CallChildApplet(CorrespondenceSetupApplet
										, new EventDelegate(OnClickCorrespondenceProcessSetupClosed)
										, true
										, correspondenceProcessSetupKey
										, 0);
			}
			else
			{
				res = Result.Success;
				res += CallChildApplet(CorrespondenceSetupApplet
										, new EventDelegate(OnClickCorrespondenceProcessSetupClosed)
										, true
										, 1
										, 9);//9 is actually the SQLFind code for BPBSt and BPBSn of SQLFinder=CNPFind(setupcType). This is IBudgetPlanSetup.IEnumCorrespondenceType.TypeOfRemovalNotice.
			}

			return res;
		}

		/// <summary>
		/// A returned key above 1 loads that correspondence setup. Otherwise a new, unloaded
		/// component is assigned, so a reply without a key replaces the notice with an empty setup.
		/// The target notice is again chosen by VContext.SourceID.
		/// </summary>
		public Result OnClickCorrespondenceProcessSetupClosed(params object[] returnParams)
		{
			Result res = Result.Success;

			if (returnParams != null && returnParams.Length > 0)
			{
				IBudgetBillingPlanSetup plan = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

				ICorrespondenceProcessSetup setup = ServerApplication.NewComponent<ICorrespondenceProcessSetup>();
				int key = Converter.CastToInt(returnParams[0]);
				if (key != NullDefault.IntDefault
					&&  key > 1)
				{
					setup.CorrespondenceProcessSetupKey = key;
					res += setup.LoadByKey();
				}

				if (res.IsSuccess)
				{
					if (VContext.SourceID.Equals(GetDecoratedName(RemovalWarningNoticeEditBox)))
					{
						plan.RemovalWarningNoticeSetup = setup;
						res += SetControlValue(RemovalWarningNoticeEditBox, setup.Name);
					}
					else if (VContext.SourceID.Equals(GetDecoratedName(RemovalNoticeEditBox)))
					{
						plan.RemovalNoticeSetup = setup;
						res += SetControlValue(RemovalNoticeEditBox, setup.Name);
					}
				}
			}

			return res;
		}
		#endregion Event Handlers



		#region Helper Methods and TreeView Methods

		/// <summary>
		/// The root gets only the create command. Each setup node gets clone and delete, which
		/// route to OnSelectSetupClone and OnSelectSetupDelete. Each command carries an access id:
		/// Create for create and clone, Delete for delete.
		/// </summary>
		private Result AddContextMenu(string nodeId)
		{
			Result res = Result.Success;

			MenuCommandCollection menuCommands = new MenuCommandCollection();

			MenuCommand cmdCreatePlanSetup = new MenuCommand("Create Plan Setup", "OnSelectSetupCreateSetup");
			cmdCreatePlanSetup.ViewAccessId = AccIdCreate;

			if (nodeId.Equals(NodeSetupsRoot))
			{//--Is Root Node
				menuCommands.Add(cmdCreatePlanSetup); 
			}
			else
			{//--Is Setup Detail Node
				string menuCloneStr = "Clone Plan Setup";
				MenuCommand cmdClonePlanSetup = new MenuCommand(menuCloneStr, "OnSelectSetupClone");
				cmdClonePlanSetup.ViewAccessId = AccIdCreate;
				menuCommands.Add(cmdClonePlanSetup); 

				string menuDeleteStr = "Delete Plan Setup";
				MenuCommand cmdDeletePlanSetup = new MenuCommand(menuDeleteStr, "OnSelectSetupDelete");
				cmdDeletePlanSetup.ViewAccessId = AccIdDelete;
				menuCommands.Add(cmdDeletePlanSetup); 
			}// if nodeId.Equals(NodeSetupsRoot)

			// Context menus are attached per node id, so RenderSetupNodes calls this once for each
			// node it adds.
			res += Page.AddCommand(new CmdAddTreeContextMenuCommands(TreeName, nodeId, true, menuCommands));

			return res;
		}// AddContextMenu


		/// <summary>
		/// A null message is replaced by the string default. When the message has no characters,
		/// localized text is loaded by messageID. A validation message is sent only when a control
		/// id other than the default is given.
		/// </summary>
		private Result DisplayMessage(string message, string messageID, string controlID)
		{
			Result res = Result.Success;

			string sMessage = NullDefault.StringDefault;
			if (message != null) { sMessage = message; }

			if (sMessage.Length <= 0)
			{
				res += ServerApplication.Strings.LoadLocalString(ref sMessage, this, messageID);
			}

			string sControlID = NullDefault.StringDefault;
			if (controlID != null) { sControlID = controlID; }

			if (sControlID != NullDefault.StringDefault)
			{
				res += Page.AddCommand(new CmdSetValidationMsg(sControlID, sMessage));
			}

			return res;
		}// DisplayMessage


		/// <summary>
		/// Removes the root's children, then loads every setup sorted by Code ascending. Each setup
		/// with a nonblank code becomes a leaf node whose id and text are that code, with its own
		/// context menu. Adding stops at the first failed node, and the collection is cleared at
		/// the end whatever happened.
		/// </summary>
		private Result RenderSetupNodes()
		{
			Result res = Result.Success;

			//--First Reset the Nodes 
			res += this.Page.AddCommand(new CmdResetNode(TreeName, NodeSetupsRoot));

			//--Second Build Collection For Tree Data
			IBudgetBillingPlanSetupCollection setupColl = ServerApplication.NewComponent<IBudgetBillingPlanSetupCollection>();
			res += setupColl.SetOrderBy("Code", OrderByDirection.ASC);
			res += setupColl.Load();


			// A load that finds no rows leaves the root empty without an error.
			if (res.IsSuccess && (!res.IsNoDataFound))
			{
				// Add Node that holds each element of the collection								
				foreach (IBudgetBillingPlanSetup setup in setupColl)
				{
					if (setup.Code.Trim().Length > 0)  //-- Prevent Blank Code Node
					{
						TreeNodeWeb newNode = new TreeNodeWeb(setup.Code, setup.Code);
						newNode.IconUrl = "page";
						newNode.MightHaveChildren = false;

						res += Page.AddCommand(new CmdAddTreeNode(TreeName, NodeSetupsRoot, newNode, true));

						//Exit with Error.
						if (!res.IsSuccess)
						{
							break;
						}

						//--Add Context Menu to Node
						res += AddContextMenu(setup.Code);

					}// If Len(TrimString(.Code))
				}// For all collection items
			}//--End If LoadCollection

			//--Clear Component 
			res += setupColl.Clear();

			return res;
		}// RenderSetupNodes


		/// <summary>
		/// Loads the shared component by code. If found, the applet enters Modify mode, shows the
		/// information pane and fills its controls. If no row exists, the tree is rebuilt and the
		/// blank pane shown, so a node for a missing setup drops out.
		/// </summary>
		private Result RenderSetupPane(string setupCode)
		{
			Result res = Result.Success;

			IBudgetBillingPlanSetup setup = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;
			setup.Code = setupCode;

			//Load the Plan Setup Component for making the VIEW page
			res += setup.LoadByID();

			if (res.IsSuccess)
			{
				if (!res.IsNoDataFound)
				{
					//--Set Not Create 
					SaveStateValue(ActionStateValue, ActionModify);
					res += SwapSetupPane();

					if (res.IsSuccess)
					{
						res += SetPageControls();
					}
				}
				else
				{
					res += RenderSetupNodes();

					res += SwapBlankSetupPane();
				}// if result.NoDataFound
			}// if result.IsSuccess

			return res;
		}// RenderSetupPane


		/// <summary>
		/// Sets UI Controls based on the values of the component(s)
		/// </summary>
		/// <returns></returns>
		private Result SetPageControls()
		{
			Result res = Result.Success;

			IBudgetBillingPlanSetup setup = CompList.GetByID(BudgetBillingPlanSetup) as IBudgetBillingPlanSetup;

			if (CurrentSwapPage == ManageBudgetBillingPlanSetupInformationPage)
			{
				try
				{
					// A nonblank code means a stored record, so the code box is locked; codes are
					// the tree node ids.
					if (setup.Code.Trim().Length > 0)
					{//-- Existing Record
						EditBox planCodeEditBox = (EditBox) this.FindControl(PlanCodeEditBox);
						if (planCodeEditBox != null)
						{
							planCodeEditBox.Enabled = false;
						}
					}

					if (setup.MaximumPastDueAmount > 0)
					{
						CheckBox pastDueCheckBox = (CheckBox) this.FindControl(PastDueCheckBox);
						if (pastDueCheckBox != null)
						{
							pastDueCheckBox.Checked = true;
						}
						EditBox pastDueEditBox = (EditBox) this.FindControl(PastDueAmountEditBox);
						if (pastDueEditBox != null)
						{
							pastDueEditBox.Enabled = true;
						}
					}
					
					if (setup.MinimumCreditRating > 0)
					{
						CheckBox creditRatingCheckBox = (CheckBox) this.FindControl(CreditRatingCheckBox);
						if (creditRatingCheckBox != null)
						{
							creditRatingCheckBox.Checked = true;
						}
						EditBox creditRatingEditBox = (EditBox) this.FindControl(CreditRatingEditBox);
						if (creditRatingEditBox != null)
						{
							creditRatingEditBox.Enabled = true;
						}
					}
					if (setup.NumberOfMonthsBillHistory > 0)
					{
						CheckBox billHistoryCheckBox = (CheckBox) this.FindControl(BillHistoryCheckBox);
						if (billHistoryCheckBox != null)
						{
							billHistoryCheckBox.Checked = true;
						}
						EditBox billHistoryEditBox = (EditBox) this.FindControl(BillHistoryEditBox);
						if (billHistoryEditBox != null)
						{
							billHistoryEditBox.Enabled = true;
						}
					}

					// Formula keys of 1 or less count as no formula, matching the key > 1 rule in
					// the formula change handlers.
					if (setup.EnrollmentEligibilityFormula.HandlerKey > 1)
					{
						CheckBox enrollmentEligibilityFormulaCheckBox = (CheckBox) this.FindControl(EnrollmentEligibilityFormulaCheckBox);
						if (enrollmentEligibilityFormulaCheckBox != null)
						{
							enrollmentEligibilityFormulaCheckBox.Checked = true;
						}
						EditBox enrollmentEligibilityFormulaEditBox = (EditBox) this.FindControl(EnrollmentEligibilityFormulaEditBox);
						if (enrollmentEligibilityFormulaEditBox != null)
						{
							enrollmentEligibilityFormulaEditBox.Enabled = true;
						}
					}

					if (setup.RecalculationFrequency > 0)
					{
						CheckBox recalculationFrequencyCheckBox = (CheckBox) this.FindControl(RecalculationFrequencyCheckBox);
						if (recalculationFrequencyCheckBox != null)
						{
							recalculationFrequencyCheckBox.Checked = true;
						}
						EditBox recalculationFrequencyEditBox = (EditBox) this.FindControl(RecalculationFrequencyEditBox);
						if (recalculationFrequencyEditBox != null)
						{
							recalculationFrequencyEditBox.Enabled = true;
						}
					}

					if (setup.VarianceDistributionPeriod > 0)
					{
						RadioButton varianceDistributionPeriodRadioButton = (RadioButton) this.FindControl(VarianceDistributionPeriodRadioButton);
						if (varianceDistributionPeriodRadioButton != null)
						{
							varianceDistributionPeriodRadioButton.Checked = true;
						}
						EditBox varianceDistributionPeriodEditBox = (EditBox) this.FindControl(VarianceDistributionPeriodEditBox);
						if (varianceDistributionPeriodEditBox != null)
						{
							varianceDistributionPeriodEditBox.Enabled = true;
						}
					}
					
					// Dates are written as month/day only, with the year dropped.
					// ValidatePlanStartFromToDates parses the text back on save.
					if (setup.EnrollmentFromDate != NullDefault.DateTimeDefault)
					{
						EditBox EnrollmentFromDateEditBox = (EditBox) this.FindControl(StartOnFromDateEditBox);
						if (EnrollmentFromDateEditBox != null)
						{
							EnrollmentFromDateEditBox.Text = setup.EnrollmentFromDate.ToString("MM/dd");
						}
					}

					if (setup.EnrollmentToDate != NullDefault.DateTimeDefault)
					{
						EditBox EnrollmentToDateEditBox = (EditBox) this.FindControl(StartToDateEditBox);
						if (EnrollmentToDateEditBox != null)
						{
							EnrollmentToDateEditBox.Text = setup.EnrollmentToDate.ToString("MM/dd");
						}
					}

					// The notice names are written through SetControlValue rather than
					// FindControl, unlike the other fields above.
					res += SetControlValue(RemovalWarningNoticeEditBox, Converter.CastToString(setup.RemovalWarningNoticeSetup.Name));
					res += SetControlValue(RemovalNoticeEditBox, Converter.CastToString(setup.RemovalNoticeSetup.Name));				

					// A user without Modify access gets a read-only pane, except while creating,
					// where Save stays available.
					if (!CurrentUser.HasAccess(AccIdModify)
					&&	GetStateValue<string>(ActionStateValue) != ActionCreate)
					{
						res += DisableSetupPane();
					}// if not AccIdModify
					else
					{
						res += EnableSetupPane();
					}
				}
				catch (Exception ex)
				{
					// --Set Message Code & Message Description 
					res += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, "Fail Operation in SetPageControls()." + ex.Message);
				}// try-catch

			}// IF current page is InformationPage

			return res;
		}// SetPageControls


		//*****************************************************************************
		//**	Swap Pane
		//*****************************************************************************

		/// <summary>
		/// Swaps the UCC pane to the blank UCC for when no detail is selected.
		/// </summary>
		/// <returns></returns>
		private Result SwapBlankSetupPane()
		{
			Result res = Result.Success;

			// CurrentSwapPage is updated before the swap so SetPageControls skips the blank pane.
			CurrentSwapPage = ManageBudgetBillingPlanSetupBlankPage;

			res += SwapView("uccInformation", PagePath + "/" + ManageBudgetBillingPlanSetupBlankPage);

			return res;
		}// SwapBlankSetupPane

		/// <summary>
		/// Swaps the blank UCC with the ManageBudgetBillingPlanSetupInformation
		/// </summary>
		/// <returns></returns>
		private Result SwapSetupPane()
		{
			Result res = Result.Success;

			// Marks the information pane current; RenderSetupPane calls SetPageControls only after
			// this swap succeeds.
			CurrentSwapPage = ManageBudgetBillingPlanSetupInformationPage;

			res += SwapView("uccInformation", PagePath+"/"+ManageBudgetBillingPlanSetupInformationPage);

			return res;
		}// SwapSetupPane


		private Result EnableSetupPane()
		{
			Result res = Result.Success;

			// Makes Save visible and enabled, undoing DisableSetupPane for users with Modify
			// access.
			res += Page.AddCommand(new CmdSetInternalButtonVisible(SaveButton, true));
			res += Page.AddCommand(new CmdSetInternalButtonDisabled(SaveButton, false));

			return res;
		}


		private Result DisableSetupPane()
		{
			Result res = Result.Success;

			//-- Set all controls in UI Group Area to Disabled
			//   Note: No other option available.
			res += Page.AddCommand(new CmdSetInternalButtonVisible(SaveButton, false));
			// Hides and disables Save and hides the default color template. It then disables every
			// WebControl that sits directly inside a GroupArea nested in gaMain; controls placed
			// directly in gaMain are not touched.
			res += Page.AddCommand(new CmdSetInternalButtonDisabled(SaveButton, true));

			//-- Disabled Field: Hide the Text Color Picker
			res += Page.AddCommand(new CmdSetTextTemplateVisibility(GetDecoratedName(TTDefaultColors), false));

			GroupArea mainGroupArea = (GroupArea)this.FindControl("gaMain");
			if (mainGroupArea != null)
			{
				foreach(System.Web.UI.Control c in mainGroupArea.Controls)
				{
					if(c is GroupArea)
					{
						foreach(System.Web.UI.Control cGroupAreaControl in c.Controls)
						{
							if(cGroupAreaControl is WebControl)
							{
								(cGroupAreaControl as WebControl).Enabled=false;
							}
						}
					}
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, "FindControl GroupArea gaMain failed in DisableSetupPane().");
			}

			// Popups on the two notice boxes and the budgeted amount formula box are also switched
			// off, so disabled boxes cannot open their lookups.
			EditBox removalWarningNoticeEditBox = FindControl<EditBox>(RemovalWarningNoticeEditBox);
			removalWarningNoticeEditBox.ShowPopupWhenDisabled = false;

			EditBox removalNoticeEditBox = FindControl<EditBox>(RemovalNoticeEditBox);
			removalNoticeEditBox.ShowPopupWhenDisabled = false;

			EditBox budgetedAmountFormulaEditBox = FindControl<EditBox>(BudgetedAmountFormulaEditBox);
			budgetedAmountFormulaEditBox.ShowPopupWhenDisabled = false;

			return res;
		}//DisableSetupPane
		#endregion Helper Methods and TreeView Methds

		#region Message Box Helper
		/// <summary>
		/// Shows a modal message box sized 500 by 200, titled with the localized "Title" string.
		/// When ServerApplication.Strings is null, the text and title stay at their defaults.
		/// </summary>
		private Result DisplayMessage(string messageID, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType messageType)
		{
			Result res = Result.Success;

			string msg = NullDefault.StringDefault;
			string title = NullDefault.StringDefault;

			if (ServerApplication.Strings != null)
			{
				res += ServerApplication.Strings.LoadLocalString(ref msg, this, messageID);
				res += ServerApplication.Strings.LoadLocalString(ref title, this, "Title");
			}
			
			res += base.OpenMessageBox(msg, messageType
				, 500, 200, true, title, ""
				);

			return res;
		}// DisplayMessage

		/// <summary>
		/// Replaces res with the Result of displaying the message, so the caller returns that
		/// result instead of the original failure. A code not listed leaves res unchanged and shows
		/// nothing.
		/// </summary>
		private void OutputErrorMessage(ref Result res)
		{
			string messageID = NullDefault.StringDefault;
			string controlID = NullDefault.StringDefault;

			switch (res.Code)
			{
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.CodeBlank:
				{
					messageID = "ERRORPlanCodeBlank";
					// controlID is still the string default here, so DisplayMessage loads the text
					// by messageID when that default has no characters, and the decorated control
					// name places the message.
					res = DisplayMessage(controlID, messageID, GetDecoratedName(PlanCodeEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.CodeDuplicate:
				{
					messageID = "ERRORPlanCodeDuplicate";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(PlanCodeEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.EffectiveDateInvalid:
				{
					messageID = "ERROREffectiveDateInvalid";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(EffectiveDateEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.ExpireDateInvalid:
				{
					messageID = "ERRORExpireDateInvalid";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(ExpireDateEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.EnrollmentToDateDateInvalid:
				{
					messageID = "ERROREnrollmentToDateDateInvalid";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(StartToDateEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.EnrollmentStartDateFeb29DateInvalid:
				{
					messageID = "ERROREnrollmentStartDateFeb29DateInvalid";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(StartOnFromDateEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.EnrollmentStartDateSameAsToDateInvalid:
				{
					messageID = "ERRORSameEnrollmentFromToDates";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(StartOnFromDateEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.NoBudgetedAmountOption:
				{
					messageID = "ERRORNoBudgetedAmountOption";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(NumberOfBillsToSumEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.NoRecalculationOption:
				{
					messageID = "ERRORNoRecalculationOption";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(RecalculationFrequencyEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.RecalculationFrequencyExceed12:
				{
					messageID = "ERRORRecalculationFrequencyExceed12";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(RecalculationFrequencyEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.HighVariance:
				{
					messageID = "ERRORHighVariance";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(HighVarianceEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.HigherVariance:
				{
					messageID = "ERRORHigherVariance";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(HigherVarianceEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.HighestVariance:
				{
					messageID = "ERRORHighestVariance";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(HighestVarianceEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.LowerVariance:
				{
					messageID = "ERRORLowerVariance";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(LowerVarianceEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.LowestVariance:
				{
					messageID = "ERRORZeroLowestVariance";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(LowestVarianceEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.LowVariance:
				{
					messageID = "ERRORLowVariance";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(LowerVarianceEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.LowNormalVariance:
				{
					messageID = "ERRORLowNormalVariance";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(LowVarianceEditBox));
					break;
				}
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.VarianceDistributionInvalid:
				{
					messageID = "ERRORInvalidVarianceDistributionPeriod";
					res = DisplayMessage(controlID, messageID, GetDecoratedName(VarianceDistributionPeriodEditBox));
					break;
				}
				// A setup still in use is reported in a warning box instead of beside a field,
				// since no single control is at fault.
				case Welririx.Core.Server.dbBudget.ResultCodes.CommonApplet.DelPlanUsed:
				{
					res = DisplayMessage("ERRORSetupCodeInUse", CmdShowMessageBox.MessageBoxType.Warning);
					break;
				}

				default:
				{
					break;
				}
			}//end switch	
		}//end OutputErrorMessage


		#endregion Message Box Helper



	}
}// namespace Welririx.Billing
