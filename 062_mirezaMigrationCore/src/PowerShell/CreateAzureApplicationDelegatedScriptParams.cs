/*
 * Groups four settable string properties as parameters for a script; the class only holds them,
 * with no checks or behavior.
 */
using System.Security;
using NLog;
using mireza.Common;
namespace mireza.Migration.Core.PowerShell
{
    public class CreateAzureApplicationDelegatedScriptParams
    {
        public string RedirectUris { get; set; }

        public string AppName { get; set; }

        public string AdminEmail { get; set; }

        public string AdminPassword { get; set; }

    }
}
