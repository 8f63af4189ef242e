/*
 * Records an error message that is not tied to any one user.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
    public interface IErrorTracker
    {
        void TrackError(string errorMessage);
    }
}
