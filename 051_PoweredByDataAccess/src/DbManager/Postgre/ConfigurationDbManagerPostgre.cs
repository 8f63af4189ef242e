/*
 * Brings each configuration database up to the schema in
 * PostgreConfigurationTotalMigrationScript.sql, which is read from the application's base folder.
 * Each configuration id, lowercased, is the database name. EnsureDbUpToDate can back up existing
 * databases first and records their names in _backupDatabases. The parameterless
 * RevertToPreviousVersion later restores those databases and empties the list. BackupAllDatabases
 * and RestoreAllDatabases do the same with a folder the caller chooses and an explicit list of
 * names.
 */
using mireza.Common;
using mireza.Common.Database;
using mireza.Common.Exceptions;

using Dapper;

using Npgsql;

using PoweredBy.DataAccess.DbManager.Interfaces;

namespace PoweredBy.DataAccess.DbManager.Postgre;

/// <summary>
/// Класс-менеджер, позволяющий создавать и обновлять базы данных конфигураций
/// </summary>
public class ConfigurationDbManagerPostgre
	: BasePostgreDbManager, IConfigurationDbManager
{
	private const string MIGRATION_SCRIPT_NAME = @"PostgreConfigurationTotalMigrationScript.sql";

	/// <summary>
	/// Holds the databases backed up by EnsureDbUpToDate since the last clear. Their dumps are
	/// restored from the default backup folder.
	/// </summary>
	private readonly List<string> _backupDatabases = new();

	public ConfigurationDbManagerPostgre(IConnectionFactory connectionFactory)
		: base(connectionFactory)
	{
	}

	public ConfigurationDbManagerPostgre(string connectionString)
		: base(new PostgreConnectionFactory(connectionString))
	{
	}

	/// <summary>
	/// Создает или выполняет миграцию базы данных для конфигурации
	/// </summary>
	/// <param name="backUpDatabase">выполнить резерватную копию базы данных</param>
	/// <exception cref="DatabaseUpdateException"></exception>
	public bool EnsureDbUpToDate(string databaseName, bool createIfNotExists = false, bool backUpDatabase = false)
	{
		ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));

		try
		{
			var dbName = databaseName.ToLower();
			var isNewDbCreated = false;
			var path = AppDomain.CurrentDomain.BaseDirectory;
			var saver = BuildDbSchemaSaver(dbName);
			if (!saver.DatabaseExists())
			{
				if (createIfNotExists)
				{
					saver.CreateDatabase();
					isNewDbCreated = true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				if (backUpDatabase)
				{
					// The name is added only after the backup succeeds, so a failed backup is
					// never recorded for revert.
					BackupDB(dbName);
					_backupDatabases.Add(dbName);
				}
			}

			ReportProgress("Applying scripts to database '" + dbName + "'...");
			string totalMigrationScript = ReadScriptFromFile(Path.Combine(path, MIGRATION_SCRIPT_NAME));
			var queries = ParseTotalScript(totalMigrationScript);

			var csBuilder = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString);
			csBuilder.Database = dbName;

			using (var conn = new NpgsqlConnection(csBuilder.ConnectionString))
			{
				conn.Open();
				foreach (var query in queries)
				{
					conn.Execute(query);
				}
			}
			return isNewDbCreated;
		}
		catch (Exception ex)
		{
			throw new DatabaseUpdateException("Error while updating database " + databaseName, ex);
		}
	}

	/// <summary>
	/// Clearing the list first limits a later revert to this run. An exception stops the loop;
	/// databases migrated before it keep their changes, and those already backed up stay in the
	/// list.
	/// </summary>
	public void EnsureAllDatabasesUpToDate(bool backUpDatabase)
	{
		_backupDatabases.Clear();
		(GetConfigurationIds()).ForEach(conf =>
		{
			var databaseName = conf.ToString().ToLowerInvariant();
			EnsureDbUpToDate(databaseName, true, backUpDatabase);
		});
	}

	public void RevertToPreviousVersion()
	{
		if (_backupDatabases is not null && _backupDatabases.Count > 0)
		{
			_backupDatabases.ForEach(backupedDatabase => RevertToPreviousVersion(backupedDatabase));
			_backupDatabases.Clear();
		}
	}

	/// <summary>
	/// Dumps only databases that exist. The returned names are what RestoreAllDatabases needs,
	/// together with the same backupDir.
	/// </summary>
	public List<string> BackupAllDatabases(string backupDir)
	{
		var backedUp = new List<string>();
		foreach (var conf in GetConfigurationIds())
		{
			var databaseName = conf.ToString().ToLowerInvariant();
			if (BuildDbSchemaSaver(databaseName).DatabaseExists())
			{
				BackupDB(databaseName, backupDir);
				backedUp.Add(databaseName);
			}
		}
		return backedUp;
	}

	public void RestoreAllDatabases(List<string> databaseNames, string backupDir)
	{
		foreach (var databaseName in databaseNames)
		{
			RevertToPreviousVersion(databaseName, backupDir);
		}
	}
}
