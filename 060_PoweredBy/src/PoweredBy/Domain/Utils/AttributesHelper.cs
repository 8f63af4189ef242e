/*
 * An extension method that uses reflection to return the first attribute of type T on an enum
 * value's field, or default when none exists.
 */
using System;
using System.Reflection;

namespace PoweredBy.Domain.Utils
{
    public static class AttributesHelper
    {
        public static T ReadEnumAttribute<T>(this Enum enumVal) where T : Attribute
        {
            var type = enumVal.GetType();
            // GetField returns null for values without a named member, such as combined flags,
            // whose ToString is not a field name.
            var memInfo = type.GetField(enumVal.ToString());
            if (memInfo == null)
            {
                return default;
            }

            var attributes = memInfo.GetCustomAttributes(typeof(T), false);
            return (attributes.Length > 0) ? (T)attributes[0] : default;
        }
    }
}
