/*
 * Records an error against a scanned item. It is treated as item-level unless userLevelError is
 * true.
 */
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
   public interface IUserErrorTracker
   {
      void TrackError(ItemToScan item, string errorMessage, bool userLevelError = false);
   }
}
