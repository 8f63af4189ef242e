using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;

namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
   /// <summary>
   /// Lists the folders of a mailbox or of the public folder tree on an Exchange server, each
   /// with its class (mail, calendar, contacts, tasks) so that the item scans pick their folders.
   /// </summary>
   public interface IExchangeFolderDiscoveryService : IMailItemDiscoveryService<ExchangeScanFolder>
   {
   }
}
