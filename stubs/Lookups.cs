// Stand-ins for the other modules' lookup popups the budget billing applets open: formulas
// (formulas module), correspondence setups (correspondence module) and bill types (bill types
// module). Each lists its rows in the grid gdLookup and closes with the chosen row as its caller
// reads it. Not the vendor's code.
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	public abstract class LookupApplet : ChildVisualApplet
	{
		private string select;
		private object[] values;

		protected Result Open(string title, string select, params object[] values)
		{
			this.select = select;
			this.values = values;
			return OpenModalWindow(PageUrl, 500, 400, title);
		}

		protected override Result InitialLoad()
		{
			FindControl<Grid>("gdLookup").AddData(new FreeFormPager(select, string.Empty, values));
			return Result.Success;
		}

		/// <summary>The values the popup closes with for the chosen row.</summary>
		protected abstract object[] Chosen(GridState rows);

		public Result OnClickSelect()
		{
			GridState rows = (GridState)GetControlValue("gdLookup");
			return rows.SelectedRows.Count == 0 ? new Result(this, 1, ResultSeverity.Error, "Select a row.") : CloseModalView(true, Chosen(rows));
		}
	}
}

namespace Welririx.EventMaintenance
{
	/// <summary>The formulas of an event.</summary>
	public class FormulaPopupApplet : LookupApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/FormulaPopup.aspx"; }
		}

		public Result InitView(bool isSelection, string componentMoniker, string eventName, int formulaKey, string title, int x, int y, int z)
		{
			return Open(title, "SELECT FormulaKey, Name, Expression FROM Formula WHERE EventName = @p0 ORDER BY Name", eventName);
		}

		protected override object[] Chosen(GridState rows)
		{
			return new[] { rows.SelectedRows[0].Cells["FormulaKey"].Value, rows.SelectedRows[0].Cells["Name"].Value };
		}
	}
}

namespace Welririx.Core.Correspondence
{
	/// <summary>The correspondence setups; filter 9 lists the removal notice types (BPBSt, BPBSn).</summary>
	public class CorrespondenceSetupLookupApplet : LookupApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/CorrespondenceSetupLookup.aspx"; }
		}

		public Result InitView(bool isSelection, int correspondenceProcessSetupKey, int filter)
		{
			return Open("Correspondence Setups", "SELECT CorrespondenceProcessSetupKey, Name, CorrespondenceType FROM CorrespondenceProcessSetup"
				+ (filter == 9 ? " WHERE CorrespondenceType IN ('BPBSt', 'BPBSn')" : string.Empty) + " ORDER BY Name");
		}

		protected override object[] Chosen(GridState rows)
		{
			return new[] { rows.SelectedRows[0].Cells["CorrespondenceProcessSetupKey"].Value };
		}
	}
}

namespace Welririx.Billing
{
	/// <summary>The bill types; closes with the grid state, whose selected row has BillType and BillTypeKey.</summary>
	public class TransactionLookupBillTypePopupApplet : LookupApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/BillTypeLookup.aspx"; }
		}

		public Result InitView(string currentBillType)
		{
			return Open("Bill Types", "SELECT BillTypeKey, BillType, Description FROM BillType ORDER BY BillType");
		}

		protected override object[] Chosen(GridState rows)
		{
			return new object[] { rows };
		}
	}
}

namespace Welririx.Billing
{
	/// <summary>The account viewer of the accounts module: shows the account until closed.</summary>
	public class AccountInformationViewerApplet : ChildVisualApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/AccountInformationViewer.aspx"; }
		}

		public Result InitView(int accountKey)
		{
			Account account = new Account { AccountKey = accountKey };
			CompList.Add(account, "account");
			return account.Load() + OpenModalWindow(PageUrl, 600, 400, "Account");
		}
	}

	/// <summary>The bill viewer of the bills module: shows the bill until closed.</summary>
	public class BillInfoViewerApplet : ChildVisualApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/BillInfoViewer.aspx"; }
		}

		public Result InitView(int billKey)
		{
			BillCollection bills = new BillCollection();
			Result result = bills.Load("BillKey", billKey);
			CompList.Add(bills.FirstOrDefault(), "bill");
			return result + OpenModalWindow(PageUrl, 600, 400, "Bill");
		}
	}
}
