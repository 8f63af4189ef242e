/*
 * Defines one operation that returns a list of UserConfiguration entries for a given
 * Configuration.
 */
using System.Collections.Generic;
using System.Threading;
using mireza.Migration.Core;

namespace PoweredBy.ToolsService;

public interface IMigrationItemsProvider
{
    /// <summary>
    /// The cancellation token allows callers to cancel the lookup.
    /// </summary>
    List<UserConfiguration> GetUsers(Configuration configuration, CancellationToken cancellationToken);
}
