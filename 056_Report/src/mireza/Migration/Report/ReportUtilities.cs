namespace mireza.Migration.Report
{
    /// <summary>Pieces that the HTML reports embed.</summary>
    public static class ReportUtilities
    {
        /// <summary>File name of the product logo among the report resource files.</summary>
        public const string LogoFileName = "logo.png";

        /// <summary>
        /// The product logo as base64 (for a data: URI), read from the report resource files;
        /// empty when the resource files hold no logo.
        /// </summary>
        public static string GetImageString()
        {
            string folder = ReportGenerator.ResourceFileLocation;
            string path = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, LogoFileName);
            return path != null && File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : string.Empty;
        }
    }
}
