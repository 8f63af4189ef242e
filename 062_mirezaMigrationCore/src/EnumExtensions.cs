/*
 * Converts an enum value to the same-named member of another enum type by a case-insensitive name
 * parse; a name with no match makes Enum.Parse throw.
 */
using System;

namespace mireza.Migration.Core
{
    public static class EnumExtensions
    {
        public static TEnum ConvertEnum<TEnum>(this Enum source)
        {
            return (TEnum)Enum.Parse(typeof(TEnum), source.ToString(), true);
        }
    }
}
