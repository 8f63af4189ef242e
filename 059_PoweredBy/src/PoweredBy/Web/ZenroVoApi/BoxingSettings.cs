using Newtonsoft.Json;
using mireza.Common.Model.PlatformSettings;
using mireza.Common.Model.Exchange;

namespace PoweredBy.Web.ZenroVoApi
{
    public class BoxingSettings
    {
        public object MainSettings { get; set; }
        public object AdvancedSettings { get; set; }
    }
}
