/*
 * Records an error message against one specific scanned item.
 */
using MelveVia.Grpc.Common.Models;
namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
    public interface IUserErrorTracker
    {
        void TrackError(ItemToScan item, string errorMessage);
    }
}
