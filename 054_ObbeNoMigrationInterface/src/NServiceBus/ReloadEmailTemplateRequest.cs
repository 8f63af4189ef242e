/*
 * NServiceBus command carrying only an integer Id and declaring no other members.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;

    public class ReloadEmailTemplateRequest : ICommand
    {
        #region Public Properties

        public int Id { get; set; }

        #endregion Public Properties
    }
}
