/*
 * Same shape as MigrationProcessStateInfoRequest, a single ApplicationName, but declared as an
 * ICommand.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;

    public class MigrationStateInfoExtendedRequest : ICommand
    {
        #region Public Properties

        public string ApplicationName { get; set; }

        #endregion Public Properties
    }
}
