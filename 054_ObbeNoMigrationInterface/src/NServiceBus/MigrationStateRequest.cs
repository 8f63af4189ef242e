/*
 * Plain IMessage holding only an ApplicationName string; it declares no behavior of its own.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;

    public class MigrationStateRequest : IMessage
    {
        #region Public Properties

        public string ApplicationName { get; set; }

        #endregion Public Properties
    }
}
