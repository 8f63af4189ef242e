/*
 * Fills a new T from a result row by copying each value into the public property of the same name.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Statistics
{
    public static class EnvironmentStatisticsHelper
    {
        /// <summary>
        /// Keys are matched by the dictionary's key comparison. Null and DBNull values leave the
        /// property at its default. A null dictionary throws, and so does a value whose type
        /// differs from the property's, such as an int for a long.
        /// </summary>
        public static T BuildFromDictionary<T>(Dictionary<string, object> values) where T : new()
        {
            T result = new T();

            System.Reflection.PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (System.Reflection.PropertyInfo prop in properties)
            {
                if (values.ContainsKey(prop.Name))
                {
                    if (values[prop.Name] != null && !(values[prop.Name] is DBNull))
                    {
                        prop.SetValue(result, values[prop.Name]);
                    }
                }
            }

            return result;
        }
    }
}
