using System.Globalization;
using System.Resources;

namespace PoweredBy.Localization
{
    /// <summary>
    /// Texts of the migration messages by key, from the "PoweredBy.Localization.LanguageResource"
    /// resource. A key the resource lacks, or a resource missing from the assembly, gives the key
    /// itself, as the localization provider does.
    /// </summary>
    public static class LanguageResource
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("PoweredBy.Localization.LanguageResource", typeof(LanguageResource).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string GetLanguageResource(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            try
            {
                return ResourceManager.GetString(key, Culture) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }
}
