/*
 * Offers a closed list of Windows time zone display names for property editing: standard values
 * are supported and exclusive, and GetStandardValues rebuilds them on each call as the distinct
 * WindowsDisplayName values found in TimeZoneUtil.OlsonMap.
 */
using System.Linq;
using System.ComponentModel;

namespace mireza.Common
{
    public class TimezoneStringConverterExchangeWs : TypeConverter
    {
        public TimezoneStringConverterExchangeWs()
        {
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(TimeZoneUtil.OlsonMap.Values.Select(s => s.WindowsDisplayName).Distinct().ToList());
        }
    }
}
