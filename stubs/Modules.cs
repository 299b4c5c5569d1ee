// Stand-in for the other modules of the product that the budget billing module calls: accounts,
// bills, bill types, employees, account code tables, correspondence setups, comments and formulas.
// Small working replacements over their own tables (stubs/modules.sql). Not the vendor's code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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

		/// <summary>
		/// The formula's value for an account: its expression over the account's figures [TotalBalance],
		/// [PastDueBalance], [CreditRating] and [AverageBill] (its last 12 bills), computed by DataTable.
		/// </summary>
		public Result Evaluate(int accountKey, out decimal value)
		{
			DataRow figures = DataProvider.Current.Query("SELECT a.TotalBalance, a.PastDueBalance, a.CreditRating, "
				+ "COALESCE((SELECT AVG(Amount) FROM (SELECT Amount FROM Bill WHERE AccountKey = a.AccountKey ORDER BY BillDate DESC LIMIT 12) b), 0) AS AverageBill "
				+ "FROM Account a WHERE a.AccountKey = @p0", accountKey).Rows[0];
			string expression = Converter.CastToString(DataProvider.Current.Scalar("SELECT Expression FROM Formula WHERE FormulaKey = @p0", HandlerKey));
			foreach (DataColumn figure in figures.Table.Columns)
			{
				expression = System.Text.RegularExpressions.Regex.Replace(expression, @"\[" + figure.ColumnName + @"\]", Convert.ToString(figures[figure], System.Globalization.CultureInfo.InvariantCulture), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
			value = Convert.ToDecimal(new DataTable().Compute(expression, null));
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
	using Welririx.Core.Business;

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

	/// <summary>An account of the accounts module (table Account).</summary>
	public class Account : IAccount
	{
		public Account()
		{
			AccountNumber = AccountStatus = BlngStat = DelinquencyFlag = NullDefault.StringDefault;
		}

		public int AccountKey { get; set; }

		public string AccountNumber { get; set; }

		/// <summary>The one-letter status (see AccountStatus).</summary>
		public string AccountStatus { get; set; }

		/// <summary>The billing status; "B" while a bill run is under way.</summary>
		public string BlngStat { get; set; }

		public string DelinquencyFlag { get; set; }

		public int CreditRating { get; set; }

		public decimal TotalBalance { get; set; }

		public decimal PastDueBalance { get; set; }

		public Result Load()
		{
			DataTable rows = DataProvider.Current.Query("SELECT * FROM Account WHERE AccountKey = @p0", AccountKey);
			if (rows.Rows.Count == 0)
			{
				return new Result(this, 0, ResultSeverity.NoDataFound, "No account " + AccountKey);
			}
			DataRow row = rows.Rows[0];
			AccountNumber = (string)row["AccountNumber"];
			AccountStatus = ((string)row["AccountStatus"]).Trim();
			BlngStat = (string)row["BlngStat"];
			DelinquencyFlag = ((string)row["DelinquencyFlag"]).Trim();
			CreditRating = (int)row["CreditRating"];
			TotalBalance = (decimal)row["TotalBalance"];
			PastDueBalance = (decimal)row["PastDueBalance"];
			return Result.Success;
		}
	}

	public interface IBill
	{
		DateTime BillDate { get; }
	}

	/// <summary>A bill of the bills module: the period's actual charges (Amount) and, for a budget
	/// billed bill, its plan and the budgeted amount billed.</summary>
	public class Bill : IBill
	{
		public int BillKey { get; set; }

		public int AccountKey { get; set; }

		public string BillNumber { get; set; }

		public DateTime BillDate { get; set; }

		public decimal Amount { get; set; }

		public int BudgetBillingPlanKey { get; set; }

		public decimal BudgetedAmount { get; set; }
	}

	public interface IBillCollection
	{
		Result SetOrderBy<T>(Expression<Func<T, OrderBy>> orderBy);
	}

	/// <summary>Bills of an account or of a budget billing plan, newest first unless ordered otherwise.</summary>
	public class BillCollection : List<Bill>, IBillCollection
	{
		/// <summary>Loads the bills whose column (AccountKey or BudgetBillingPlanKey) is the key.</summary>
		public Result Load(string column, int key)
		{
			Clear();
			foreach (DataRow row in DataProvider.Current.Query("SELECT * FROM Bill WHERE " + column + " = @p0 ORDER BY BillDate DESC", key).Rows)
			{
				Add(new Bill
				{
					BillKey = (int)row["BillKey"],
					AccountKey = (int)row["AccountKey"],
					BillNumber = (string)row["BillNumber"],
					BillDate = (DateTime)row["BillDate"],
					Amount = (decimal)row["Amount"],
					BudgetBillingPlanKey = Converter.CastToInt(row["BudgetBillingPlanKey"]),
					BudgetedAmount = Converter.ConvertToDecimal(row["BudgetedAmount"]),
				});
			}
			return Result.Success;
		}

		public Result SetOrderBy<T>(Expression<Func<T, OrderBy>> orderBy)
		{
			Func<T, OrderBy> criterion = orderBy.Compile();
			List<Bill> ordered = OrderBy.Sort(this, b => criterion((T)(object)b));
			Clear();
			AddRange(ordered);
			return Result.Success;
		}
	}

	public interface IBillType
	{
		string BillType { get; set; }

		int BillTypeKey { get; set; }
	}

	/// <summary>A bill type of the bill types module (table BillType).</summary>
	public class BillTypeSetup : IBillType
	{
		public BillTypeSetup()
		{
			BillType = NullDefault.StringDefault;
		}

		public string BillType { get; set; }

		public int BillTypeKey { get; set; }

		/// <summary>The bill type flagged as the enrollment default, or null.</summary>
		public static BillTypeSetup EnrollmentDefault()
		{
			DataTable rows = DataProvider.Current.Query("SELECT BillType, BillTypeKey FROM BillType WHERE IsEnrollmentDefault");
			return rows.Rows.Count == 0 ? null : new BillTypeSetup { BillType = (string)rows.Rows[0][0], BillTypeKey = (int)rows.Rows[0][1] };
		}

		public Result LoadByKey()
		{
			BillType = Converter.CastToString(DataProvider.Current.Scalar("SELECT BillType FROM BillType WHERE BillTypeKey = @p0", BillTypeKey));
			return Result.Success;
		}

		/// <summary>Takes the key of the bill type code typed; a code that no bill type has is an error.</summary>
		public Result LoadByCode()
		{
			BillTypeKey = Converter.CastToInt(DataProvider.Current.Scalar("SELECT BillTypeKey FROM BillType WHERE BillType = @p0", BillType ?? string.Empty));
			return BillTypeKey == 0 ? new Result(this, 1, ResultSeverity.Error, "No bill type " + BillType + ".") : Result.Success;
		}
	}

	/// <summary>The comments module's text of an owner (table Comments).</summary>
	public class Comments : IComments
	{
		private readonly string ownerType;

		public Comments(string ownerType)
		{
			this.ownerType = ownerType;
			Text = NullDefault.StringDefault;
		}

		public int OwnerKey { get; set; }

		public string Text { get; set; }

		public Result Load()
		{
			Text = Converter.CastToString(DataProvider.Current.Scalar("SELECT Text FROM Comments WHERE OwnerType = @p0 AND OwnerKey = @p1", ownerType, OwnerKey));
			return Result.Success;
		}

		public Result SaveComments()
		{
			DataProvider.Current.Execute("INSERT INTO Comments (OwnerType, OwnerKey, Text) VALUES (@p0, @p1, @p2) ON CONFLICT (OwnerType, OwnerKey) DO UPDATE SET Text = @p2", ownerType, OwnerKey, Text ?? string.Empty);
			return Result.Success;
		}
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
