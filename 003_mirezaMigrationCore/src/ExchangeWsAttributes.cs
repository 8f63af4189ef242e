/*
 * Declares three empty marker attributes: a reporting layout category and two configuration
 * markers, one for export settings and one for general settings.
 */
namespace mireza.Migration.Core
{
    public class ExchangeWs : ReportingLayoutCategoryAttribute
    {
        public ExchangeWs()
        {
        }
    }


    public class ExchangeWsExportSettingAttribute : ConfigurationAttribute
    {
        public ExchangeWsExportSettingAttribute()
        {
        }
    }

    public class ExchangeWsSettingAttribute : ConfigurationAttribute
    {
        public ExchangeWsSettingAttribute()
        {
        }
    }
    
}
