/*
 * MIME type strings: Office Open XML, SVG, PDF and an octet-stream default, plus Google Drive's
 * application/vnd.google-apps types. Three aliases reuse existing constants, and one read-only set
 * groups the Drive types counted as unmigratable; that set compares case-insensitively, so
 * differently cased input still matches.
 */
namespace mireza.Common
{
    public static class MimeTypes
    {
        // from https://stackoverflow.com/questions/1291293/what-is-the-mime-type-assigned-to-an-actual-word-document
        public const string MimeTypeDefault = "application/octet-stream";
        /// <summary>
        /// Office Open XML formats for Word, Excel and PowerPoint files.
        /// </summary>
        public const string MimeTypeWordDocument = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        public const string MimeTypeExcelDocument = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string MimeTypeSvg = "image/svg+xml";
        public const string MimeTypePowerpointDocument = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
        /// <summary>
        /// Apps Script project in its JSON form, distinct from the plain script type
        /// MimeTypeScript.
        /// </summary>
        public const string MimeTypeJsonScript = "application/vnd.google-apps.script+json";
        public const string MimeTypePdf = "application/pdf";
        public const string MimeTypeDataStudioReport = "application/vnd.google-analytics.rap.report";
        /// <summary>
        /// From here on the types sit under application/vnd.google-apps; MimeTypeDataStudioReport
        /// above uses a separate vnd.google-analytics prefix.
        /// </summary>
        public const string MimeTypeFolder = "application/vnd.google-apps.folder";
        public const string MimeTypeDocument = "application/vnd.google-apps.document";
        public const string MimeTypeDrawing = "application/vnd.google-apps.drawing";
        public const string MimeTypePresentation = "application/vnd.google-apps.presentation";
        public const string MimeTypeSpreadsheet = "application/vnd.google-apps.spreadsheet";
        public const string MimeTypeScript = "application/vnd.google-apps.script";
        public const string MimeTypeForm = "application/vnd.google-apps.form";
        public const string MimeTypeMyMap = "application/vnd.google-apps.map";
        /// <summary>
        /// drive-sdk is the type for third-party shortcuts, while MimeTypeShortcut below is a
        /// separate type.
        /// </summary>
        public const string MimeTypeThirdPartyShortcut = "application/vnd.google-apps.drive-sdk";
        public const string MimeTypeGoogleSite = "application/vnd.google-apps.site";
        public const string MimeTypeShortcut = "application/vnd.google-apps.shortcut";
        public const string MimeTypeUnknown = "application/vnd.google-apps.unknown";
        public const string MimeTypeFile = "application/vnd.google-apps.file";

        // The names other callers give the same types.
        public const string GoogleScript = MimeTypeScript;
        /// <summary>
        /// The aliases are const copies, so comparing against either name gives the same result.
        /// </summary>
        public const string GoogleShortcut = MimeTypeShortcut;
        public const string GoogleFolder = MimeTypeFolder;

        /// <summary>
        /// Drive item types that have no content to export: forms, sites, My Maps, Data Studio
        /// reports and third-party shortcuts.
        /// </summary>
        public static readonly IReadOnlyCollection<string> UnmigratableGoogleMimeTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            MimeTypeForm, MimeTypeGoogleSite, MimeTypeMyMap, MimeTypeDataStudioReport, MimeTypeThirdPartyShortcut
        };
    }
}
