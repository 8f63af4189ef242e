using Microsoft.Win32;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Shared.ViewModels;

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

        /// <summary>A failed connection test tells the bound fields of its error at once.</summary>
        [Fact]
        public async Task FailedConnectionTestRaisesErrorsChanged()
        {
            var database = new DatabaseViewModel { UseExistingServer = true, Host = "127.0.0.1", Port = 1, Database = "ba", UserName = "postgres", Password = "postgres" };
            var changed = new List<string>();
            database.ErrorsChanged += (sender, e) => changed.Add(e.PropertyName);

            database.TestConnectionCommand.Execute(null);
            await database.TestConnectionCommand.Execution!;

            Assert.Equal(new[] { nameof(DatabaseViewModel.TestConnectionCommand) }, changed);
            Assert.Equal(new[] { "Unable to connect to server." }, database.GetErrors(nameof(DatabaseViewModel.TestConnectionCommand)).Cast<string>());
        }

        /// <summary>A connection test that stops at a missing field ends within Execute and can still be awaited.</summary>
        [Fact]
        public async Task ConnectionTestStoppedByValidationCanBeAwaited()
        {
            var database = new DatabaseViewModel { UseExistingServer = true, Host = "", Port = 1, Database = "ba", UserName = "postgres", Password = "postgres" };

            database.TestConnectionCommand.Execute(null);
            await database.TestConnectionCommand.Execution!;

            Assert.Equal(new[] { "Host is required." }, database.GetErrors(nameof(DatabaseViewModel.Host)).Cast<string>());
        }
    }
}
