using System.Globalization;
using System.Resources;

namespace mireza.Common.UI.Common
{
    /// <summary>
    /// Generated-style accessor of the UI text resource "mireza.Common.UI.Common.UI", with one
    /// nested class per form resource. A name the resource lacks, or a resource missing from the
    /// assembly, gives null.
    /// </summary>
    public static class UI
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("mireza.Common.UI.Common.UI", typeof(UI).Assembly);

        public static CultureInfo Culture { get; set; }

        internal static string GetString(string name)
        {
            try
            {
                return ResourceManager.GetString(name, Culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        public static string StringTypeConverter => GetString(nameof(StringTypeConverter));

        public static string StringListTypeConverter_TypeText => GetString(nameof(StringListTypeConverter_TypeText));

        public static string StringProperty_Description => GetString(nameof(StringProperty_Description));

        public static class StringForm
        {
            public static string StringForm_Title => GetString(nameof(StringForm_Title));

            public static string StringForm_Instruction => GetString(nameof(StringForm_Instruction));
        }

        public static class Ressources
        {
            public static string UrlDownload => GetString(nameof(Ressources) + "_" + nameof(UrlDownload));

            public static string UrlHomeGitHub => GetString(nameof(Ressources) + "_" + nameof(UrlHomeGitHub));
        }
    }
}
