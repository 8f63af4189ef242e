/*
 * Pairs an encrypted email's bytes with its search key as a simple mutable result.
 */
namespace Torletra.MailMigration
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
