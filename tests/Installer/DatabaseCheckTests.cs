using Microsoft.Win32;
using Npgsql;
using PoweredBy.BA;
using PoweredBy.BA.Helpers;

namespace Tests.Installer
{
    /// <summary>
    /// Job I1, the database details page: the checks PostgreConnectionDetailsViewModel runs before it
    /// lets the install go on, against the PostgreSQL that .ci/run starts (DATA_PG_CONNECTION).
    /// </summary>
    [Collection("Mono registry")]
    public class DatabaseCheckTests
    {
        private static readonly string Pg = Environment.GetEnvironmentVariable("DATA_PG_CONNECTION")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres";

        [Fact]
        public async Task ReachableServerPassesAndNewDatabaseNameIsFree()
        {
            var target = new NpgsqlConnectionStringBuilder(Pg) { Database = "ba_" + Guid.NewGuid().ToString("N") }.ToString();

            Assert.True(await SqlHelper.ValidateConnection(null, target, useDefaultDatabase: true));
            Assert.True(await SqlHelper.ValidateDatabase(target));
        }

        [Fact]
        public async Task UnreachableServerFails()
        {
            var closed = new NpgsqlConnectionStringBuilder(Pg) { Port = 1, Timeout = 2 }.ToString();

            Assert.False(await SqlHelper.ValidateConnection(null, closed));
        }

        [Fact]
        public async Task ExistingDatabaseWithoutTheProductTablesIsRefused()
        {
            var name = "ba_" + Guid.NewGuid().ToString("N");
            using (var connection = new NpgsqlConnection(Pg))
            {
                connection.Open();
                new NpgsqlCommand($"CREATE DATABASE {name}", connection).ExecuteNonQuery();
            }

            var target = new NpgsqlConnectionStringBuilder(Pg) { Database = name }.ToString();
            using (var connection = new NpgsqlConnection(target))
            {
                connection.Open();
                new NpgsqlCommand("CREATE TABLE \"Users\" (\"Id\" int)", connection).ExecuteNonQuery();
            }

            Assert.False(await SqlHelper.ValidateDatabase(target));
        }

        /// <summary>Maintenance and upgrade go on over the platform database that the product's own scripts made.</summary>
        [Fact]
        public async Task DatabaseMadeByTheProductsScriptsIsAccepted()
        {
            var database = Tests.Data.StatsProcessorTests.NewMainDatabase();

            Assert.True(await SqlHelper.ValidateDatabase(database.ConnectionString));
        }

        /// <summary>The settings logged when the install is applied hide the password wherever its key stands, and
        /// whole where the details page quotes it for a ';'.</summary>
        [Fact]
        public void LoggedSettingsHideThePassword()
        {
            foreach (var connectionString in new[] { "Host=db;Database=m;Username=u;Password=se1cret", "Host=db;Port=5432;Username=u;Password=\"se;cret\";Database=m" })
            {
                Assert.DoesNotContain("cret", new Model(null, false) { SqlConnectionString = connectionString }.ToString());
            }
        }

        /// <summary>The registry dump of the log report hides a stored password that follows the Database key.</summary>
        [Fact]
        public void RegistryDumpHidesThePassword()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RenriRex\Installation"))
            {
                key.SetValue("PostgreDB", "Host=db;Database=m;Username=u;Password=se1cret");
            }

            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ba_" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                new LogReport(folder).DumpRegistry("Registry");
                Assert.DoesNotContain("cret", File.ReadAllText(Directory.GetFiles(folder).Single()));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\RenriRex");
                Directory.Delete(folder, true);
            }
        }
    }
}
