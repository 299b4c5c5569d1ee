// Stand-in for the other modules of the product that the budget billing module calls: accounts,
// bills, bill types, employees, account code tables, correspondence setups, comments and formulas.
// Small working replacements over their own tables (stubs/modules.sql). Not the vendor's code.
using System;
using System.Data;
using System.Linq.Expressions;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Criteria;

namespace Welririx.Core.Business
{
	public interface IComments
	{
		string Text { get; set; }

		Result SaveComments();
	}

	public interface IFormulaHandler
	{
		int HandlerKey { get; set; }

		string HandlerDisplayName { get; set; }

		Result Clear();
	}
}

namespace Welririx.UI.Web
{
	using Welririx.Core.Business;

	public class AppletUtilities
	{
		/// <summary>Finds a formula of the event by its name (formulas module, table Formula).</summary>
		public Result ValidateFormula(UserContext user, string componentMoniker, string eventName, string displayName, out int handlerKey, out string handlerDisplayName)
		{
			DataTable rows = DataProvider.Current.Query("SELECT FormulaKey, Name FROM Formula WHERE EventName = @p0 AND UPPER(Name) = UPPER(@p1)", eventName, displayName.Trim());
			handlerKey = NullDefault.IntDefault;
			handlerDisplayName = displayName;
			if (rows.Rows.Count == 0)
			{
				return new Result(this, 1, ResultSeverity.Error, "No formula " + displayName + " for " + eventName + ".");
			}
			handlerKey = Convert.ToInt32(rows.Rows[0][0]);
			handlerDisplayName = Convert.ToString(rows.Rows[0][1]);
			return Result.Success;
		}
	}
}

namespace Welririx.Core.Correspondence
{
	public interface ICorrespondenceProcessSetup
	{
		int CorrespondenceProcessSetupKey { get; set; }

		string Name { get; }

		Result LoadByKey();
	}

	/// <summary>A correspondence (notice) setup of the correspondence module.</summary>
	public class CorrespondenceProcessSetup : ICorrespondenceProcessSetup
	{
		public CorrespondenceProcessSetup()
		{
			Name = NullDefault.StringDefault;
		}

		public int CorrespondenceProcessSetupKey { get; set; }

		public string Name { get; private set; }

		public string CorrespondenceType { get; private set; }

		public Result LoadByKey()
		{
			DataTable rows = DataProvider.Current.Query("SELECT Name, CorrespondenceType FROM CorrespondenceProcessSetup WHERE CorrespondenceProcessSetupKey = @p0", CorrespondenceProcessSetupKey);
			if (rows.Rows.Count == 0)
			{
				return new Result(this, 0, ResultSeverity.NoDataFound, "No correspondence setup " + CorrespondenceProcessSetupKey);
			}
			Name = (string)rows.Rows[0][0];
			CorrespondenceType = (string)rows.Rows[0][1];
			return Result.Success;
		}

		/// <summary>Sends the notice to an account: a row of the Correspondence table, dated today.</summary>
		public Result Send(int accountKey)
		{
			DataProvider.Current.Execute("INSERT INTO Correspondence (CorrespondenceProcessSetupKey, AccountKey, SentDate) VALUES (@p0, @p1, @p2)", CorrespondenceProcessSetupKey, accountKey, DateTime.Today);
			return Result.Success;
		}
	}
}

namespace Welririx.EventMaintenance
{
	using Welririx.Core.Business;

	/// <summary>A formula of the formulas module (table Formula); a key above 1 means one is set.</summary>
	public class FormulaHandler : IFormulaHandler
	{
		public FormulaHandler()
		{
			Clear();
		}

		public int HandlerKey { get; set; }

		public string HandlerDisplayName { get; set; }

		public Result Clear()
		{
			HandlerKey = NullDefault.IntDefault;
			HandlerDisplayName = NullDefault.StringDefault;
			return Result.Success;
		}

		/// <summary>Loads the formula of the key (none for a key of 1 or less).</summary>
		public Result Load(int key)
		{
			Clear();
			HandlerKey = key;
			if (key > 1)
			{
				HandlerDisplayName = Converter.CastToString(DataProvider.Current.Scalar("SELECT Name FROM Formula WHERE FormulaKey = @p0", key));
			}
			return Result.Success;
		}
	}
}

namespace Welririx.Resources
{
	public interface IEmployee
	{
		string EmployeeID { get; set; }

		string Name { get; }

		Result LoadByID();
	}

	/// <summary>An employee of the employees module (table employee).</summary>
	public class Employee : IEmployee
	{
		public Employee()
		{
			EmployeeID = NullDefault.StringDefault;
			Name = NullDefault.StringDefault;
		}

		public string EmployeeID { get; set; }

		public string Name { get; private set; }

		public Result LoadByID()
		{
			object name = DataProvider.Current.Scalar("SELECT Name FROM Employee WHERE EmployeeID = @p0", EmployeeID);
			Name = Converter.CastToString(name);
			return name == null ? new Result(this, 0, ResultSeverity.NoDataFound, "No employee " + EmployeeID) : Result.Success;
		}
	}
}

namespace Welririx.Billing
{
	public interface IAccount
	{
		int AccountKey { get; set; }

		decimal TotalBalance { get; }

		decimal PastDueBalance { get; }

		Result Load();
	}

	/// <summary>The account statuses, valued by their one-letter codes.</summary>
	public enum AccountStatus
	{
		Active = 'A',
		Inactive = 'I',
		Closed = 'C',
	}

	public interface IBill
	{
		DateTime BillDate { get; }
	}

	public interface IBillCollection
	{
		Result SetOrderBy<T>(Expression<Func<T, OrderBy>> orderBy);
	}

	public interface IBillType
	{
		string BillType { get; set; }

		int BillTypeKey { get; set; }
	}

	/// <summary>An account code table entry (group, subgroup, class, area, billing cycle), keyed by Code.</summary>
	public interface ICodeTableEntry
	{
		string Code { get; set; }

		Result LoadByKey();
	}

	public interface IAccountGroup : ICodeTableEntry
	{
	}

	public interface ISubGroup : ICodeTableEntry
	{
	}

	public interface IClass : ICodeTableEntry
	{
	}

	public interface IArea : ICodeTableEntry
	{
	}

	public interface ICycle : ICodeTableEntry
	{
	}

	/// <summary>An entry of an account code table; an unknown code loads no data.</summary>
	public abstract class CodeTableEntry : ICodeTableEntry
	{
		private readonly string table;

		protected CodeTableEntry(string table)
		{
			this.table = table;
			Code = NullDefault.StringDefault;
		}

		public string Code { get; set; }

		public Result LoadByKey()
		{
			return DataProvider.Current.Scalar("SELECT Code FROM " + table + " WHERE Code = @p0", Code) == null
				? new Result(this, 0, ResultSeverity.NoDataFound, "No " + table + " " + Code) : Result.Success;
		}
	}

	public class AccountGroup : CodeTableEntry, IAccountGroup
	{
		public AccountGroup() : base("AccountGroup")
		{
		}
	}

	public class SubGroup : CodeTableEntry, ISubGroup
	{
		public SubGroup() : base("SubGroup")
		{
		}
	}

	public class AccountClass : CodeTableEntry, IClass
	{
		public AccountClass() : base("AccountClass")
		{
		}
	}

	public class AccountArea : CodeTableEntry, IArea
	{
		public AccountArea() : base("AccountArea")
		{
		}
	}

	public class BillingCycle : CodeTableEntry, ICycle
	{
		public BillingCycle() : base("BillingCycle")
		{
		}
	}
}
