/*
 * Bus message carrying the string id of a script execution whose state is requested.
 */
using System;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class CheckPowerShellScriptExecutionStateRequestWrapper : IMessage
    {
        public String Id { get; set; }
    }
}
