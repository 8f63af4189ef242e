using mireza.Common;

namespace mireza.Migration.Google
{
    /// <summary>
    /// MIME types of the native Google files the Drive exporter treats specially.
    /// </summary>
    public static class DriveMimeTypes
    {
        public const string GoogleDocument = MimeTypes.MimeTypeDocument;
        public const string GoogleSpreadSheet = MimeTypes.MimeTypeSpreadsheet;
        public const string GoogleSlide = MimeTypes.MimeTypePresentation;
        public const string GoogleDrawing = MimeTypes.MimeTypeDrawing;
        public const string GoogleForm = MimeTypes.MimeTypeForm;

        /// <summary>A Google form, whose responses are read through the Forms API rather than downloaded.</summary>
        public const string GoogleFormResponses = MimeTypes.MimeTypeForm;
    }

    public static partial class GoogleDriveHelper
    {
        /// <summary>The Google types an upload is converted to.</summary>
        public const string DRIVE_MIME_TYPE_DOCUMENT = MimeTypes.MimeTypeDocument;
        public const string DRIVE_MIME_TYPE_SPREADSHEET = MimeTypes.MimeTypeSpreadsheet;
        public const string DRIVE_MIME_TYPE_PRESENTATION = MimeTypes.MimeTypePresentation;
    }
}
