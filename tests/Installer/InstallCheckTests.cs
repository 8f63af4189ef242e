using Microsoft.Win32;
using PoweredBy.BA.Helpers;

namespace Tests.Installer
{
    /// <summary>
    /// Job I1: the checks that the features and database pages run when the user presses Next or
    /// tests the connection.
    /// </summary>
    [Collection("Mono registry")]  // DatabaseCheckTests writes HKLM keys of Mono's registry too: one class at a time
    public class InstallCheckTests
    {
        /// <summary>
        /// A PostgreSQL installation key without a Version value (in Mono's registry: /etc/mono/registry
        /// or MONO_REGISTRY_PATH) is read as no server installed, rather than crashing the check.
        /// </summary>
        [Fact]
        public void InstallationKeyWithoutVersionIsNotAnInstalledServer()
        {
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PostgreSQL"));
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\PostgreSQL\Installations\postgresql-x64-17"))
                {
                    key.SetValue("Service ID", "postgresql-x64-17");
                }

                Assert.False(SqlHelper.IsPostgreSqlServerInstalled());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PostgreSQL");
                if (Registry.LocalMachine.OpenSubKey("SOFTWARE") is { SubKeyCount: 0, ValueCount: 0 }) Registry.LocalMachine.DeleteSubKey("SOFTWARE");
            }
        }
    }
}
