/*
 * Records an error message that is not tied to a user.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
   public interface IErrorTracker
   {
      void TrackError(string errorMessage);
   }
}
