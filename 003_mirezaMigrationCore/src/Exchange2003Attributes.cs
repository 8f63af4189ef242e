/*
 * Declares two empty marker attributes: a reporting layout category and a configuration setting
 * marker.
 */
namespace mireza.Migration.Core
{
    public class Exchange2003 : ReportingLayoutCategoryAttribute
    {
        public Exchange2003()
        {
        }
    }

    public class ExchangeSettingAttribute : ConfigurationAttribute
    {
        public ExchangeSettingAttribute()
        {
        }
    }
}
