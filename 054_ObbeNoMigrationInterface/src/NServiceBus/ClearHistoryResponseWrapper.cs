using NServiceBus;
using ObbeNo.Common;
using mireza.Migration.Core;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply carrying the history deletion result in an ActionResult.
    /// </summary>
    public class ClearHistoryResponseWrapper : ResponseContainer<ActionResult<DeleteMigrationHistoryResult>>, IMessage
    {
    }
}
