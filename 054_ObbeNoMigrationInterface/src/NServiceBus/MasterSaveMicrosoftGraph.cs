/*
 * NServiceBus command holding customer and configuration Guids plus two strings, a token
 * identifier and a JSON payload.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;

    public class MasterSaveMicrosoftGraph : ICommand
    {
        #region Public Properties

        public Guid CustomerId { get; set; }
        public Guid ConfigurationId { get; set; }

        public string TokenIdentifier { get; set; }
        public string Json { get; set; }

        #endregion Public Properties
    }
}
