/*
 * Bus message returning a string ActionResult inside a ResponseContainer for the script execution
 * state check.
 */
using MelveVia.Grpc.Common.Models;
using System;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class CheckPowerShellScriptExecutionStateResponseWrapper:ResponseContainer<ActionResult<String>>,IMessage
    {
    }
}
