/*
 * Builds a disposable IPowerShellExecuter from a domain string.
 */
namespace mireza.Migration.Core.PowerShell
{
    public interface IPowerShellExecuterFactory
    {
        IPowerShellExecuter BuildPowerShellExecuter(string domain);
    }
}
