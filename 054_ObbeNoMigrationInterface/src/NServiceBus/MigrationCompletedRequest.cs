/*
 * NServiceBus command identifying a migration by its string MigrationId, with no other data.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;

    public class MigrationCompletedRequest : ICommand
    {
        #region Public Properties

        public string MigrationId { get; set; }

        #endregion Public Properties
    }
}
