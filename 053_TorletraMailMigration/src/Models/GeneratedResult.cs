/*
 * Pairs an encrypted email's bytes with its search key; both properties stay writable after
 * construction.
 */
namespace Torletra.MailMigration.Models
{
    public class GeneratedResult
    {
        public GeneratedResult(byte[] encryptedEmail, string searchKey)
        {
            EncryptedEmail = encryptedEmail;
            SearchKey = searchKey;
        }

        public byte[] EncryptedEmail { get; set; }

        public string SearchKey { get; set; }
    }
}
