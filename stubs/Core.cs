// Stand-in for the vendor framework's core types (Welririx.Core): the Result chain, the null
// defaults, the converter and the small helpers the applets use. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welririx.Core
{
	public enum ResultSeverity
	{
		Success,
		NoDataFound,
		Information,
		Warning,
		Error,
		Fatal,
	}

	/// <summary>
	/// A chain of result entries. An entry made with a constructor is a chain of one; Success is the
	/// empty chain; a + b is a new chain of both and never changes a or b.
	/// </summary>
	public class Result : IEnumerable<Result>
	{
		private readonly Result[] chain;
		private readonly long code;
		private readonly ResultSeverity severity;
		private readonly string description;
		private readonly IDictionary<string, object> properties;

		private Result(Result[] links)
		{
			chain = links;
		}

		public Result(long code, ResultSeverity severity, string description)
			: this(null, code, severity, description, null)
		{
		}

		public Result(long code, ResultSeverity severity, Exception exception)
			: this(null, code, severity, exception.Message, exception)
		{
		}

		public Result(object source, long code, ResultSeverity severity, string description)
			: this(source, code, severity, description, null)
		{
		}

		public Result(object source, long code, ResultSeverity severity, Exception exception)
			: this(source, code, severity, exception.Message, exception)
		{
		}

		public Result(object source, long code, ResultSeverity severity, string description, Exception exception)
		{
			this.code = code;
			this.severity = severity;
			this.description = description ?? string.Empty;
			properties = new Dictionary<string, object>();
			chain = new[] { this };
		}

		public static Result Success
		{
			get { return new Result(new Result[0]); }
		}

		public static Result operator +(Result left, Result right)
		{
			IEnumerable<Result> links = left == null ? new Result[0] : left.chain;
			return new Result(links.Concat(right == null ? new Result[0] : right.chain).ToArray());
		}

		public ResultSeverity Severity
		{
			get { return First == null ? ResultSeverity.Success : First.severity; }
		}

		public bool IsSuccess
		{
			get { return First == null; }
		}

		public bool IsNoDataFound
		{
			get { return chain.Any(r => r.severity == ResultSeverity.NoDataFound); }
		}

		public long Code
		{
			get { return First == null ? 0 : First.code; }
		}

		public string Description
		{
			get { return First == null ? (chain.Length > 0 ? chain[0].description : string.Empty) : First.description; }
		}

		public IDictionary<string, object> Properties
		{
			get { return First == null ? (chain.Length > 0 ? chain[0].properties : new Dictionary<string, object>()) : First.properties; }
		}

		public bool HasCode(long value)
		{
			return chain.Any(r => r.code == value);
		}

		public void Assert()
		{
			if (!IsSuccess)
			{
				throw new ResultException(this);
			}
		}

		public Result GetResultChainWhereNot(Func<Result, bool> predicate)
		{
			return new Result(chain.Where(r => !predicate(r)).ToArray());
		}

		public IEnumerator<Result> GetEnumerator()
		{
			return ((IEnumerable<Result>)chain).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>The first entry that is not a success (Information and worse).</summary>
		private Result First
		{
			get { return chain.FirstOrDefault(r => r.severity > ResultSeverity.NoDataFound); }
		}

		public override string ToString()
		{
			return IsSuccess ? "Success" : string.Format("{0} {1}: {2}", Severity, Code, Description);
		}
	}

	public class ResultException : Exception
	{
		public ResultException(Result result)
			: base(result.Description)
		{
			Result = result;
		}

		public Result Result { get; private set; }
	}

	public static class NullDefault
	{
		public static readonly string StringDefault = "";
		public static readonly DateTime DateTimeDefault = DateTime.MinValue;
		public const int IntDefault = 0;
		public const decimal DecimalDefault = 0m;
		public const bool BoolDefault = false;
	}

	/// <summary>Maps null, DBNull and "" to the null defaults.</summary>
	public static class Converter
	{
		private static bool IsEmpty(object value)
		{
			return value == null || value is DBNull || (value is string && ((string)value).Trim().Length == 0);
		}

		public static string CastToString(object value)
		{
			return IsEmpty(value) ? NullDefault.StringDefault : Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		public static int CastToInt(object value)
		{
			return IsEmpty(value) ? NullDefault.IntDefault : Convert.ToInt32(value, CultureInfo.CurrentCulture);
		}

		public static int ConvertToInt32(object value)
		{
			return CastToInt(value);
		}

		public static decimal ConvertToDecimal(object value)
		{
			return IsEmpty(value) ? NullDefault.DecimalDefault : Convert.ToDecimal(value, CultureInfo.CurrentCulture);
		}
	}

	public static class StringExtensions
	{
		public static bool IsNullOrWhitespace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}
	}

	public enum OrderByDirection
	{
		Ascending,
		Descending,
		ASC = Ascending,
	}
}
