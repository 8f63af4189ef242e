using System.Globalization;
using System.Resources;

namespace mireza.Common.Crypto
{
    /// <summary>
    /// Generated-style accessor of the "mireza.Common.Crypto.CrytoResource" resource (names and
    /// settings of the statistics processor's history store). A name the resource lacks, or a
    /// resource missing from the assembly, gives the name itself, as the localization provider does.
    /// </summary>
    public static class CrytoResource
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("mireza.Common.Crypto.CrytoResource", typeof(CrytoResource).Assembly);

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

        public static string DisableMasterDictionary => Get(nameof(DisableMasterDictionary));

        public static string MemoryPragma => Get(nameof(MemoryPragma));

        public static string MigratedItemHistoryFile => Get(nameof(MigratedItemHistoryFile));

        public static string NormalPragma => Get(nameof(NormalPragma));

        public static string ProgressLogger => Get(nameof(ProgressLogger));

        public static string SkippingSmartDictionaryLog => Get(nameof(SkippingSmartDictionaryLog));
    }
}
