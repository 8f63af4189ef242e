/*
 * Input to BuildConfiguration: optional source and destination platforms, each mapped with its
 * settings only when set, general settings applied when non-null, plus the base configuration and
 * resolve mode.
 */
namespace PoweredBy.Web.ZenroVoApi
{
    using mireza.Migration.Core;
    using global::PoweredBy.Domain.Platforms;

    public class DynamicConfigurationParameters
    {
        public SourcePlatform? Source { get; set; }

        public DestinationPlatform? Destination { get; set; }

        public object SourceSettings { get; set; }

        public object DestinationSettings { get; set; }

        public object GeneralSettings { get; set; }

        public Configuration Configuration { get; set; }

        public ResolveSettingsMode ResolveMode { get; set; }
    }
}
