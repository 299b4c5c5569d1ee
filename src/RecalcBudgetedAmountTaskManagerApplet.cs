using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.BatchProcessing;
using Welririx.UI.Web;

namespace Welririx.Billing
{
	/// <summary>
	/// Applet for setting Recalc Budgeted Amount run batch task
	/// </summary>
	public sealed partial class RecalcBudgetedAmountTaskManagerApplet : ContainedVisualApplet, ICalendarBasedTaskApplet
	{
		private const string RecalcBudgetedAmountTaskConditionControl = @"RecalcBudgetedAmountTaskManager.ascx";
		private const string RecalcBudAmtTaskCondStateValue = @"RecalBudgetedAmountRunTaskCondition";
		private const string BudgetBillingPlanSetupCompStateValue = @"BudgetBillingPlanSetup";
		private const string AccountGroupCompStateValue = @"AccountGroup";
		private const string SubgroupCompStateValue = @"Subgroup";
		private const string ClassCompStateValue = @"Class";
		private const string AreaCompStateValue = @"Area";
		private const string BillingCycleCompStateValue = @"BillingCycle";
		private const string InvalidBudgetBillingPlanMessageId = @"InvalidBudgetBillingPlan";
		private const string InvalidGroupMessageId = @"InvalidGroup";
		private const string InvalidSubgroupMessageId = @"InvalidSubgroup";
		private const string InvalidAccountClassMessageId = @"InvalidAccountClass";
		private const string InvalidAccountAreaMessageId = @"InvalidAccountArea";
		private const string InvalidBillingCycleMessageId = @"InvalidBillingCycle";
		private const string BudgetBillingPlanEditBox = @"ebBudgetBillingPlanSetupCode";
		private const string GroupEditBox = @"ebGroup";
		private const string SubGroupEditBox = @"ebSubGroup";
		private const string AccountClassEditBox = @"ebAccountClass";
		private const string AccountAreaEditBox = @"ebAccountArea";
		private const string BillingCycleEditBox = @"ebBillingCycle";

		/// <summary>
		/// Recalc Budgeted Amount Run Task Condition
		/// </summary>
		private RecalcBudgetedAmountRunTaskCondition RecalcBudgetedAmountRunConfig = default(RecalcBudgetedAmountRunTaskCondition);

		/// <summary>
		/// Codes carried by the Result objects this applet raises when a component, control or
		/// state value is missing.
		/// </summary>
		private struct AppletResultCodes
		{
			public const long NullComponent = 0;
			public const long ControlNotFound = 1;
			public static long FailedToLoadInformation = 3;
		}

		/// <summary>
		/// Overriden PageUrl
		/// </summary>
		protected override string PageUrl
		{
			// Must name the same control file as TaskConfigPageName and
			// RecalcBudgetedAmountTaskConditionControl, or the scheduler and the applet load
			// different pages.
			get { return String.Format("{0}/{1}", PagePath, @"RecalcBudgetedAmountTaskManager.ascx"); }
		}

		/// <summary>
		/// Get/Set value of Task Configuration
		/// </summary>
		public string TaskConfig
		{
			// Returns an empty string when no condition is held in state, so an empty task
			// configuration means "no filters set".
			get
			{
				XmlSerializer serializer = new XmlSerializer(typeof(RecalcBudgetedAmountRunTaskCondition));
				StringBuilder sb = new StringBuilder();
				StringWriter stringWriter = new StringWriter(sb);
				Result result = Result.Success;

				// Reads the condition back from state rather than trusting the field, so the XML
				// reflects the last value saved by GetControlValues or the setter.
				result = GetRecalcBudgetedAmountRunStateValue(RecalcBudAmtTaskCondStateValue, out RecalcBudgetedAmountRunConfig);
				if (result.IsSuccess && RecalcBudgetedAmountRunConfig != null)
				{
					serializer.Serialize(stringWriter, RecalcBudgetedAmountRunConfig);
				}

				return sb.ToString();
			}
			set
			{
				XmlSerializer serializer = new XmlSerializer(typeof(RecalcBudgetedAmountRunTaskCondition));

				// An empty string keeps whatever condition the field already holds; that value is
				// still written to state below, even if it is null.
				if (value.Length > 0)
				{
					StringReader textReader = new StringReader(value);
					// DTD processing is prohibited and no resolver is set, so the stored XML
					// cannot pull in DTDs or external entities while it is read.
					XmlReader xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
					RecalcBudgetedAmountRunConfig = (RecalcBudgetedAmountRunTaskCondition)serializer.Deserialize(xmlReader);
				}
				// Always runs, so state matches the field after every assignment, including an
				// empty one.
				SaveStateValue(RecalcBudAmtTaskCondStateValue, RecalcBudgetedAmountRunConfig);
			}
		}

