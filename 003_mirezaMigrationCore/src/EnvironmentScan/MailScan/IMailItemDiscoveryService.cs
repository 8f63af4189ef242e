/*
 * Finds mail items, optionally with cancellation. Because T is declared out, the interface is
 * covariant, and T must have a public parameterless constructor.
 */
using System.Collections.Generic;
using System.Threading;

namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
    public interface IMailItemDiscoveryService<out T> where T : new()
    {
        IEnumerable<T> Find();
        IEnumerable<T> Find(CancellationToken cancellationToken);
    }
}
