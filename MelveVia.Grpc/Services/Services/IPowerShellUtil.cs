using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Services.Services
{
    /// <summary>
    /// Turns the end of a PowerShell function that the service ran into the result the portal shows.
    /// </summary>
    public interface IPowerShellUtil
    {
        PowerShellEventResult GetPowerShellResult(StopPowerShellFunction result);
    }
}
