/*
 * Adds mailbox type, archive presence and attachment size lookups to email item discovery.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
   public interface IEmailDiscoveryService : IMailItemDiscoveryService<EmailScanItem>
   {
      string GetMailboxType();
      bool HasArchiveMailbox();
      long GetAttachmentSize(string itemId);
   }
}
