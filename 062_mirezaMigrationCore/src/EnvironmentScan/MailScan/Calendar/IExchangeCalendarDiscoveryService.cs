namespace mireza.Migration.Core.EnvironmentScan.MailScan.Calendar
{
   /// <summary>
   /// Finds the appointments of one scanned user's calendar folders on an Exchange server.
   /// </summary>
   public interface IExchangeCalendarDiscoveryService : IMailItemDiscoveryService<CalendarScanItem>
   {
   }
}
