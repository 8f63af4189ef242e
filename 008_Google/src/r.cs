/// <summary>
/// Hidden-string accessor of the older Google exporters (GoogleDriveFileDownloadService, GMailApiExporter).
/// The hidden strings are not in this tree: it hands on to StringLookup, which decodes nothing and gives
/// no plain text.
/// </summary>
internal static class r
{
    internal static string fu(int id) => StringLookup.GetString(id);
}
