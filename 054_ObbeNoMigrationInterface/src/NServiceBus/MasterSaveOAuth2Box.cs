/*
 * NServiceBus command holding customer and configuration Guids, an admin email string and a JSON
 * string, as plain properties.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;

    public class MasterSaveOAuth2Box : ICommand
    {
        #region Public Properties

        public Guid CustomerId { get; set; }
        public Guid ConfigurationId { get; set; }

        public string AdminEmail { get; set; }
        public string Json { get; set; }

        #endregion Public Properties
    }
}
