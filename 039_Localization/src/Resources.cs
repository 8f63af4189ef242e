using System.Globalization;
using System.Resources;

namespace PoweredBy.Localization.Properties
{
    /// <summary>
    /// Accessor of the "PoweredBy.Localization.Properties.Resources" table: the portal's texts for
    /// the states of a migration. A culture or a build without the table gives the English text.
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("PoweredBy.Localization.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        private static string Get(string name, string english)
        {
            try
            {
                return ResourceManager.GetString(name, Culture) ?? english;
            }
            catch (MissingManifestResourceException)
            {
                return english;
            }
        }

        public static string Preparing => Get(nameof(Preparing), "Preparing");

        public static string InProgress => Get(nameof(InProgress), "In progress");

        public static string SourceMergingData => Get(nameof(SourceMergingData), "Merging source data");

        public static string DiscoveringMapping => Get(nameof(DiscoveringMapping), "Discovering mapping");

        public static string Stopping => Get(nameof(Stopping), "Stopping");

        public static string ExchangeWebServicesNotEnabledForSource => Get(nameof(ExchangeWebServicesNotEnabledForSource), "Stopped: Exchange Web Services are not enabled for the source");

        public static string RetryConnectionTimeoutMessage => Get(nameof(RetryConnectionTimeoutMessage), "Stopped: the connection timed out after retries");

        public static string StoppedByUser => Get(nameof(StoppedByUser), "Stopped by user");

        public static string Pausing => Get(nameof(Pausing), "Pausing");

        public static string Paused => Get(nameof(Paused), "Paused");
    }
}
