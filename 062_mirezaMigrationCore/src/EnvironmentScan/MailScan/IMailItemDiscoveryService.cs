/*
 * Declares item discovery that yields found items, with an overload that takes a cancellation
 * token. T is covariant and must have a parameterless constructor.
 */
using System.Collections.Generic;
using System.Threading;

namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
   public interface IMailItemDiscoveryService<out T>
      where T : new()
   {
      IEnumerable<T> Find();

      IEnumerable<T> Find(CancellationToken cancellationToken);
   }
}
