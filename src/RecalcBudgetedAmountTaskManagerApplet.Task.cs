using Welririx.Core;

namespace Welririx.Billing
{
	public sealed partial class RecalcBudgetedAmountTaskManagerApplet
	{
		/// <summary>
		/// Initialize the view: the stored condition is taken through TaskConfig; a new task, which has
		/// none, gets a reset condition. Then the task control is opened.
		/// </summary>
		/// <param name="key">CalendarSchedule Key</param>
		/// <param name="id">Applet Id</param>
		/// <param name="config">Configuration xml in string</param>
		/// <param name="taskKey">Task Key</param>
		/// <param name="extra">Not used</param>
		/// <returns>Success or Failure</returns>
		public Result InitViewEx(object key, string id, string config, int taskKey, object extra)
		{
			Result result = Result.Success;

			TaskConfig = config ?? NullDefault.StringDefault;
			if (RecalcBudgetedAmountRunConfig == null)
			{
				RecalcBudgetedAmountRunConfig = new RecalcBudgetedAmountRunTaskCondition();
				result += SetRecalcBudgetedAmountRunTaskCondition();
			}

			result += SetViewPage(PageUrl);
			return result;
		}
	}
}
