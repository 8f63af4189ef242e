/*
 * NServiceBus command carrying a single configuration Guid and no other data.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;

    public class ScheduleMigrationRequest : ICommand
    {
        #region Public Properties

        public Guid ConfigurationId { get; set; }

        #endregion Public Properties
    }
}