		/// <summary>
		/// Get/Set value of Task Config PageName
		/// </summary>
		public string TaskConfigPageName
		{
			get { return @"RecalcBudgetedAmountTaskManager.ascx"; }
		}

		#region Overridden methods
		/// <summary>
		/// Set Recalc Budgeted Amount Run Task Default Values
		/// </summary>
		/// <returns>Success or Failure</returns>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			result += base.SetDefaultValues();

			if (result.IsSuccess)
			{
				// Each lookup component is registered under the id that its Validate method later
				// passes to CompList.GetById; the two ids must stay equal. Nothing is added if the
				// base defaults failed.
				CompList.Add(ServerApplication.NewComponent<IBudgetBillingPlanSetup>(), BudgetBillingPlanSetupCompStateValue);
				CompList.Add(ServerApplication.NewComponent<IAccountGroup>(), AccountGroupCompStateValue);
				CompList.Add(ServerApplication.NewComponent<ISubGroup>(), SubgroupCompStateValue);
				CompList.Add(ServerApplication.NewComponent<IClass>(), ClassCompStateValue);
				CompList.Add(ServerApplication.NewComponent<IArea>(), AreaCompStateValue);
				CompList.Add(ServerApplication.NewComponent<ICycle>(), BillingCycleCompStateValue);
			}
			return result;
		}

