using System.ComponentModel;
using System.Globalization;
using System.Linq;


namespace mireza.Common
{
    /// <summary>
    /// Offers the distinct short date patterns of all cultures as a fixed, sorted list of choices.
    /// </summary>
    public class ShortDateFormatStringConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive means editors accept only the listed patterns and no free text.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Many cultures share a pattern, so Distinct leaves one entry per pattern.
            var list = CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.DateTimeFormat.ShortDatePattern).Distinct().OrderBy(i => i).ToList();
            return new StandardValuesCollection(list);
        }
    }
}
