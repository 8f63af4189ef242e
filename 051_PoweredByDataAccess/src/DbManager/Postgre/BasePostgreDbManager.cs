/*
 * Shared base for the PostgreSQL database managers. It reads configuration ids and project domains
 * through the connection factory, builds schema savers that check for and create target databases,
 * and backs up or restores single databases by running pg_dump and pg_restore as child processes.
 * Backup and restore both find the tool folder from the server's major version in the Windows
 * registry, measure the database to pick a wait limit, and then pass the command to
 * ExecuteCommand. A backup writes one dump file per database name and a restore reads that same
 * path, so both calls must get the same backup directory. Progress messages go to the optional
 * OnProgress callback.
 */
using mireza.Common;
using mireza.Common.Database;

using Dapper;

using Microsoft.Win32;

using Npgsql;

using System.Diagnostics;

namespace PoweredBy.DataAccess.DbManager.Postgre;

/// <summary>
/// Класс-менеджер, позволяющий создавать и обновлять базы данных конфигураций и доменов
/// </summary>
public abstract class BasePostgreDbManager
{
	public const string IS_USER_EXISTS_QUERY = @"SELECT 1 FROM pg_roles WHERE rolname = @UserName;";
	/// <summary>
	/// {0} is the role name inside identifier quotes and {1} is the password inside a string
	/// literal. Both are filled by string formatting, because DDL statements like this one take no
	/// bind parameters.
	/// </summary>
	public const string CREATE_USER_QUERY = @"CREATE USER ""{0}"" WITH PASSWORD '{1}' SUPERUSER;";
	public const string CREATE_DB_ROLE_FOR_USER_QUERY = @"ALTER USER ""{0}"" CREATEDB;";
	/// <summary>
	/// Uses the same placeholders as CREATE_USER_QUERY. It resets an existing role's password and
	/// grants SUPERUSER and CREATEDB in one statement.
	/// </summary>
	public const string ALTER_USER_QUERY = @"ALTER ROLE ""{0}"" WITH PASSWORD '{1}' SUPERUSER CREATEDB;";

	/// <summary>
	/// Server-level queries (version, database size) connect here, because the database they ask
	/// about may not exist.
	/// </summary>
	public const string DEFAULT_DB = "postgres";
	public const string DEFAULT_USER = "postgres";

	/// <summary>
	/// Returns each distinct non-empty domain of a platform connection that is the destination of
	/// some project connection. The inner join on Configurations limits this to projects with at
	/// least one configuration. DISTINCT here is case-sensitive, and GetDomainNames merges case
	/// variants afterwards.
	/// </summary>
	protected const string GET_PROJECT_DOMAINS_SCRIPT = @"SELECT DISTINCT pc2.""Domain""
FROM ""ProjectConnections"" as pc
INNER JOIN ""Projects"" as p on p.""Id"" = pc.""ProjectId""
INNER JOIN ""Configurations"" as c on p.""Id"" = c.""ProjectId""
INNER JOIN ""PlatformConnections"" as pc2 on pc2.""Id"" = pc.""DestinationConnectionId""
WHERE pc.""DestinationConnectionId"" IS NOT NULL
  AND pc2.""Domain"" IS NOT NULL AND pc2.""Domain"" <> '';";

	/// <summary>
	/// ConfigurationDbManagerPostgre lowercases each of these ids and uses it as that
	/// configuration's database name.
	/// </summary>
	protected const string GET_CONFIGURATIONS_SCRIPT = @"SELECT ""Id"" FROM ""Configurations"";";

	/// <summary>
	/// Provides the connection string that backup and restore parse for host, port and credentials,
	/// and the connections for the lookup queries.
	/// </summary>
	protected readonly IConnectionFactory _connectionFactory;

	#region Constructor
	protected BasePostgreDbManager(IConnectionFactory connectionFactory)
	{
		_connectionFactory = connectionFactory;
	}
	#endregion
	/// <summary>
	/// When null, ReportProgress does nothing. The handler runs synchronously on the calling
	/// thread, so a slow handler delays backups and migrations.
	/// </summary>
	public Action<string>? OnProgress
	{
		get;
		set;
	}

