/// <summary>
/// Texts of the older Gmail upload and calendar export (GmailImportService, GoogleItemExporter).
/// </summary>
internal static class ConstantsHelper
{
    /// <summary>Start of the User-Agent of raw mail uploads; the application version follows.</summary>
    public const string SYSTEM_UPLOAD_USER_AGENT = "GmailUpload/";

    /// <summary>Reason of a successful batch result.</summary>
    public const string BATCH_RESULT_SUCCESS = mireza.Migration.Google.GoogleConstants.ResultSuccess;

    /// <summary>Status of a cancelled event in the Calendar API.</summary>
    public const string GOOGLE_EVENT_CANCELED = "cancelled";
}
