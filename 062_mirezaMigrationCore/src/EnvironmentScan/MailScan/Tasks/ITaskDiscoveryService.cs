namespace mireza.Migration.Core.EnvironmentScan.MailScan.Tasks
{
   /// <summary>
   /// Finds the tasks of one scanned user's task folders.
   /// </summary>
   public interface ITaskDiscoveryService : IMailItemDiscoveryService<TaskScanItem>
   {
   }
}
