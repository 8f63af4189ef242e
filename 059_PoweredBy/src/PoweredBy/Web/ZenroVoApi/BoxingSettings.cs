using Newtonsoft.Json;
using MelveVia.Migrate.Common.Model.PlatformSettings;
using MelveVia.Migrate.Common.Model.Exchange;

namespace PoweredBy.Web.ZenroVoApi
{
    public class BoxingSettings
    {
        public object MainSettings { get; set; }
        public object AdvancedSettings { get; set; }
    }
}
