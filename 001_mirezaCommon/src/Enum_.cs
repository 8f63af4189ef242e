using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace mireza.Common
{
    /// <summary>
    /// T is expected to be an enum type; any other type makes both parse paths throw.
    /// </summary>
    public static class Enum<T>
    {
        /// <summary>
        /// Parses/Converts a string to the enumerated type. If the conversion fails then
        /// the default value for enum type is returned.
        /// </summary>
        public static T Parse(string value)
        {
            // Any parse failure, including a null or unknown value, is swallowed and mapped to the
            // zero value.
            try
            {
                return (T)Enum.Parse(typeof(T), value);
            }
            catch
            {
                // Zero is returned even when the enum defines no member with that value.
                return (T)Enum.ToObject(typeof(T), 0);
            }
        }

        /// <summary>
        /// Parses/Converts a string to the enumerated type. If the conversion fails then
        /// the default value for enum type is returned. If <paramref name="ignoreCase"/> is true then
        /// the case of the value passed is ignored.
        /// </summary>
        public static T Parse(string value, bool ignoreCase)
        {
            try
            {
                return (T)Enum.Parse(typeof(T), value, ignoreCase);
            }
            catch
            {
                // Same fallback as the case-sensitive overload: the zero value of the enum.
                return (T)Enum.ToObject(typeof(T), 0);
            }
        }

        /// <summary>
        /// Returns a strongly typed list of values (of type <typeparamref name="T"/>).
        /// </summary>
        public static IList<T> GetValues()
        {
            // Values come in the order Enum.GetValues returns, sorted by underlying value.
            IList<T> result = new List<T>();

            foreach (var o in Enum.GetValues(typeof(T)))
            {
                result.Add((T)o);
            }
            return result;
        }
    }
}
