/*
 * Reply message whose Data is an ActionResult of PowerShellReturnOutput, with failures carried in
 * the inherited Exception.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using Common;
    using Common.Models;
    using global::NServiceBus;

    public class RunPowerShellFunctionResponseWrapper : ResponseContainer<ActionResult<PowerShellReturnOutput>>, IMessage
    {
    }
}
