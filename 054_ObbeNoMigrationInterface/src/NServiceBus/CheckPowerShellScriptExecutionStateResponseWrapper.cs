using System;
using ObbeNo.Common;
using ObbeNo.Common.Models;
using NServiceBus;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply with the script's execution state as an ActionResult of string.
    /// </summary>
    public class CheckPowerShellScriptExecutionStateResponseWrapper:ResponseContainer<ActionResult<String>>,IMessage
    {
    }
}
