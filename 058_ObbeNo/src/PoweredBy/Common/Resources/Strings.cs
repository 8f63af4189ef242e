using System.Globalization;
using System.Resources;

namespace PoweredBy.Common.Resources
{
    /// <summary>
    /// Generated-style accessor of the "PoweredBy.Common.Resources.Strings" resource. A name the
    /// resource lacks, or a resource missing from the assembly, gives the name itself, as the
    /// localization provider does for a missing key.
    /// </summary>
    public static class Strings
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("PoweredBy.Common.Resources.Strings", typeof(Strings).Assembly);

        public static CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            try
            {
                return ResourceManager.GetString(name, Culture) ?? name;
            }
            catch (MissingManifestResourceException)
            {
                return name;
            }
        }

        public static string MissingApplicationConfig => Get(nameof(MissingApplicationConfig));

        public static string MissingCacheProvider => Get(nameof(MissingCacheProvider));

        public static string MissingPortalStatistics => Get(nameof(MissingPortalStatistics));

        public static string GetConnectionModelContext => Get(nameof(GetConnectionModelContext));
    }
}
