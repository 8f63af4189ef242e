/*
 * Holds one encrypted file's bytes together with its search tokens and search key as strings;
 * every property stays writable.
 */
namespace Torletra.MailMigration.Models
{
    public class GeneratedFileResult
    {
        public GeneratedFileResult(byte[] encryptedFile, string searchTokens, string searchKey)
        {
            EncryptedFile = encryptedFile;
            SearchTokens = searchTokens;
            SearchKey = searchKey;
        }

        public byte[] EncryptedFile { get; set; }

        public string SearchTokens { get; set; }

        public string SearchKey { get; set; }
    }
}