		/// <summary>
		/// Clean up all the states or drafts when page unloads
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			// Drops the condition from state when the page unloads, so a later task edit starts
			// without this one's filters.
			ClearStateValue(RecalcBudAmtTaskCondStateValue);
		}

		/// <summary>
		/// Initialize applet info
		/// </summary>
		/// <param name="key">CalendarSchedule Key</param>
		/// <param name="id">Applet Id</param>
		/// <returns>Success or Failure</returns>
		public Result InitViewEx(object key, string id, string config)
		{
			// Task key 1 is used when the caller supplies none.
			return InitViewEx(key, id, config, 1);
		}

		/// <summary>
		/// Initialize the view
		/// </summary>
		/// <param name="key">CalendarSchedule Key</param>
		/// <param name="id">Applet Id</param>
		/// <param name="config">Configuration xml in string</param>
		/// <param name="taskKey">Task Key</param>
		/// <returns>Success or Failure</returns>
		public Result InitViewEx(object key, string id, string config, int taskKey)
		{
			return InitViewEx(key, id, config, taskKey, null);
		}

		/// <summary>
		/// Do initial load for Recalc Budgeted Amount task
		/// </summary>
		/// <returns>Success or Failure</returns>
		protected override Result InitialLoad()
		{
			// Controls are filled only when a condition was set through TaskConfig; otherwise the
			// edit boxes keep their defaults.
			Result result = Result.Success;

			// If valid, fill in controls
			if (RecalcBudgetedAmountRunConfig != null)
			{
				result += SetControlValues();
			}

			return result;
		}

		/// <summary>
		/// On Validate override
		/// </summary>
		/// <returns>Success or Failure</returns>
		public override Result OnValidate()
		{
			Result result = Result.Success;
			// Validation is the same read, check and save pass used when the condition is fetched,
			// so an invalid code blocks the save.
			result += GetControlValues();
			return result;
		}

		/// <summary>
		/// Retrieve condition to save
		/// </summary>
		/// <param name="condition">BaseTaskRunCondition</param>	
		public Result GetCondition(int scheduleKey, out object condition)
		{
			Result result = Result.Success;
			condition = null;
			// The condition handed back is the one held in state, which GetControlValues has just
			// refreshed from the edit boxes; an invalid code hands back none.
			result = GetControlValues();
			result += GetRecalcBudgetedAmountRunStateValue(RecalcBudAmtTaskCondStateValue, out RecalcBudgetedAmountRunConfig);

			if (result.IsSuccess)
			{
				condition = RecalcBudgetedAmountRunConfig;
			}

			return result;
		}
		#endregion Overridden methods

		#region Task Condition
		/// <summary>
		/// Get Recalculate Budget Amount Run Task Condition from ApplicationState
		/// </summary>
		/// <param name="value">State value key</param>
		/// <returns>Success or Failure</returns>
		private Result GetRecalcBudgetedAmountRunStateValue(string value, out RecalcBudgetedAmountRunTaskCondition stateValue)
		{
			Result result = Result.Success;
			RecalcBudgetedAmountRunTaskCondition condition = default(RecalcBudgetedAmountRunTaskCondition);
			// A missing state value is reported as an error, and the out value is then null.
			object tempState = GetStateValue(value);

			if (tempState != null)
			{
				condition = (RecalcBudgetedAmountRunTaskCondition)tempState;
			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"StateValue NOT FOUND in GetRecalcBudgetedAmountRunStateValue.");
			}
			stateValue = condition;
			return result;
		}

		/// <summary>
		/// Save Recalculate Budget Amount Run Task Condition in ApplicationState and in RecalcBudgetedAmountRunConfig
		/// </summary>
		/// <returns>Success or Failure</returns>
		private Result SetRecalcBudgetedAmountRunTaskCondition()
		{
			Result result = Result.Success;

			if (RecalcBudgetedAmountRunConfig != null)
			{
				// Clears every filter to the string default and zeroes the run counters, leaving
				// an unfiltered, not-yet-processed condition with run key 1.
				RecalcBudgetedAmountRunConfig.BillingCycle = NullDefault.StringDefault;
				RecalcBudgetedAmountRunConfig.RecalcBudgetedAmountRunKey = 1;
				RecalcBudgetedAmountRunConfig.BudgetBillingPlanSetupCode = NullDefault.StringDefault;
				RecalcBudgetedAmountRunConfig.Group = NullDefault.StringDefault;
				RecalcBudgetedAmountRunConfig.Subgroup = NullDefault.StringDefault;
				RecalcBudgetedAmountRunConfig.AccountArea = NullDefault.StringDefault;
				RecalcBudgetedAmountRunConfig.AccountClass = NullDefault.StringDefault;
				RecalcBudgetedAmountRunConfig.ProcessedCount = 0;
				RecalcBudgetedAmountRunConfig.FailedCount = 0;
				RecalcBudgetedAmountRunConfig.RecalculatedCount = 0;
				RecalcBudgetedAmountRunConfig.IsProcessing = false;

				SaveStateValue(RecalcBudAmtTaskCondStateValue, RecalcBudgetedAmountRunConfig);
			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"RecalcBudgetedAmountRunConfig is NULL in SetRecalcBudgetedAmountRunTaskCondition().");
			}
			return result;
		}
		#endregion Task Condition

		#region Get Control Values
		/// <summary>
		/// Get control values
		/// </summary>
		/// <returns>Success or failure</returns>
		private Result GetControlValues()
		{
			Result result = Result.Success;
			// The controls are merged into the condition already in state, so a blank box leaves
			// that field's previous value in place rather than clearing it.
			result = GetRecalcBudgetedAmountRunStateValue(RecalcBudAmtTaskCondStateValue, out RecalcBudgetedAmountRunConfig);
			String tempStringValue = NullDefault.StringDefault;

			if (result.IsSuccess && RecalcBudgetedAmountRunConfig != null)
			{
				tempStringValue = GetControlValueContaining<String>(BudgetBillingPlanEditBox);
				// A null, empty or whitespace-only box means "no filter" and is neither validated
				// nor stored.
				if (!String.IsNullOrWhiteSpace(tempStringValue))
				{
					// Get BudgetBillingPlanSetup
					result += ValidateBudgetBillingPlan(tempStringValue);

					if (result.IsSuccess)
					{
						RecalcBudgetedAmountRunConfig.BudgetBillingPlanSetupCode = tempStringValue;
					}
				}

				// Each later filter is read only while every earlier one has passed, so the first
				// invalid code stops the pass and later boxes are left unread.
				if (result.IsSuccess)
				{
					tempStringValue = GetControlValueContaining<String>(GroupEditBox);
					if (!String.IsNullOrWhiteSpace(tempStringValue))
					{
						// Get Group
						result += ValidateAccountGroup(tempStringValue);

						if (result.IsSuccess)
						{
							RecalcBudgetedAmountRunConfig.Group = tempStringValue;
						}
					}
				}

				if (result.IsSuccess)
				{
					tempStringValue = GetControlValueContaining<String>(SubGroupEditBox);
					if (!String.IsNullOrWhiteSpace(tempStringValue))
					{
						// Get SubGroup
						result += ValidateSubgroup(tempStringValue);

						if (result.IsSuccess)
						{
							RecalcBudgetedAmountRunConfig.Subgroup = tempStringValue;
						}
					}
				}

				if (result.IsSuccess)
				{
					tempStringValue = GetControlValueContaining<String>(AccountClassEditBox);
					if (!String.IsNullOrWhiteSpace(tempStringValue))
					{
						// Get Class
						result += ValidateAccountClass(tempStringValue);

						if (result.IsSuccess)
						{
							RecalcBudgetedAmountRunConfig.AccountClass = tempStringValue;
						}
					}
				}

				if (result.IsSuccess)
				{
					tempStringValue = GetControlValueContaining<String>(AccountAreaEditBox);
					if (!String.IsNullOrWhiteSpace(tempStringValue))
					{
						// Get Area
						result += ValidateAccountArea(tempStringValue);

						if (result.IsSuccess)
						{
							RecalcBudgetedAmountRunConfig.AccountArea = tempStringValue;
						}
					}
				}

				if (result.IsSuccess)
				{
					tempStringValue = GetControlValueContaining<String>(BillingCycleEditBox);
					if (!String.IsNullOrWhiteSpace(tempStringValue))
					{
						// Get Cycle
						result += ValidateBillingCycle(tempStringValue);

						if (result.IsSuccess)
						{
							RecalcBudgetedAmountRunConfig.BillingCycle = tempStringValue;
						}
					}
				}
			}

			//Save or Update State Value of Recalc Budgeted Amount Run Task Condition
			if (result.IsSuccess)
			{
				SaveStateValue(RecalcBudAmtTaskCondStateValue, RecalcBudgetedAmountRunConfig);
			}
			return result;
		}
		#endregion Get Control Values

		#region Set Control Values
		/// <summary>
		/// Set control values from Recalc Budgeted Amount Run Task Condition state value 
		/// </summary>
		/// <returns>Success or failure</returns>
		private Result SetControlValues()
		{
			Result result = Result.Success;
			result = GetRecalcBudgetedAmountRunStateValue(RecalcBudAmtTaskCondStateValue, out RecalcBudgetedAmountRunConfig);

			if (result.IsSuccess && RecalcBudgetedAmountRunConfig != null)
			{
				// Controls are filled in the same order as they are read, stopping at the first
				// control that cannot be set.
				result += SetControlValue(BudgetBillingPlanEditBox, RecalcBudgetedAmountRunConfig.BudgetBillingPlanSetupCode);

				if (result.IsSuccess)
				{
					result += SetControlValue(GroupEditBox, RecalcBudgetedAmountRunConfig.Group);
				}

				if (result.IsSuccess)
				{
					result += SetControlValue(SubGroupEditBox, RecalcBudgetedAmountRunConfig.Subgroup);
				}

				if (result.IsSuccess)
				{
					result += SetControlValue(AccountClassEditBox, RecalcBudgetedAmountRunConfig.AccountClass);
				}

				if (result.IsSuccess)
				{
					result += SetControlValue(AccountAreaEditBox, RecalcBudgetedAmountRunConfig.AccountArea);
				}

				if (result.IsSuccess)
				{
					result += SetControlValue(BillingCycleEditBox, RecalcBudgetedAmountRunConfig.BillingCycle);
				}
			}
			return result;
		}
		#endregion Set Control Values

		#region Validations
		/// <summary>
		/// Validate Budget Billing Plan is valid or not
		/// </summary>
		/// <param name="budgetBillingPlanSetupCode">Budget Billing Plan Code</param>
		/// <returns>Success or Failure</returns>
		private Result ValidateBudgetBillingPlan(String budgetBillingPlanSetupCode)
		{
			Result result = Result.Success;
			// The component registered in SetDefaultValues is reused: its Code is set and then
			// loaded by key, so it holds the last code checked.
			IBudgetBillingPlanSetup budgetBillingPlanSetup = CompList.GetById<IBudgetBillingPlanSetup>(BudgetBillingPlanSetupCompStateValue);

			if (budgetBillingPlanSetup != null)
			{
				budgetBillingPlanSetup.Code = budgetBillingPlanSetupCode;
				result += budgetBillingPlanSetup.LoadByKey();

				// Only a "no data found" load gets the localized invalid-code message; any other
				// load failure is returned unchanged.
				if (result.IsNoDataFound)
				{
					result += ShowErrorMessage(649722200154204L, InvalidBudgetBillingPlanMessageId);
				}

			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"Null component BudgetBillingPlan in ValidateBudgetBillingPlan().");
			}
			return result;
		}

		/// <summary>
		/// Validate Account Group is valid or not
		/// </summary>
		/// <param name="groupCode">Group Code</param>
		/// <returns>Success or Failure</returns>
		private Result ValidateAccountGroup(String groupCode)
		{
			Result result = Result.Success;
			IAccountGroup group = CompList.GetById<IAccountGroup>(AccountGroupCompStateValue);

			if (group != null)
			{
				group.Code = groupCode;
				result += group.LoadByKey();

				if (result.IsNoDataFound)
				{
					result += ShowErrorMessage(649722200154201L, InvalidGroupMessageId);
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"Null component AccountGroup in ValidateAccountGroup().");
			}
			return result;
		}

		/// <summary>
		/// Validate Subgroup is valid or not
		/// </summary>
		/// <param name="subGroupCode">Subgroup Code</param>
		/// <returns>Success or Failure</returns>
		private Result ValidateSubgroup(String subGroupCode)
		{
			Result result = Result.Success;
			ISubGroup subGroup = CompList.GetById<ISubGroup>(SubgroupCompStateValue);

			if (subGroup != null)
			{
				subGroup.Code = subGroupCode;
				result += subGroup.LoadByKey();

				if (result.IsNoDataFound)
				{
					result += ShowErrorMessage(649722200154208L, InvalidSubgroupMessageId);
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"Null component SubGroup in ValidateSubgroup().");
			}
			return result;
		}

		/// <summary>
		/// Validate Class is valid or not
		/// </summary>
		/// <param name="classCode">Class Code</param>
		/// <returns>Success or Failure</returns>
		private Result ValidateAccountClass(String classCode)
		{
			Result result = Result.Success;
			IClass accountClass = CompList.GetById<IClass>(ClassCompStateValue);

			if (accountClass != null)
			{
				accountClass.Code = classCode;
				result += accountClass.LoadByKey();

				if (result.IsNoDataFound)
				{
					result += ShowErrorMessage(649722200154205L, InvalidAccountClassMessageId);
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"Null component Class in ValidateClass().");
			}
			return result;
		}

		/// <summary>
		/// Validate Area is valid or not
		/// </summary>
		/// <param name="areaCode">Area Code</param>
		/// <returns>Success or Failure</returns>
		private Result ValidateAccountArea(String areaCode)
		{
			Result result = Result.Success;
			IArea accountArea = CompList.GetById<IArea>(AreaCompStateValue);

			if (accountArea != null)
			{
				accountArea.Code = areaCode;
				result += accountArea.LoadByKey();

				if (result.IsNoDataFound)
				{
					result += ShowErrorMessage(649722200154202L, InvalidAccountAreaMessageId);
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"Null component Area in ValidateAccountArea().");
			}
			return result;
		}

		/// <summary>
		/// Validate Billing Cycle is valid or not
		/// </summary>
		/// <param name="cycleCode">Cycle Code</param>
		/// <returns>Success or Failure</returns>
		private Result ValidateBillingCycle(String cycleCode)
		{
			Result result = Result.Success;
			ICycle cycle = CompList.GetById<ICycle>(BillingCycleCompStateValue);

			if (cycle != null)
			{
				cycle.Code = cycleCode;
				result += cycle.LoadByKey();

				if (result.IsNoDataFound)
				{
					result += ShowErrorMessage(649722200154203L, InvalidBillingCycleMessageId);
				}
			}
			else
			{
				result += new Result(this, AppletResultCodes.NullComponent, ResultSeverity.Error, @"Null component Cycle in ValidateBillingCycle().");
			}
			return result;
		}

		/// <summary>
		/// Show error message in Save/Save and New Task
		/// </summary>
		/// <param name="errorCode">Error Code</param>
		/// <param name="errorMessage">Error Message</param>
		/// <returns>Success or Failure</returns>
		private Result ShowErrorMessage(long errorCode, String errorMessage)
		{
			Result result = Result.Success;
			// The message id passed in is replaced by its localized text; if that lookup fails,
			// the lookup failure is returned instead of the coded message.
			result += ServerApplication.Strings.LoadLocalString(ref errorMessage, this, errorMessage);

			if (result.IsSuccess)
			{
				// Replaces any earlier result with one carrying the caller's code and the
				// localized text.
				result = new Result(errorCode, ResultSeverity.Information, errorMessage);
			}
			return result;
		}
		#endregion Validations
	}
}
