/*
 * Maps an object's public settable properties of primitive, string, decimal or DateTime type to
 * table columns of the same names. This lets components be filled from a DataRow and written with
 * parameterized INSERT and UPDATE statements through DataProvider.Current. The column list comes
 * from an empty query on the table, so properties without a matching column are skipped. Extra
 * values can supply columns that have no property. Dates equal to NullDefault.DateTimeDefault are
 * written as null, and DBNull reads back as the type's default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.Billing.BusinessComponents
{
	/// <summary>
	/// Reads and writes a component's plain properties (text, numbers, flags, dates) as the table
	/// columns of the same names; the null date is stored as NULL.
	/// </summary>
	internal static class Record
	{
		private static IEnumerable<PropertyInfo> Plain(object target)
		{
			// Enum and nullable properties are excluded, because they are neither primitive nor
			// one of the three named types.
			return target.GetType().GetProperties().Where(p => p.GetSetMethod() != null
				&& (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(decimal) || p.PropertyType == typeof(DateTime)));
		}

		internal static void Fill(object target, DataRow row)
		{
			foreach (PropertyInfo property in Plain(target).Where(p => row.Table.Columns.Contains(p.Name)))
			{
				object value = row[property.Name];
				// Convert.ChangeType lets a column of another numeric type fill the property, e.g.
				// a long 5 becomes int 5.
				property.SetValue(target, value is DBNull ? Default(property.PropertyType) : Convert.ChangeType(value, property.PropertyType), null);
			}
		}

		internal static object Default(Type type)
		{
			// Strings and dates get the NullDefault values, and Values turns that date back into
			// null on write. Other types get their zero value, e.g. 0 for int and false for bool.
			return type == typeof(string) ? NullDefault.StringDefault : type == typeof(DateTime) ? NullDefault.DateTimeDefault : Activator.CreateInstance(type);
		}

		/// <summary>The values of the table's columns: plain properties, then the extra values by column.</summary>
		private static Dictionary<string, object> Values(string table, object target, IDictionary<string, object> extra)
		{
			// WHERE false returns no rows, only the table's columns.
			DataColumnCollection columns = DataProvider.Current.Query("SELECT * FROM " + table + " WHERE false").Columns;
			// Names are case-insensitive, so an extra key that differs from a property name only
			// by case overwrites the property's value, because extras are added after properties.
			Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (PropertyInfo property in Plain(target).Where(p => columns.Contains(p.Name)))
			{
				values[property.Name] = property.GetValue(target, null);
			}
			foreach (KeyValuePair<string, object> value in extra ?? new Dictionary<string, object>())
			{
				values[value.Key] = value.Value;
			}
			// ToList copies the keys first, since the loop changes entries of the same dictionary.
			foreach (string column in values.Keys.Where(k => values[k] is DateTime && (DateTime)values[k] == NullDefault.DateTimeDefault).ToList())
			{
				values[column] = null;
			}
			return values;
		}

		/// <summary>Inserts a row; returns the value of the column named by returning, if any.</summary>
		internal static object Insert(string table, object target, IDictionary<string, object> extra, string returning)
		{
			Dictionary<string, object> values = Values(table, target, extra);
			if (returning != null)
			{
				// The returning column is not written; its new value is read back through
				// RETURNING instead.
				values.Remove(returning);
			}
			string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}){3}", table, string.Join(", ", values.Keys),
				string.Join(", ", values.Keys.Select((k, i) => "@p" + i)), returning == null ? string.Empty : " RETURNING " + returning);
			return DataProvider.Current.Scalar(sql, values.Values.ToArray());
		}

		internal static void Update(string table, object target, IDictionary<string, object> extra, string key)
		{
			Dictionary<string, object> values = Values(table, target, extra);
			// The key column must be a plain property or an extra entry, or this indexer throws.
			object keyValue = values[key];
			values.Remove(key);
			string sql = string.Format("UPDATE {0} SET {1} WHERE {2} = @p{3}", table,
				string.Join(", ", values.Keys.Select((k, i) => k + " = @p" + i)), key, values.Count);
			DataProvider.Current.Execute(sql, values.Values.Concat(new[] { keyValue }).ToArray());
		}
	}
}
