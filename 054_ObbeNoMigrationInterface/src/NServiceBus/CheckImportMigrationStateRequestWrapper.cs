/*
 * Bus message carrying a configuration id, as a string, whose import state is requested.
 */
using System;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class CheckImportMigrationStateRequestWrapper : IMessage
    {
        public String ConfigurationId { get; set; }
    }
}