	protected void ReportProgress(string message)
	{
		OnProgress?.Invoke(message);
	}

	protected IDbSchemaSaver BuildDbSchemaSaver(string database)
	{
		// The schema saver checks, creates and drops the database from the server's maintenance
		// database, since the named one may not exist yet.
		var maintenanceConnectionString = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString) { Database = "postgres" }.ConnectionString;
		return new DbSchemaSaverPostgre<NpgsqlConnection, NpgsqlCommand>(maintenanceConnectionString, database, (FolderContext?)null);
	}

	/// <summary>
	/// Lowercases before deduplicating, so 'Corp.Local' and 'corp.local' from the query become one
	/// entry, 'corp.local'. Callers use these values directly as database names.
	/// </summary>
	protected List<string> GetDomainNames()
	{
		using (var connection = _connectionFactory.CreateConnection())
		{
			connection.Open();
			return [.. connection.Query<string>(GET_PROJECT_DOMAINS_SCRIPT)
				.Select(domain => domain.ToLowerInvariant())
				.Distinct(StringComparer.Ordinal)
			];
		}
	}

	protected List<Guid> GetConfigurationIds()
	{
		using (var connection = _connectionFactory.CreateConnection())
		{
			connection.Open();
			return [.. connection.Query<Guid>(GET_CONFIGURATIONS_SCRIPT)];
		}
	}

	/// <summary>
	/// Reads the whole file as text. A missing file gives a FileNotFoundException that names the
	/// file.
	/// </summary>
	protected string ReadScriptFromFile(string fileName)
	{
		var fileInfo = new FileInfo(fileName);
		if (!fileInfo.Exists)
		{
			throw new FileNotFoundException("Script file '" + fileName + "' not found");
		}
		using (var sr = fileInfo.OpenText())
		{
			return sr.ReadToEnd();
		}
	}

	protected void RevertToPreviousVersion(string databaseName)
	{
		RevertToPreviousVersion(databaseName, null);
	}

	/// <summary>
	/// Restores from '&lt;backupDir or default folder&gt;/&lt;databaseName&gt;.dump', the file
	/// BackupDB writes for the same name and directory. pg_restore -C connects to the postgres
	/// database and creates the database recorded in the dump before loading it, so the target name
	/// comes from the dump.
	/// </summary>
	protected void RevertToPreviousVersion(string databaseName, string? backupDir)
	{
		ReportProgress("Restoring database '" + databaseName + "'...");
		// Passing false means a restore never creates the folder; if the folder is missing, the
		// file check below fails.
		var backupFilePath = GetBackupFilePath(databaseName, false, backupDir);
		if (!File.Exists(backupFilePath))
		{
			throw new FileNotFoundException(
				$"Could not restore database '{databaseName}'. Backup dump file was not found: '{backupFilePath}'.",
				backupFilePath);
		}

		var path = GetPgUtilityPath(_connectionFactory.ConnectionString);
		if (string.IsNullOrEmpty(path))
		{
			throw new InvalidOperationException($"Could not restore database '{databaseName}'. PgRestore utility was not found.");
		}
		// The connection serves only as a source for its connection string and is not opened here.
		var conn = _connectionFactory.CreateConnection();
		var builder = new NpgsqlConnectionStringBuilder(conn.ConnectionString);
		var user = builder.Username;
		var host = builder.Host;
		var password = builder.Password;
		var port = builder.Port;
		// The size is measured before the restore and only chooses the wait limit in
		// ExecuteCommand.
		var dbSize = GetPostgreDbSize(conn.ConnectionString, databaseName);

		// The child process inherits PGPASSWORD from this process's environment, and the variable
		// stays set after the call.
		Environment.SetEnvironmentVariable("PGPASSWORD", password);
		var command = $@"""{path}{Path.DirectorySeparatorChar}pg_restore.exe""";
		var args = $@"-U {user} -h {host} -p {port} -C -d postgres ""{backupFilePath}""";
		ExecuteCommand(command, args, dbSize);
	}

	/// <summary>
	/// Without backupBaseDir, the fixed default folder under C:\ProgramData is used. The folder is
	/// created only when asked for and missing. For example, backupBaseDir 'D:\bk' and database
	/// 'abc' give 'D:\bk\abc.dump', and a later backup of the same name overwrites that file.
	/// </summary>
	private static string GetBackupFilePath(string databaseName, bool createFolderIfNotExists, string? backupBaseDir = null)
	{
		var backupDir = !string.IsNullOrEmpty(backupBaseDir)
			? backupBaseDir
			: $@"C:{Path.DirectorySeparatorChar}ProgramData{Path.DirectorySeparatorChar}Northwind Systems{Path.DirectorySeparatorChar}Postgres-Backup";
		if (!Directory.Exists(backupDir) & createFolderIfNotExists)
		{
			Directory.CreateDirectory(backupDir);
		}
		var backupFilePath = Path.Combine(backupDir, databaseName + ".dump");

		return backupFilePath;
	}

	/// <summary>
	/// Возвращает путь папки с именем в формате <c>yyyy-MM-dd_HH-mm-ss_v{versionString}</c>.
	/// </summary>
	public static string BuildTimestampedBackupFolder(string baseFolder, string versionString)
	{
		// Uses local time. The format has no colons, so the result is a valid folder name on
		// Windows.
		var name = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_v" + versionString;
		return Path.Combine(baseFolder, name);
	}

	protected void BackupDB(string databaseName)
	{
		BackupDB(databaseName, null);
	}

	/// <summary>
	/// The tool check comes before the folder is created, so a missing pg_dump leaves no new folder
	/// behind.
	/// </summary>
	protected void BackupDB(string databaseName, string? backupDir)
	{
		ReportProgress("Backing up database '" + databaseName + "'...");
		var path = GetPgUtilityPath(_connectionFactory.ConnectionString);
		if (string.IsNullOrEmpty(path))
		{
			throw new InvalidOperationException($"Could not Backup database '{databaseName}'. PgDump utility was not found.");
		}

		var backupFilePath = GetBackupFilePath(databaseName, true, backupDir);
		var conn = _connectionFactory.CreateConnection();
		var builder = new NpgsqlConnectionStringBuilder(conn.ConnectionString);
		var user = builder.Username;
		var host = builder.Host;
		var password = builder.Password;
		var port = builder.Port;

		var dbSize = GetPostgreDbSize(conn.ConnectionString, databaseName);
		Environment.SetEnvironmentVariable("PGPASSWORD", password);
		var command = $@"""{path}{Path.DirectorySeparatorChar}pg_dump.exe""";
		// -F c writes the custom archive format that pg_restore reads.
		var args = $@"-U {user} -h {host} -p {port} -d {databaseName} -F c -f ""{backupFilePath}""";
		ExecuteCommand(command, args, dbSize);
	}


	/// <summary>
	/// Connects to the postgres database and reads server_version. The text is cut to five
	/// characters, trimmed, and cut again at the first '-'. For example, '16.2 (Debian ...)'
	/// becomes '16.2 ' and then '16.2'. A null result comes back as an empty string.
	/// </summary>
	public static string GetPostgreServerVersion(string connectionString)
	{
		ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
		var builder = new NpgsqlConnectionStringBuilder(connectionString);
		builder.Database = DEFAULT_DB;
		var version = string.Empty;
		using (var conn = new NpgsqlConnection(builder.ConnectionString))
		{
			conn.Open();
			version = conn.ExecuteScalar<string>(@"SHOW server_version;");
		}
		if (!string.IsNullOrEmpty(version))
		{
			if (version.Length > 5)
			{
				version = version[..5].Trim();
			}
			if (version.Contains('-'))
			{
				version = version.Split('-')[0];
			}
		}
		return version ?? string.Empty;
	}

	/// <summary>
	/// Parses the server version with System.Version and keeps its major part; for example, '16.2'
	/// gives the key postgresql-x64-16. It first looks for that PostgreSQL installation key and
	/// returns '&lt;Base Directory&gt;\bin'. Failing that, it tries a pgAdmin 4 key and returns
	/// '&lt;InstallPath&gt;\runtime'. Otherwise it returns an empty string, which callers turn into
	/// an InvalidOperationException. Each key is looked up in the 32-bit registry view first, then
	/// the 64-bit one. The tools must be installed on the machine running this code.
	/// </summary>
	private static string GetPgUtilityPath(string connectionString)
	{
		var version = new Version(GetPostgreServerVersion(connectionString));
		var PostgreMajorVersion = version.Major;

		var keyPath = $@"SOFTWARE{Path.DirectorySeparatorChar}PostgreSQL{Path.DirectorySeparatorChar}Installations{Path.DirectorySeparatorChar}postgresql-x64-{PostgreMajorVersion}";
		var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(keyPath) ?? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(keyPath);

		if (key != null)
		{
			string? installLocation = key.GetValue("Base Directory")?.ToString();
			return @$"{installLocation + Path.DirectorySeparatorChar}bin";

		}

		//check pgAdmin installtion
		var pgAdminPath = $@"SOFTWARE{Path.DirectorySeparatorChar}pgAdmin 4";
		var pgAdminKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(pgAdminPath) ?? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(pgAdminPath);

		if (pgAdminKey != null)
		{
			string? pgAdminLocation = pgAdminKey.GetValue("InstallPath")?.ToString();
			return @$"{pgAdminLocation + Path.DirectorySeparatorChar}runtime";
		}

		return string.Empty;
	}

	/// <summary>
	/// Integer division truncates, so 3.5 GB gives 3, which is Medium. Below 2 GB is Small, and 10
	/// GB or more is Large.
	/// </summary>
	private PostgreDbSize GetPostgreDbSize(string connectionString, string databaseName)
	{
		var builder = new NpgsqlConnectionStringBuilder(connectionString);
		builder.Database = DEFAULT_DB;
		using (var conn = new NpgsqlConnection(builder.ConnectionString))
		{
			conn.Open();
			var getQueryText = "SELECT pg_database_size(datname) FROM pg_database WHERE datname = @DatabaseName";
			// A missing database yields no row (null) and a null size yields DBNull; both fall back
			// to 0L.
			var size = conn.ExecuteScalar(getQueryText, new { DatabaseName = databaseName }) as long? ?? 0L;

			long sizeInGb = size / 1024 / 1024 / 1024;

			if (sizeInGb < 2) return PostgreDbSize.Small;
			if (sizeInGb < 10) return PostgreDbSize.Medium;
			return PostgreDbSize.Large;
		}
	}

	/// <summary>
	/// Waits up to 10, 30 or 90 minutes depending on size. Standard error starts being read before
	/// the wait, so the child can keep writing to it while this thread blocks. If the wait ends
	/// while the process is still running, reading ExitCode throws InvalidOperationException, which
	/// is rethrown as the timeout message. A non-zero exit code raises an exception that carries
	/// the collected standard error.
	/// </summary>
	private void ExecuteCommand(string command, string args, PostgreDbSize dbSize)
	{
		var timeout = 0;
		try
		{
			switch (dbSize)
			{
				case PostgreDbSize.Small:
					timeout = 10;//min
					break;
				case PostgreDbSize.Medium:
					timeout = 30;//min
					break;
				case PostgreDbSize.Large:
					timeout = 90;//min
					break;
				default:
					break;
			}

			var processStartInfo = new ProcessStartInfo(command, args)
			{
				RedirectStandardError = true,
				RedirectStandardOutput = true,
				UseShellExecute = false,
				CreateNoWindow = true
			};

			var process = new Process() { StartInfo = processStartInfo };
			process.Start();

			var error = process.StandardError.ReadToEndAsync();
			process.WaitForExit(timeout * 60 * 1000);
			if (process.ExitCode != 0)
			{
				throw new Exception($"Failed to execute command {command} with args {args}. Error: {error.Result}");
			}
		}
		catch (InvalidOperationException)
		{
			throw new Exception($"Error executing command '{command}'. Process timed out after {timeout} minutes.");
		}
	}

	protected List<string> ParseTotalScript(string totalScript)
	{
		return PostgreScriptParser.ParseTotalScript(totalScript);
	}
}
