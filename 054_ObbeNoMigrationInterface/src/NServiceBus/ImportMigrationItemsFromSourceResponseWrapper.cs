namespace ObbeNo.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using ObbeNo.Common;
    using ObbeNo.Common.Models;

    /// <summary>
    /// The import state comes back through the ResponseContainer base.
    /// </summary>
    public class ImportMigrationItemsFromSourceResponseWrapper : ResponseContainer<ActionResult<ImportMigrationItemsState>>, IMessage
    {
        public ImportMigrationItemsFromSourceResponseWrapper()
        {
        }
    }
}
