/*
 * Same reply shape as the function response wrapper: ActionResult<PowerShellReturnOutput> as Data,
 * plus Exception.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using Common;
    using Common.Models;
    using global::NServiceBus;

    public class RunPowerShellScriptResponseWrapper : ResponseContainer<ActionResult<PowerShellReturnOutput>>, IMessage
    {
    }
}
