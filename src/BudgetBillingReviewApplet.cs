/*
 * Drives a review page for budget billing plans. It turns the filter controls into a SQL where
 * clause and loads matching plan summaries through a pager into a grid. As each page is fetched,
 * account balances and the last recalculation date are filled in, and the variance percent cell is
 * colored at render time. Four bulk actions (recalculate, remove, settle, send warning notice)
 * each take two steps: the click handler saves the selected plan keys to state under SelectionKeys
 * and opens a Yes/No box, then the callback reads those keys back, acts on them and reloads the
 * grid on success.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Welririx;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.ServerApplication;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>  Applet: BudgetBillingReviewApplet        </summary>
	/// <contribution>  Reports, Filters, View                                          </contribution>
	/// <expectedresult>  Reports, Filters, View                                        </expectedresult>
	public class BudgetBillingReviewApplet : Welririx.UI.Web.VisualApplet
	{
		/// <summary>
		/// Formatted with a grid column ID in OnBeforeGridPage to produce the pager's ORDER BY
		/// text; the leading space lets it follow other SQL directly.
		/// </summary>
		private const string _SortAsc = " ORDER BY {0} ASC";
		private const string _SortDesc = " ORDER BY {0} DESC ";

		/// <summary>
		/// Appended to base.PagePath by PageUrl, and InitView makes that combined path the view
		/// page.
		/// </summary>
		private const string PageURL = "/BudgetBillingReviewPage.aspx";
		private const string ProductFamily = "Billing";

		/// <summary>
		/// Child applet opened by OnConfirmBulkSettlements, which passes it the selected key list
		/// as its single parameter.
		/// </summary>
		private const string BulkSettlementsAppletMoniker = "Welririx.Billing.BudgetBillingBulkSettlementsApplet";
		/// <summary>
		/// Control IDs read by GetSearchCriteria and LoadReviewGrid; OnClickClear resets controls
		/// by whether their keys contain "eb", "ddb" or "cb", so these prefixes decide each
		/// control's cleared value.
		/// </summary>
		private const string BBPlanGrid = "gdBudgetBillingPlans";
		private const string PlanCodeEditBox = "ebBBPlanCode";
		private const string NextSettlementDateFromEditBox = "ebNextSettlementDateFrom";
		private const string NextSettlementDateToEditBox = "ebNextSettlementDateTo";
		private const string NextRecalculationDateFromEditBox = "ebNextRecalculationDateFrom";
		private const string NextRecalculationDateToEditBox = "ebNextRecalculationDateTo";

		private const string VarianceComparisonDropDownBox = "ddbVarianceComparison";

		private const string InDelinquencyCheckBox = "cbInDelinquency";
		private const string AccountClassEditBox = "ebAccountClass";
		private const string BillingCycleEditBox = "ebBillingCycle";
		private const string GroupEditBox = "ebGroup";
		private const string SubgroupEditBox = "ebSubgroup";
		private const string BillingStatusEditBox = "ebBillingStatus";

		/// <summary>
		/// Resource keys passed to Strings.LoadLocalString for message box texts and titles.
		/// </summary>
		private const string NoSelectionMessage = "NoSelectionMessage";
		private const string RecalculationConfirmationMessage = "RecalculationConfirmationMessage";
		private const string RecalculationConfirmationTitle = "RecalculationConfirmationTitle";
		private const string RecalculationSuccess = "RecalculationSuccess";
		private const string RecalculationFailure = "RecalculationFailure";

		private const string SettlementConfirmationMessage = "SettlementConfirmationMessage";
		private const string SettlementConfirmationTitle = "SettlementConfirmationTitle";
		private const string SettlementSuccess = "SettlementSuccess";

		private const string SendNoticeConfirmationTitle = "SendNoticeConfirmationTitle";
		private const string SendNoticeConfirmationMessage = "SendNoticeConfirmationMessage";
		private const string SendNoticeSuccess = "SendNoticeSuccess";

		private const string RemovalConfirmationTitle = "RemovalConfirmationTitle";
		private const string RemovalConfirmationMessage = "RemovalConfirmationMessage";
		private const string RemovalSuccess = "RemovalSuccess";

		/// <summary>
		/// State key holding the List&lt;int&gt; of selected BudgetBillingPlanKey values;
		/// GetGridSelections writes it and every confirm callback reads it back rather than getting
		/// keys as arguments.
		/// </summary>
		private const string selectionKeysState = "SelectionKeys";
		#region AppletResultCodes
		/// <summary>  AppletResultCodes: BudgetBillingReviewApplet  </summary>
		public struct AppletResultCodes
		{
			/// <summary> Null Component </summary>
			public const long NULLComponent = 0;

			/// <summary> Operation not completed </summary>
			public const long FAILEDOperation = 1;

			/// <summary> Null Control Failed </summary>
			public const long NULLControl = 2;

			/// <summary> Control Not Found </summary>
			public const long NOTFOUNDControl = 3;

			/// <summary> System Exception </summary>
			public const long SYSTEMException = 4;
		}
		#endregion

		/// <summary>    Method: PageUrl    </summary>
		protected override string PageUrl
		{
			get
			{
				return base.PagePath + PageURL;
			}
		}

		/// <summary>    Method: CleanUpStateSettings </summary>
		protected override void CleanUpStateSettings()
		{
			// Base cleanup runs first, then the saved selection is dropped so a later bulk action
			// cannot pick up keys from an earlier visit.
			base.CleanUpStateSettings();

			ClearStateValue(selectionKeysState);
		}

		public override Result InitView()
		{
			Result result = Result.Success;
			// Results are combined with +=, so a failure from SetViewPage is carried in the
			// returned Result.
			result += SetViewPage(PageUrl);
			return result;
		}

		#region Initial Load Method
		/// <summary>    Method: InitialLoad     </summary>
		/// <contribution>  Clone                   </contribution>
		/// <expectedresult> Clone                  </expectedresult>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			// Adds nothing beyond the base initial load.
			result += base.InitialLoad();

			return result;
		}  // END OF METHOD InitialLoad
		#endregion

		/// <summary>    Method: SetDefaultValues     </summary>
		/// <contribution>  Clone                   </contribution>
		/// <expectedresult> Clone                  </expectedresult>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();

			// Stores null rather than an empty list; each action button calls GetGridSelections,
			// which overwrites this value before its Count is read.
			SaveStateValue(selectionKeysState, null);

			return result;
		}  // END OF METHOD SetDefaultValues

		#region IApplet Methods
		public Result OnClickClear()
		{
			Result result = Result.Success;
			// The first pass only collects matching keys, so ControlValues is fully enumerated
			// before any control value is changed.
			IDictionaryEnumerator enumerator = VContext.ControlValues.GetEnumerator();
			ArrayList keyNames = new ArrayList();
			string value = NullDefault.StringDefault;

			while (enumerator.MoveNext())
			{
				value = Converter.CastToString(enumerator.Key);
				// IndexOf matches the text anywhere in the key, not only as a prefix, so any key
				// containing one of these substrings is picked up.
				if (value.IndexOf("eb") != -1 || value.IndexOf("ddb") != -1 || value.IndexOf("cb") != -1)
				{
					keyNames.Add(value);
				}
			}

			foreach (object oValue in keyNames)
			{
				value = Converter.CastToString(oValue);
				// Checked in this order, so a key containing both "eb" and "cb" is blanked as an
				// edit box; e.g. ebGroup is blanked, ddbVarianceComparison becomes "All" (which
				// GetSearchCriteria treats as no variance filter) and cbInDelinquency is
				// unchecked.
				if (value.IndexOf("eb") != -1)
				{
					result += SetControlValueContaining(Converter.CastToString(oValue), NullDefault.StringDefault);
				}
				else if (value.IndexOf("ddb") != -1)
				{
					result += SetControlValueContaining(Converter.CastToString(oValue), "All");
				}
				else if (value.IndexOf("cb") != -1)
				{
					result += SetControlValueContaining(Converter.CastToString(oValue), false);
				}
			}

			return result;
		}

		public Result OnClickSearch()
		{
			Result result = Result.Success;

			// Search only reloads the grid; the filters are read from the controls inside
			// LoadReviewGrid.
			result += LoadReviewGrid();

			return result;
		}

		/// <summary>
		/// Button enableness not dependent on selections. Multi-Selection-Action paradigm.
		/// </summary>
		/// <returns></returns>
		public Result OnClickRecalculateActionButton()
		{
			Result result = Result.Success;

			string message = NullDefault.StringDefault;
			string messageTitle = NullDefault.StringDefault;

			// Refreshes the saved keys from the current grid selection; it throws
			// InvalidOperationException if the grid state cannot be found.
			GetGridSelections();

			List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

			// With no selected rows only a warning is shown and no confirm box opens, so
			// OnConfirmBulkRecalculate is not reached.
			if (selectedKeys.Count > 0)
			{
				message = Strings.LoadLocalString(RecalculationConfirmationMessage, this);
				messageTitle = Strings.LoadLocalString(RecalculationConfirmationTitle, this);

				// Opens a 400 by 300 No/Yes confirm box; the button clicked is passed as
				// clickInput[0] to OnConfirmBulkRecalculate.
				result += this.OpenMessageBox(message,
					CmdShowMessageBox.MessageBoxType.MSG_CONFIRM,
					messageTitle,
					null,
					400,
					300,
					false,
					new EventDelegate(OnConfirmBulkRecalculate),
					CmdShowMessageBox.MessageBoxButton.BUTTON_NO_YES);
			}
			else
			{
				message = Strings.LoadLocalString(NoSelectionMessage, this);
				OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);
			}

			return result;
		}//OnClickRecalculateActionButton

		public Result OnConfirmBulkRecalculate(params object[] clickInput)
		{
			Result result = Result.Success;

			// Only the exact string "Yes" acts; any other answer returns Success without touching
			// the plans.
			if (clickInput[0] != null && Converter.CastToString(clickInput[0]).Equals("Yes"))
				{
					// Keys come from the state saved when the button was clicked, not from the
					// grid as it is now.
					List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

					if (selectedKeys.Count > 0)
					{
						IBudgetBillingPlanCollection bbPlans = ServerApplication.NewComponent<IBudgetBillingPlanCollection>();

						result += bbPlans.RecalculateBudgetedAmountInBulk(selectedKeys);

						string message = NullDefault.StringDefault;

						// This result code is tested before IsSuccess, so it gets the failure
						// message and the grid is not reloaded; other failures show no message and
						// are only returned.
						if (result.HasCode(649723878829993L))
						{
							message = Strings.LoadLocalString(RecalculationFailure, this);
							result += this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);
						}
						else if (result.IsSuccess)
						{
							message = Strings.LoadLocalString(RecalculationSuccess, this);
							result += this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);

						    // Reloading shows the recalculated amounts and rebuilds the grid from
						    // the current filters.
						    result += this.LoadReviewGrid();
						}
						
					}
				}//Yes

			return result;
		}//OnConfirmBulkRecalculate

		/// <summary>
		/// Button enableness not dependent on selections. Multi-Selection-Action paradigm.
		/// </summary>
		/// <returns></returns>
		public Result OnClickRemoveActionButton()
		{
			Result result = Result.Success;

			string message = NullDefault.StringDefault;
			string messageTitle = NullDefault.StringDefault;

			// Same two-step flow as recalculation, with OnConfirmBulkRemoval as the callback.
			GetGridSelections();

			List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

			if (selectedKeys.Count > 0)
			{
				message = Strings.LoadLocalString(RemovalConfirmationMessage, this);
				messageTitle = Strings.LoadLocalString(RemovalConfirmationTitle, this);

				result += this.OpenMessageBox(message,
					CmdShowMessageBox.MessageBoxType.MSG_CONFIRM,
					messageTitle,
					null,
					400,
					300,
					false,
					new EventDelegate(OnConfirmBulkRemoval),
					CmdShowMessageBox.MessageBoxButton.BUTTON_NO_YES);
			}
			else
			{
				message = Strings.LoadLocalString(NoSelectionMessage, this);
				OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);
			}

			return result;
		}//OnClickRemoveActionButton

		public Result OnConfirmBulkRemoval(params object[] clickInput)
		{
			Result result = Result.Success;

			if (clickInput[0] != null && Converter.CastToString(clickInput[0]).Equals("Yes"))
			{
				List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

				if (selectedKeys.Count > 0)
				{
					IBudgetBillingPlanCollection bbPlans = ServerApplication.NewComponent<IBudgetBillingPlanCollection>();

					// The whole key list goes to the collection component in one call; the second
					// argument is passed as null.
					result += bbPlans.RemoveBudgetBillingPlansInBulk(selectedKeys, null);

					string message = NullDefault.StringDefault;

					// The success message and grid reload happen only if removal succeeded; a
					// failed Result is returned with no message shown.
					if (result.IsSuccess)
					{
						message = Strings.LoadLocalString(RemovalSuccess, this);
						result += OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);

						result += this.LoadReviewGrid();
					}
				}
			}

			return result;
		}//OnConfirmBulkRemoval


		/// <summary>
		/// Button enableness not dependent on selections. Multi-Selection-Action paradigm.
		/// </summary>
		/// <returns></returns>
		public Result OnClickSettleActionButton()
		{
			Result result = Result.Success;

			string message = NullDefault.StringDefault;
			string messageTitle = NullDefault.StringDefault;

			// Same two-step flow; on Yes, settlement is handed to a child applet instead of a
			// collection call.
			GetGridSelections();

			List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

			if (selectedKeys.Count > 0)
			{
				message = Strings.LoadLocalString(SettlementConfirmationMessage, this);
				messageTitle = Strings.LoadLocalString(SettlementConfirmationTitle, this);

				result += this.OpenMessageBox(message,
					CmdShowMessageBox.MessageBoxType.MSG_CONFIRM,
					messageTitle,
					null,
					400,
					300,
					false,
					new EventDelegate(OnConfirmBulkSettlements),
					CmdShowMessageBox.MessageBoxButton.BUTTON_NO_YES);
			}
			else
			{
				message = Strings.LoadLocalString(NoSelectionMessage, this);
				OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);
			}


			return result;
		}//OnClickSettleActionButton

		public Result OnConfirmBulkSettlements(params object[] clickInput)
		{
			Result result = Result.Success;

			if (clickInput[0] != null && Converter.CastToString(clickInput[0]).Equals("Yes"))
				{
					List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

					if (selectedKeys.Count > 0)
					{
						// Result is assigned here, not added to, so the outcome of opening the
						// child applet is returned; closing it calls OnCloseBulkSettlementsPopup.
						result = this.CallChildApplet(BulkSettlementsAppletMoniker, new EventDelegate(OnCloseBulkSettlementsPopup), new object[]{selectedKeys});
					}
				}//Yes

			return result;
		}//OnConfirmBulkSettlements

		/// <summary>
		/// Called for completion of the child applet popup, restores ui to required state 
		/// </summary>
		/// <param name="val"> parameters posted by the called object on close of popup </param>
		/// <returns></returns>
		public Result OnCloseBulkSettlementsPopup(params object[] val)
		{
			Result result = Result.Success;

			// Only a first returned value of "Refresh" shows the success message and reloads;
			// closing the popup with no values leaves the grid as it was.
			if (val != null && val.Length > 0 && Converter.CastToString(val[0]).Equals("Refresh"))
			{
				string message = Strings.LoadLocalString(SettlementSuccess, this);
				result += OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);

				result += LoadReviewGrid();
			}

			return result;
		}//OnCloseBulkSettlementsPopup

		/// <summary>
		/// Button enableness is not dependent on selections. Multi-Selection-Action paradigm.
		/// </summary>
		/// <returns></returns>
		public Result OnClickWarnActionButton()
		{
			Result result = Result.Success;

			string message = NullDefault.StringDefault;
			string messageTitle = NullDefault.StringDefault;

			// Same two-step flow, with OnConfirmBulkSendWarningNotice as the callback.
			GetGridSelections();

			List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

			if (selectedKeys.Count > 0)
			{
				message = Strings.LoadLocalString(SendNoticeConfirmationMessage, this);
				messageTitle = Strings.LoadLocalString(SendNoticeConfirmationTitle, this);

				result += this.OpenMessageBox(message,
					CmdShowMessageBox.MessageBoxType.MSG_CONFIRM,
					messageTitle,
					null,
					400,
					300,
					false,
					new EventDelegate(OnConfirmBulkSendWarningNotice),
					CmdShowMessageBox.MessageBoxButton.BUTTON_NO_YES);
			}
			else
			{
				message = Strings.LoadLocalString(NoSelectionMessage, this);
				OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);
			}

			return result;
		}//OnClickWarnActionButton

		public Result OnConfirmBulkSendWarningNotice(params object[] clickInput)
		{
			Result result = Result.Success;

			if (clickInput[0] != null && Converter.CastToString(clickInput[0]).Equals("Yes"))
			{
				List<int> selectedKeys = GetStateValue<List<int>>(selectionKeysState);

				if (selectedKeys.Count > 0)
				{
					IBudgetBillingPlanCollection bbPlans = ServerApplication.NewComponent<IBudgetBillingPlanCollection>();

					// Sends the removal warning notice for every selected plan in one call;
					// success leads to a message and a grid reload.
					result += bbPlans.SendRemovalWarningNoticeInBulk(selectedKeys);

					string message = NullDefault.StringDefault;

					if (result.IsSuccess)
					{
						message = Strings.LoadLocalString(SendNoticeSuccess, this);
						result += OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.MSG_WARNING);

						result += this.LoadReviewGrid();
					}
				}
			}//Yes

			return result;
		}//OnConfirmBulkSendWarningNotice

		public Result LoadReviewGrid()
		{
			Result result = Result.Success;
			// Builds the where clause, asks the collection for a pager over the matching plans,
			// attaches paging handlers and binds the pager to the grid.
			IBudgetBillingPlanCollection bbPlans = ServerApplication.NewComponent<IBudgetBillingPlanCollection>();

			string whereClause = NullDefault.StringDefault;
			FreeFormPager planPager = null;

			// If building the criteria fails, no query is run and the grid keeps its old data.
			result += GetSearchCriteria(out whereClause);

			if (result.IsSuccess)
			{
				// planPager starts as null and is filled in by the component through ref; it is
				// used below only if this call succeeded.
				result += bbPlans.GetActivePlanYearSummary(whereClause, ref planPager);
			}

			if (result.IsSuccess)
			{
				// BeforePage sets the sort before a page is fetched; AfterPage adds the computed
				// columns to each fetched page.
				planPager.AfterPage += OnAfterGridPage;
				planPager.BeforePage += OnBeforeGridPage;

				Grid gdBudgetBillingPlans = this.FindControl<Grid>(BBPlanGrid);

				// With the live Grid control the pager is bound directly; otherwise only the
				// stored GridState is updated, and that path also clears selections so rows
				// selected before the reload are no longer selected.
				if (gdBudgetBillingPlans != null)
				{
					gdBudgetBillingPlans.AddData(planPager);
					// BBPlanDelegate runs at render time to color the variance cells.
					gdBudgetBillingPlans.State.OnRender = BBPlanDelegate;
				}
				else
				{
					GridState grid = GetControlValContaining<GridState>(BBPlanGrid);

					grid.AddData(planPager);
					grid.OnRender = BBPlanDelegate;
					grid.ClearSelections();
				}
			}

			return result;
		}//LoadReviewGrid

		public void BBPlanDelegate(GridState grid)
		{
			Result result = Result.Success;
			// The grid's data source is cast to DataViewPager, and the coloring works on its
			// underlying DataTable; the Result is not returned to the caller.
			DataTable bbPlans = ((DataViewPager)grid.DataSource).Table.DataTable;

			result += PopulateBBPlanGrid(grid, bbPlans);
		}//BBPlanDelegate

		public void OnAfterGridPage(object sender, PagerEventArgs e)
		{
			// Adds four columns that the summary query does not return and fills them row by row.
			FreeFormPager ffp = (FreeFormPager)e.Pager;
			
			#region Add Additional Columns
			// DataTable.Columns.Add throws if a column with that name already exists, so this
			// relies on each page arriving in a table without these columns.
			ffp.DataTable.Columns.Add("AccountBalance", typeof(decimal));
			ffp.DataTable.Columns.Add("PastDueBalance", typeof(decimal));
			ffp.DataTable.Columns.Add("LastRecalculationDate", typeof(DateTime));
			ffp.DataTable.Columns.Add("ActualPercentString", typeof(string));
			// Accepts the schema change before the rows are filled in.
			ffp.DataTable.AcceptChanges();
			#endregion

			#region Update subset of Additional Columns
			foreach (DataRow dr in ffp.DataTable.Rows)
			{
				//Account AccountBalance
				IAccount account = ServerApplication.NewComponent<IAccount>();
				account.AccountKey = Converter.CastToInt(dr["AccountKey"]);
				account.Load().Assert();

				dr["AccountBalance"] = account.TotalBalance;
				dr["PastDueBalance"] = account.PastDueBalance;

				//Most Recent Calc
				IBudgetBillingPlan bbPlan = ServerApplication.NewComponent<IBudgetBillingPlan>();
				bbPlan.BudgetBillingPlanKey = Converter.CastToInt(dr["BudgetBillingPlanKey"]);
				bbPlan.LoadByKey().Assert();

				dr["LastRecalculationDate"] = bbPlan.LastRecalculationDate;

				//Actual Percent %
				if (Converter.CastToInt(dr["ActualPercent"]) == 0)
				{
					dr["ActualPercentString"] = NullDefault.StringDefault;
				}
				else
				{
					dr["ActualPercentString"] = Converter.CastToInt(dr["ActualPercent"]).ToString();
				}

				#region AccountStatus Coversion to more readable format
				// AccountStatus holds a one-character code; its first character's code point is
				// looked up in the AccountStatus enum, e.g. "A" looks up value 65, and
				// Enum.GetName yields null when no member has that value.
				string sInitialStatus = dr["AccountStatus"].ToString();

				if (!sInitialStatus.IsNullOrWhitespace())
				{
					dr["AccountStatus"] = Enum.GetName(typeof(AccountStatus), char.ConvertToUtf32(sInitialStatus, 0));
				}
				#endregion
			}
			#endregion

			// Accepts the filled values so the table shows no pending changes.
			ffp.DataTable.AcceptChanges();
		}//OnAfterGridPage

		public void OnBeforeGridPage(object sender, PagerEventArgs e)
		{
			Result result = Result.Success;

			try
			{
				// Turns the pager's first sort field into ORDER BY text only when it equals a grid
				// column ID; a field matching no column leaves OrderBy unchanged.
				GridState grid = GetControlValContaining<GridState>(BBPlanGrid);

				FreeFormPager pager = sender as FreeFormPager;

				#region Sorting
				if (pager != null && pager.CurrentSort != null && pager.CurrentSort.Length > 0)
				{
					string currentFieldName = pager.CurrentSort[0].Field;

					foreach (GridColumn gcol in grid.Columns)
					{
						if (currentFieldName == gcol.ID)
						{
							if (pager.CurrentSort[0].Direction == OrderByDirection.Ascending)
							{
								// For a column with ID NextSettlementDate sorted ascending this
								// gives " ORDER BY NextSettlementDate ASC".
								pager.OrderBy = string.Format(BudgetBillingReviewApplet._SortAsc, gcol.ID);
							}
							else
							{
								pager.OrderBy = string.Format(BudgetBillingReviewApplet._SortDesc, gcol.ID);
							}

							break;
						}
					}
				}
				#endregion
			}
			catch (Exception e1)
			{
				// Any exception becomes an error Result with code -1, which is then thrown as a
				// ResultException so the page fetch stops.
				result = new Result(-1L, ResultSeverity.Error, e1);
			}

			if (!result.IsSuccess)
			{
				throw new ResultException(result );
			}
		}//OnBeforeGridPage

		#endregion

		#region Private Methods

		/// <summary>
		/// Starts from the plan status condition and appends one AND term per filled-in control,
		/// e.g. with only plan code BB1 entered: status condition AND upper-case plan setup equals
		/// 'BB1'.
		/// </summary>
		private Result GetSearchCriteria(out string whereClause)
		{
			Result result = Result.Success;

			whereClause = NullDefault.StringDefault;

			//Budget Billing Plan must be active to qualify
			whereClause += " (" + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"BudgetBillingPlan.Status", "'A'");
			whereClause += " OR ( " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"BudgetBillingPlan.Status", "'I'") 
				+ @" AND BudgetBillingPlan.PlanStartDate <=" + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderCurrentDateFunction()+ @" )";

			whereClause += " )";

			//InDelinqency CheckBox 
			bool isCheckedInDelinquency = Convert.ToBoolean(GetControlValueContaining(InDelinquencyCheckBox));

			if (isCheckedInDelinquency)
			{
				whereClause += " AND " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"ACCOUNT.DELINQUENCYFLAG", "'Y'");
			}

			//BBPlanCode
			string planCode = Converter.CastToString(GetControlValueContaining(PlanCodeEditBox));

			if (!String.IsNullOrWhiteSpace(planCode))
			{
				// Single quotes are doubled before quoting, so O'Neil becomes 'O''Neil'; the same
				// applies to each text filter below.
				whereClause += " AND " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"BudgetBillingPlan.BudgetBillingPlanSetup", ComparisonOperator.Equal, @"'" + planCode.Replace("'", "''") + @"'");
			}

			//AccountClass
			string acctClass = Converter.CastToString(GetControlValueContaining(AccountClassEditBox));

			if (!String.IsNullOrWhiteSpace(acctClass))
			{
				whereClause += " AND " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"Account.AcctClass", ComparisonOperator.Equal, @"'" + acctClass.Replace("'", "''") + @"'");
			}

			//BillingCIcle
			string billToCycle = Converter.CastToString(GetControlValueContaining(BillingCycleEditBox));

			if (!String.IsNullOrWhiteSpace(billToCycle))
			{
				whereClause += " AND " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"Account.BillingCycle", ComparisonOperator.Equal, @"'" + billToCycle.Replace("'", "''") + @"'");
			}

			//Group
			string group = Converter.CastToString(GetControlValueContaining(GroupEditBox));

			if (!String.IsNullOrWhiteSpace(group))
			{
				whereClause += " AND " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"Account.AcctGrp", ComparisonOperator.Equal, @"'" + group.Replace("'", "''") + @"'");
			}

			//Subgroup
			string subGroup = Converter.CastToString(GetControlValueContaining(SubgroupEditBox));

			if (!String.IsNullOrWhiteSpace(subGroup))
			{
				whereClause += " AND " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"Account.AcctSubGrp", ComparisonOperator.Equal, @"'" + subGroup.Replace("'", "''") + @"'");
			}

			//BillingStatus
			string billingStatus = Converter.CastToString(GetControlValueContaining(BillingStatusEditBox));

			if (!String.IsNullOrWhiteSpace(billingStatus))
			{
				whereClause += " AND " + Welririx.Core.Data.Provider.Dialect.Dialect.Current.RenderUpperExpression(@"Account.BlngStat", ComparisonOperator.Equal, @"'" + billingStatus.Replace("'", "''") + @"'");
			}

			//Next Settlement Date
			DateTime nextSettlmentDateFrom = Convert.ToDateTime(GetControlValueContaining(NextSettlementDateFromEditBox));

			if (nextSettlmentDateFrom != NullDefault.DateTimeDefault)
			{
				whereClause += " AND BudgetBillingPlan.NextSettlementDate >=" + FormatDateTimeToString(nextSettlmentDateFrom, this.CurrentUser.GetProvider().PlatformVendor);
			}

			DateTime nextSettlmentDateTo = Convert.ToDateTime(GetControlValueContaining(NextSettlementDateToEditBox));

			if (nextSettlmentDateTo != NullDefault.DateTimeDefault)
			{
				whereClause += " AND BudgetBillingPlan.NextSettlementDate <=" + FormatDateTimeToString(nextSettlmentDateTo, this.CurrentUser.GetProvider().PlatformVendor);
			}

			//Next Recalc Date
			DateTime nextRecalculationDateFrom = Convert.ToDateTime(GetControlValueContaining(NextRecalculationDateFromEditBox));

			if (nextRecalculationDateFrom != NullDefault.DateTimeDefault)
			{
				whereClause += " AND BudgetBillingPlan.NextRecalculationDate >=" + FormatDateTimeToString(nextRecalculationDateFrom, this.CurrentUser.GetProvider().PlatformVendor);
			}

			DateTime nextRecalculationDateTo = Convert.ToDateTime(GetControlValueContaining(NextRecalculationDateToEditBox));

			if (nextRecalculationDateTo != NullDefault.DateTimeDefault)
			{
				whereClause += " AND BudgetBillingPlan.NextRecalculationDate <=" + FormatDateTimeToString(nextRecalculationDateTo, this.CurrentUser.GetProvider().PlatformVendor);
			}

			// Variance >, <
			object severity = GetControlValueContaining(VarianceComparisonDropDownBox);

			// A null value or "All" in any case adds nothing; any other value requires
			// ActualPercent above zero, and only the three SEVERITY values add a threshold pair.
			if (severity != null && !(Converter.CastToString(severity).ToUpper().Equals(("ALL"))))
			{
				String sVariance = Converter.CastToString(severity);

				// Variance Filter
				if (!sVariance.ToUpper().Equals("ALL"))
				{
					whereClause += " AND PlanBalances.ActualPercent > 0 ";

					if (sVariance.ToUpper().Equals("SEVERITY1"))
					{
						// For example, with High 110 and Low 90, a plan at 115 or 85 qualifies and
						// one at 100 does not.
						whereClause += " AND ( PlanBalances.ActualPercent >= BBPlanSetup.HighVariancePercentage ";
						whereClause += " OR PlanBalances.ActualPercent <= BBPlanSetup.LowVariancePercentage ) ";
					}
					else if (sVariance.ToUpper().Equals("SEVERITY2"))
					{
						// The same test against the second-level thresholds.
						whereClause += " AND ( PlanBalances.ActualPercent >= BBPlanSetup.HigherVariancePercentage ";
						whereClause += " OR PlanBalances.ActualPercent <= BBPlanSetup.LowerVariancePercentage ) ";
					}
					else if (sVariance.ToUpper().Equals("SEVERITY3"))
					{
						// The same test against the third-level thresholds.
						whereClause += " AND ( PlanBalances.ActualPercent >= BBPlanSetup.HighestVariancePercentage ";
						whereClause += " OR PlanBalances.ActualPercent <= BBPlanSetup.LowestVariancePercentage ) ";
					}

				}//not ALL
			}

			return result;
		}//GetSearchCriteria


		/// <summary>
		/// Renders a date literal for the active vendor; vendors other than these two get
		/// NullDefault.StringDefault.
		/// </summary>
		private string FormatDateTimeToString(DateTime value, PlatformVendor vendor)
		{
			string result = NullDefault.StringDefault;

			if (vendor == PlatformVendor.MSSqlServer)
			{
				// Uses DateTime's default ToString, so the literal follows the current culture's
				// date format.
				result = @" '" + value + "'";
			}
			else if (vendor == PlatformVendor.Oracle)
			{
				// The .NET pattern and the TO_DATE mask match field for field, e.g. 2:05 PM
				// renders as 02:05:00 PM against hh:mi:ss AM.
				result = @" TO_DATE('" + value.ToString("MM/dd/yyyy hh:mm:ss tt") + "', 'mm/dd/yyyy hh:mi:ss AM') ";
			}

			return result;
		}//FormatDateTimeToString

		/// <summary>
		/// Get grid selections from the grid and set them to the list state
		/// </summary>
		private void GetGridSelections()
		{
			// Reads BudgetBillingPlanKey from each selected row; the finally block saves the list
			// even if parsing throws, so state then holds the keys read before the failure.
			List<int> keys = new List<int>();
			GridState grid = GetControlValContaining<GridState>(BBPlanGrid);

			if (grid == null)
				throw new InvalidOperationException("Grid does not exist for the review operation");

			try
			{
				if (grid.SelectedRows.Count > 0)
				{
					foreach (GridState.GridRow gr in grid.SelectedRows)
					{
						// A row is skipped when the grid has no PrimaryColumn; otherwise the key
						// is read from the BudgetBillingPlanKey cell, whatever the primary column
						// is.
						if(grid.PrimaryColumn != null)
						keys.Add(Int32.Parse(gr.Cells["BudgetBillingPlanKey"].Value.ToString()));
					}
				}
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Failed operation in GetGridSelections()", e);
			}
			finally
			{
				SaveStateValue(selectionKeysState, keys);
			}
		}//GetGridSelections

		/// <summary> Only applicable to BB Plans grid. Works off of the existing grid state </summary>
		/// <param name="gridState"></param>
		/// <param name="tableBBPlans"></param>
		/// <returns></returns>
		private Result PopulateBBPlanGrid(GridState gridState, DataTable tableBBPlans)
		{
			Result result = Result.Success;

			// Clears colors left from earlier data before new ones are assigned.
			gridState.ClearCellAttributes();

			if (gridState != null)
			{
				//It is necessary to tell the DataTable to sort by the numeric version of the Percent Value column
				//as that column is returning a formatted string for the display so as to have the ability to format the
				//percentage for FilterComparison Operator < and >.
				//Sort by DataTable DefaultView
				tableBBPlans.DefaultView.Sort =  "ActualPercent DESC";

				foreach (DataRow row in tableBBPlans.Rows)
				{
					// The key column value identifies the grid row whose ActualPercentString cell
					// is colored.
					result += AssignColorsToVariancePercentColumn(row, gridState, "BudgetBillingPlanKey");
				}
			}

			return result;
		}//PopulateBBPlanGrid

		/// <summary>
		/// Assigns a Background and Text color to the column based upon the limits contained within the datatable row.
		/// 
		/// Prerequisite: For the datatable passed in, the sort order has already been set to ordered Descending on the numeric percentage column.
		/// </summary>
		/// <param name="BBPlan"></param>
		/// <param name="gridState"></param>
		/// <returns></returns>
		private Result AssignColorsToVariancePercentColumn(DataRow BBPlan, GridState gridState, string keycolumn)
		{
			Result result = Result.Success;
			// NullDefault.IntDefault means no color chosen, and only colors that differ from it
			// are applied below.
			int foreColor = NullDefault.IntDefault;
			int backColor = NullDefault.IntDefault;

			try
			{
				//format, convert, parse the DB values that were crammed into strings into ints.
				int iHigh_ForeColorValue = Converter.CastToInt(BBPlan["HighText"]);
				int iHigh_BackColorValue = Converter.CastToInt(BBPlan["HighBackground"]);
				int iHigher_ForeColorValue = Converter.CastToInt(BBPlan["HigherText"]);
				int iHigher_BackColorValue = Converter.CastToInt(BBPlan["HigherBackground"]);
				int iHighest_ForeColorValue = Converter.CastToInt(BBPlan["HighestText"]);
				int iHighest_BackColorValue = Converter.CastToInt(BBPlan["HighestBackground"]);
				int iLow_ForeColorValue = Converter.CastToInt(BBPlan["LowText"]);
				int iLow_BackColorValue = Converter.CastToInt(BBPlan["LowBackground"]);
				int iLower_ForeColorValue = Converter.CastToInt(BBPlan["LowerText"]);
				int iLower_BackColorValue = Converter.CastToInt(BBPlan["LowerBackground"]);
				int iLowest_ForeColorValue = Converter.CastToInt(BBPlan["LowestText"]);
				int iLowest_BackColorValue = Converter.CastToInt(BBPlan["LowestBackground"]);
				int iHighVariance = Converter.CastToInt(BBPlan["HighVariancePercentage"]);
				int iHigherVariance = Converter.CastToInt(BBPlan["HigherVariancePercentage"]);
				int iHighestVariance = Converter.CastToInt(BBPlan["HighestVariancePercentage"]);
				int iLowVariance = Converter.CastToInt(BBPlan["LowVariancePercentage"]);
				int iLowerVariance = Converter.CastToInt(BBPlan["LowerVariancePercentage"]);
				int iLowestVariance = Converter.CastToInt(BBPlan["LowestVariancePercentage"]);
				int iActualPercent = Converter.CastToInt(BBPlan["ActualPercent"]);


					// A percent of zero or below gets no color, matching the blank
					// ActualPercentString shown for zero.
					if (iActualPercent > 0)
					{
						//if threshold/range1 limit exists
						if (iActualPercent >= iHighVariance && iActualPercent < iHigherVariance)
						{
							foreColor = iHigh_ForeColorValue;
							backColor = iHigh_BackColorValue;
						}
						//if threshold/range2 limit exists, if variance value between 1st and 2nd limit
						else if (iActualPercent >= iHigherVariance && iActualPercent < iHighestVariance)
						{
							foreColor = iHigher_ForeColorValue;
							backColor = iHigher_BackColorValue;
						}
						//if threshold/range3 limit exists, if variance value above 2nd limit
						else if (iActualPercent >= iHighestVariance)
						{
							foreColor = iHighest_ForeColorValue;
							backColor = iHighest_BackColorValue;
						}
						//if threshold/range1 limit exists
						else if (iActualPercent <= iLowVariance && iActualPercent > iLowerVariance)
						{
							foreColor = iLow_ForeColorValue;
							backColor = iLow_BackColorValue;
						}
						//if threshold/range2 limit exists, if variance value between 1st and 2nd limit
						else if (iActualPercent <= iLowerVariance && iActualPercent > iLowestVariance)
						{
							foreColor = iLower_ForeColorValue;
							backColor = iLower_BackColorValue;
						}
						//if threshold/range3 limit exists, if variance value below 2nd limit
						else if (iActualPercent <= iLowestVariance)
						{
							foreColor = iLowest_ForeColorValue;
							backColor = iLowest_BackColorValue;
						}

					}

				// Cells are addressed by the row's key as a string and the column name
				// ActualPercentString.
				if (backColor != NullDefault.IntDefault)
					gridState.SetCellBackground(Converter.CastToString(BBPlan[keycolumn]), "ActualPercentString",
						IntToColor(backColor));

				if (foreColor != NullDefault.IntDefault)
					gridState.SetCellForeground(Converter.CastToString(BBPlan[keycolumn]), "ActualPercentString",
						IntToColor(foreColor));
			}
			catch (Exception e)
			{
				// Any failure here is wrapped in InvalidOperationException, so one bad row stops
				// coloring for the rest of the table.
				throw new InvalidOperationException("Error in AssignColorsToVariancePercentColumn() ", e);
			}

			return result;
		}//AssignColorsToVariancePercentColumn

		private System.Drawing.Color IntToColor(int p_iValue)
		{
			// The integer is turned into its decimal string and passed to WebColorConverter, whose
			// result is cast to System.Drawing.Color.
			return (System.Drawing.Color)(new System.Web.UI.WebControls.WebColorConverter()).ConvertFrom(Converter.CastToString(p_iValue));
		}
		#endregion
	} // Applet: BudgetBillingReviewApplet
} // NameSpace Welririx.Billing
