using ObbeNo.Common;
using ObbeNo.Common.Models;
using NServiceBus;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply carrying the import state wrapped in an ActionResult.
    /// </summary>
    public class CheckImportMigrationStateResponseWrapper : ResponseContainer<ActionResult<ImportMigrationItemsState>>, IMessage
    {
    }
}
