/*
 * Kinds of uploaded file recognised, from CSV and configuration files to key, certificate and
 * image files; Unknown is 0.
 */
namespace PoweredBy.Web.Utils 
{
    public enum UploadedFileType
    {
        Unknown,
        Csv,
        Config,
        p12Key,
        jsonKey,
        Pfx,
        Image,
        AzureStorageKey,
        GoogleStorageKey,
        LotusIds,
        BoxJWTConfig,
        json
    }
}
