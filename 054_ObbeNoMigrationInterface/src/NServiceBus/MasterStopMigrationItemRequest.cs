/*
 * Carries one ItemToMigrate like the restart command, but is declared as a plain IMessage, not an
 * ICommand.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using Models;

    public class MasterStopMigrationItemRequest : IMessage
    {
        #region Public Properties

        public ItemToMigrate Item { get; set; }

        #endregion Public Properties
    }
}
