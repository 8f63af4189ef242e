namespace mireza.Migration.Core.EnvironmentScan.MailScan.Contacts
{
   /// <summary>
   /// Finds the contacts of one scanned user's contact folders on an Exchange server.
   /// </summary>
   public interface IExchangeContactDiscoveryService : IMailItemDiscoveryService<ContactScanItem>
   {
   }
}
