using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    /// <summary>
    /// Writes a list into one CSV cell, its items joined by commas, and reads such a cell back.
    /// </summary>
    public class ListToStringConverter<T> : DefaultTypeConverter
    {
        private const char Separator = ',';

        public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            return value is IEnumerable<T> items ? string.Join(Separator.ToString(), items) : string.Empty;
        }

        public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            var converter = row.Configuration.TypeConverterCache.GetConverter<T>();
            return string.IsNullOrEmpty(text)
                ? new List<T>()
                : text.Split(Separator).Select(item => (T)converter.ConvertFromString(item, row, memberMapData)).ToList();
        }
    }
}
