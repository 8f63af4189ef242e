/*
 * Creates or updates the main PostgreSQL database named in the connection string, and handles its
 * backups and its server login. Existence is checked through the postgres database. A missing
 * database is created, given the baseline script and seeded with four user roles, while an
 * existing one is backed up unless that is skipped. Either way the migration script runs next.
 * Scripts are read from the application base directory and executed piece by piece; CreateUser is
 * static and works on the server's postgres database.
 */
using Dapper;
using Npgsql;
using PoweredBy.Common.User;
using System;
using System.IO;
using System.Text;

namespace PoweredBy.DataAccess.DbManager.Postgre
{
    public class MainSqlDbManagerPostgre : BasePostgreDbManager
    {
        /// <summary>
        /// Taken once from the constructor's connection string; every create, backup and restore
        /// acts on this name.
        /// </summary>
        private readonly string _databaseName;

        public MainSqlDbManagerPostgre(string connectionString)
            : base(new PostgreConnectionFactory(connectionString))
        {
            var connectionStringValues = new NpgsqlConnectionStringBuilder(connectionString);
            _databaseName = connectionStringValues.Database;
        }

        public void EnsureDbUpToDate(bool skipBackup = false)
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            var connectionStringWithoutDatabase = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString);
            // The target database may not exist yet, so the lookup connects to postgres instead.
            connectionStringWithoutDatabase.Database = "postgres";

            using (var connection = new NpgsqlConnection(connectionStringWithoutDatabase.ConnectionString))
            {
                connection.Open();

                var exists = connection.QueryFirstOrDefault<bool>("SELECT EXISTS (SELECT 1 FROM pg_database WHERE datname = @DatabaseName);", new { DatabaseName = _databaseName });

                if (!exists)
                {
                    BuildDbSchemaSaver(_databaseName).CreateDatabase();
                    // The baseline script and the role seed run only on a database created here,
                    // never on an existing one.
                    ExecuteScript(Path.Combine(baseDirectory, "PostgreBaseline.sql"));

                    var sb = new StringBuilder();
                    // Each row uses the enum's numeric value as Id and its name as Role, so
                    // renaming or renumbering a UserRole changes what new databases get.
                    sb.AppendLine($"INSERT INTO \"Roles\" (\"Id\", \"Role\") VALUES({(int)UserRole.User}, '{UserRole.User.ToString()}');");
                    sb.AppendLine($"INSERT INTO \"Roles\" (\"Id\", \"Role\") VALUES({(int)UserRole.SystemAdmin}, '{UserRole.SystemAdmin.ToString()}');");
                    sb.AppendLine($"INSERT INTO \"Roles\" (\"Id\", \"Role\") VALUES({(int)UserRole.Admin}, '{UserRole.Admin.ToString()}');");
                    sb.AppendLine($"INSERT INTO \"Roles\" (\"Id\", \"Role\") VALUES({(int)UserRole.CustomerAdmin}, '{UserRole.CustomerAdmin.ToString()}');");

                    using (var transaction = _connectionFactory.CreateConnection())
                    {
                        transaction.Open();
                        transaction.Execute(sb.ToString());
                    }
                }
                else
                {
                    // A fresh database is never backed up; skipBackup only affects existing
                    // databases.
                    if (!skipBackup)
                        BackupDB();
                }
            }

            ReportProgress($"Applying scripts to database '{_databaseName}'...");

            using (var transaction = _connectionFactory.CreateConnection())
            {
                transaction.Open();
                // The migration script runs on every call; on a new database it follows the
                // baseline and seed.
                ExecuteScript(Path.Combine(baseDirectory, "PostgreMigrationScript.sql"));
            }
        }

        /// <summary>
        /// Returns false with no backup when the database is missing; otherwise it backs up into
        /// backupDir, which RestoreMainDatabase then reads from.
        /// </summary>
        public bool BackupMainDatabase(string backupDir)
        {
            var connectionStringWithoutDatabase = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString);
            connectionStringWithoutDatabase.Database = "postgres";

            using (var connection = new NpgsqlConnection(connectionStringWithoutDatabase.ConnectionString))
            {
                connection.Open();

                var exists = connection.QueryFirstOrDefault<bool>("SELECT EXISTS (SELECT 1 FROM pg_database WHERE datname = @DatabaseName);", new { DatabaseName = _databaseName });

                if (!exists)
                {
                    return false;
                }
            }

            BackupDB(_databaseName, backupDir);

            return true;
        }

        public void RestoreMainDatabase(string backupDir)
        {
            RevertToPreviousVersion(_databaseName, backupDir);
        }

        public void RevertToPreviousVersion()
        {
            RevertToPreviousVersion(_databaseName);
        }

        /// <summary>
        /// Logs in to the postgres database as user postgres with the password from the given
        /// string. If the existence query finds that string's user, ALTER_USER_QUERY runs with the
        /// name and that same password. Otherwise CREATE_USER_QUERY and then
        /// CREATE_DB_ROLE_FOR_USER_QUERY run.
        /// </summary>
        public static void CreateUser(string connectionString)
        {
            var connectionStringValues = new NpgsqlConnectionStringBuilder(connectionString)
            {
                Timeout = 60,
                Pooling = true
            };

            // Read before Username is overwritten below; after that the builder holds postgres.
            var user = connectionStringValues.Username;

            connectionStringValues.Database = "postgres";
            connectionStringValues.Username = "postgres";

            // Quoted for the "..." identifier and the '...' literal that the queries put them in.
            var quotedUser = user.Replace("\"", "\"\"");
            var quotedPassword = connectionStringValues.Password?.Replace("'", "''");

            using (var connection = new NpgsqlConnection(connectionStringValues.ConnectionString))
            {
                connection.Open();

                // The lookup passes the raw name as a parameter; the quoted forms are used only in
                // the formatted statements.
                if (connection.ExecuteScalar<int>(IS_USER_EXISTS_QUERY, new { UserName = user }) > 0)
                {
                    connection.Execute(string.Format(ALTER_USER_QUERY, quotedUser, quotedPassword));
                }
                else
                {
                    connection.Execute(string.Format(CREATE_USER_QUERY, quotedUser, quotedPassword));
                    connection.Execute(string.Format(CREATE_DB_ROLE_FOR_USER_QUERY, quotedUser));
                }
            }
        }

        private void BackupDB()
        {
            BackupDB(_databaseName);
        }

        /// <summary>
        /// Reads the whole file, splits it with ParseTotalScript and executes the pieces in order
        /// on one new connection.
        /// </summary>
        private void ExecuteScript(string fileName)
        {
            var file = new FileInfo(fileName);
            var totalScript = file.OpenText().ReadToEnd();
            var scripts = ParseTotalScript(totalScript);

            using (var connection = _connectionFactory.CreateConnection())
            {
                connection.Open();

                foreach (var script in scripts)
                {
                    connection.Execute(script);
                }
            }
        }
    }
}
