/*
 * NServiceBus command carrying customer and configuration Guids with a JSON string, and no
 * behavior of its own.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;

    public class MasterSaveMicrosoftGraphDeviceFlowData : ICommand
    {
        #region Public Properties

        public Guid CustomerId { get; set; }
        public Guid ConfigurationId { get; set; }

        public string Json { get; set; }

        #endregion Public Properties
    }
}
