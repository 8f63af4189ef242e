using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using System.Reflection;

namespace mireza.Migration.PowerShell
{
    /// <summary>
    /// PowerShell function executor
    /// </summary>
    public interface IPowerShellFunctionExecutor
    {
        /// <summary>
        /// Execute function in PowerShell scope -- this will use an embedded function in the PowerShell.Script namespace
        /// </summary>
        PowerShellFunctionResult Execute(PowerShellFunctionContext context, bool useLocking = true);

        /// <summary>
        /// Execute function in PowerShell scope
        /// </summary>
        PowerShellFunctionResult Execute(PowerShellFunctionContext context, Assembly embeddedScriptSource, bool useLocking = true);
    }
}
