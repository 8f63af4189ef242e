/*
 * Classifies uploaded files by kind, with explicit values; Unknown is 0 and so the default.
 */
namespace PoweredBy.Domain.Utils
{
    public enum UploadedFileType
    {
        Unknown = 0,
        Csv = 1,
        Config = 2,
        p12Key = 3,
        jsonKey = 4,
        Pfx = 5,
        Image = 6,
        AzureStorageKey = 7,
        GoogleStorageKey = 8,
        LotusIds = 9,
        BoxJWTConfig = 10,
        json = 11,
    }
}
