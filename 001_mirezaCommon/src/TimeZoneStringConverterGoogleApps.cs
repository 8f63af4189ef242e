using System.Linq;
using System.ComponentModel;

namespace mireza.Common
{
    /// <summary>
    /// Makes a property show a fixed drop-down of the IANA time-zone ids (Google's names) taken
    /// from OlsonMap.
    /// </summary>
    public class TimezoneStringConverterGoogleApps : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(TimeZoneUtil.OlsonMap.Keys.OrderBy(s => s).ToList());
        }
    }
}
