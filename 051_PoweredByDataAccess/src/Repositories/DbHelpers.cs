/*
 * Dapper parameter helpers. Extend merges the public properties of two objects into one
 * ExpandoObject, and ExtendWithAudit uses it to add ChangedBy and ChangeTime.
 * AsTableValuedParameter fills a DataTable from a sequence, using a column layout that
 * TypeSchema<T> builds once per T by reflection.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace PoweredBy.DataAccess.Repositories
{
	public static class DbHelpers
	{
		/// <summary>
		/// Names from both objects are added to one dictionary, so a property present in both, e.g.
		/// Id in each, makes the second Add throw ArgumentException.
		/// </summary>
		public static object Extend<T1, T2>(this T1 self, T2 extendingParams)
		{
			var expandoObj = new ExpandoObject();

			var resultCollection = (ICollection<KeyValuePair<string, object>>)expandoObj;

			AddProperties(self, resultCollection);
			AddProperties(extendingParams, resultCollection);

			return expandoObj;
		}

		public static object ExtendWithAudit<T>(this T self, Guid changedBy)
		{
			return self.Extend(new
			{
				ChangedBy = changedBy,
				ChangeTime = DateTime.UtcNow
			});
		}

		public static SqlMapper.ICustomQueryParameter AsTableValuedParameter<T>(this IEnumerable<T> enumerable, string typeName)
		{
			// Clone copies the columns but no rows, so the cached schema table stays empty for
			// later calls.
			var dataTable = TypeSchema<T>.ScemaTable.Clone();
			foreach (var item in enumerable)
			{
				dataTable.Rows.Add(TypeSchema<T>.GetRow(item));
			}

			return dataTable.AsTableValuedParameter(typeName);
		}

		static void AddProperties<T>(T obj, ICollection<KeyValuePair<string, object>> resultCollection)
		{
			// Uses the static type T, not the runtime type, so an object passed as a variable
			// typed object contributes no properties.
			foreach (var prop in typeof (T).GetProperties())
			{
				resultCollection.Add(new KeyValuePair<string, object>(prop.Name, prop.GetValue(obj)));
			}
		}
	}

	internal static class TypeSchema<T>
	{
		public static DataTable ScemaTable { get; private set; }

		public static PropertyInfo[] Properties { get; private set; }

		/// <summary>
		/// Runs once per T. A value type gets one column and leaves Properties null, which GetRow
		/// uses to choose a single-value row.
		/// </summary>
		static TypeSchema()
		{
			ScemaTable = new DataTable();
			if (typeof(T).IsValueType)
			{
				ScemaTable.Columns.Add("NONAME", typeof(T));
			}
			else
			{
				// Columns are ordered by property name, e.g. properties Name and Id give columns
				// Id then Name.
				Properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
							 .OrderBy(p => p.Name)
							 .ToArray();
				foreach (var property in Properties)
				{
                    // Enum properties become columns of their underlying type, e.g. an int-based
                    // enum becomes an int column.
                    var propertyType = property.PropertyType.IsEnum ? property.PropertyType.GetEnumUnderlyingType() : property.PropertyType;
                    ScemaTable.Columns.Add(property.Name, propertyType);
				}
			}
		}

		public static object[] GetRow(object obj)
		{
			if (Properties != null)
			{
				// Values come out in the same order as Properties, so they line up with the schema
				// columns.
				return Properties.Select(p => p.GetValue(obj)).ToArray();
			}

			return new[] { obj };
		}
	}
}
