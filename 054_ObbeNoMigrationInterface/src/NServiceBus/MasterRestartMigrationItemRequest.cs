/*
 * NServiceBus command that carries a single ItemToMigrate value in its Item property and has no
 * logic.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using Models;

    public class MasterRestartMigrationItemRequest : ICommand
    {
        #region Public Properties

        public ItemToMigrate Item { get; set; }

        #endregion Public Properties
    }
}
