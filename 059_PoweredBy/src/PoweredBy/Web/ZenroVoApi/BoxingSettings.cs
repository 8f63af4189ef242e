/*
 * Holds the main and advanced settings as untyped objects.
 */
using Newtonsoft.Json;

namespace PoweredBy.Web.ZenroVoApi
{
    public class BoxingSettings
    {
        public object MainSettings { get; set; }
        public object AdvancedSettings { get; set; }
    }
}
