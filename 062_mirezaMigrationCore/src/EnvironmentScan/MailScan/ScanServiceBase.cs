namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
   /// <summary>
   /// Common base of the per-user item discovery services of the mail scan.
   /// </summary>
   public abstract class ScanServiceBase
   {
   }
}
