/*
 * Builds a domain items collector for a platform type and configuration, taking a cancellation
 * token.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using System.Threading;

namespace PoweredBy.Domain.MigrationReadiness.DomainItems
{
	public interface IDomainItemsCollectorFactory
	{
		IDomainItemsCollector BuildDomainItemsCollector( PlatformType platformType, Configuration configuration, CancellationToken token );
	}
}
