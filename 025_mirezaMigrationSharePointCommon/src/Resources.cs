using System.Globalization;
using System.Resources;

namespace mireza.Migration.SharePoint.Common.Properties
{
    /// <summary>
    /// Generated-style accessor of the SharePoint common text resource
    /// "mireza.Migration.SharePoint.Common.Properties.Resources". A text the resource lacks, or a
    /// resource missing from the assembly, gives its name, so messages still say what happened.
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("mireza.Migration.SharePoint.Common.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        internal static string GetString(string name)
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
    }
}

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// The SharePoint common texts read by name (path separator and version messages).
    /// </summary>
    public static class Resources
    {
        /// <summary>The separator of server-relative paths.</summary>
        public const string PathSeparator = "/";

        public static string Version_Determination_Error => Properties.Resources.GetString(nameof(Version_Determination_Error));

        /// <summary>Format text: {0} the platform found, {1} the one configured.</summary>
        public static string Version_Error => Properties.Resources.GetString(nameof(Version_Error));
    }
}
