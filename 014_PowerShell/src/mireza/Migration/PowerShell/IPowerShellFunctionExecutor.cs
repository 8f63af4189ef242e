/*
 * Contract for running a PowerShell function described by a context, optionally reading embedded
 * scripts from a given assembly and serializing calls.
 */
using System.Reflection;

namespace mireza.Migration.PowerShell
{
    public interface IPowerShellFunctionExecutor
    {
        PowerShellFunctionResult Execute(PowerShellFunctionContext context, bool useLocking = true);
        PowerShellFunctionResult Execute(PowerShellFunctionContext context, Assembly embeddedScriptSource, bool useLocking = true);
    }
}
