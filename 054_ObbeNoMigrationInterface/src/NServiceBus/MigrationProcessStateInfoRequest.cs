/*
 * Plain NServiceBus message carrying only an ApplicationName string and declaring no behavior.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;

    public class MigrationProcessStateInfoRequest : IMessage
    {
        #region Public Properties

        public string ApplicationName { get; set; }

        #endregion Public Properties
    }
}
