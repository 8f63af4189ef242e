/*
 * CsvHelper converter that writes a List<T> as one comma-joined field, so a list of 1, 2, 3
 * becomes "1,2,3". Reading a field back always returns null.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Writes a list as a single csv field
    /// </summary>
    internal sealed class ListTypeConverter<T> : ITypeConverter
    {
        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            return null;
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            var list = (List<T>)value;
            return string.Join<T>(",", list);
        }
    }
}
