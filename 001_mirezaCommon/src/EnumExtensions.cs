using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace mireza.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Return the value of a DescriptionAttribute associated to an enum member.
        /// Intended to be used in UI.
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <returns>A string containing the value's description.</returns>
        public static string GetDescription(this Enum value)
        {
            // The member name is looked up as a field, so a value with no matching member returns
            // null here and the name itself is returned.
            var field = value.GetType().GetField(value.ToString());
            return field != null ? GetFieldDescription(field, value.ToString()) : value.ToString();
        }

        public static string GetFieldDescription(this FieldInfo field, string defaultValue)
        {
            var fieldDescription = field.GetCustomAttribute<DescriptionAttribute>();

            // Members without a DescriptionAttribute fall back to the given default, usually the
            // member name.
            return fieldDescription != null ? fieldDescription.Description : defaultValue;
        }

        public static List<KeyValuePair<string, string>> ToKeyValuePairs<T>() where T : struct
        {
            var type = typeof(T);

            // The struct constraint still admits non-enum value types, so this runtime check is
            // what rejects them.
            if (!type.IsEnum) throw new Exception("type is not a enum");

            // Key is the member name, value is its description or the name when none is set.
            return Enum.GetValues(type).OfType<Enum>().Select(s => new KeyValuePair<string, string>(s.ToString(), s.GetDescription())).ToList();
        }
    }
}
