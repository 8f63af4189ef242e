/*
 * Command that MasterClient.CreateDatabase sends, carrying configuration and customer ids and a
 * desktop flag.
 */
using System;
using NServiceBus;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class MasterCreateDatabaseRequest : ICommand
    {
        public Guid ConfigurationId { get; set; }
        public Guid CustomerId { get; set; }
        public bool IsRequestForDesktop { get; set; }
    }
}
