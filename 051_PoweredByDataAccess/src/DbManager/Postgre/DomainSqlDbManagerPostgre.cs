/*
 * Runs the same create, migrate, backup and restore flow as for configuration databases, using
 * PostgreDomainTotalMigrationScript.sql. Here each database is named by a lowercased domain from
 * GetDomainNames. This manager can also drop a domain database. After migrating, it calls
 * NpgsqlDataSourceCache.InvalidateDatabase for the server and database.
 */
using mireza.Common;
using mireza.Common.Database;

using Dapper;

using Npgsql;

using PoweredBy.DataAccess.DbManager.Interfaces;

namespace PoweredBy.DataAccess.DbManager.Postgre;

/// <summary>
/// Класс-менеджер, позволяющий создавать и обновлять базы данных доменов
/// </summary>
public class DomainSqlDbManagerPostgre
	: BasePostgreDbManager, IDomainSqlDbManager
{
	private const string MIGRATION_SCRIPT_NAME = @"PostgreDomainTotalMigrationScript.sql";

	private readonly List<string> _backupDatabases = new();

	public DomainSqlDbManagerPostgre(IConnectionFactory connectionFactory)
		: base(connectionFactory)
	{
	}

	public DomainSqlDbManagerPostgre(string connectionString)
		: base(new PostgreConnectionFactory(connectionString))
	{
	}

	/// <summary>
	/// Unlike the configuration manager, errors here are not wrapped. The name is lowercased first,
	/// so the existence check, backup, migration and recorded name all use the same form.
	/// </summary>
	public bool EnsureDbUpToDate(string databaseName, bool createIfNotExists = false, bool backUpDatabase = false)
	{
		ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));

		databaseName = databaseName.ToLower();

		var isNewDbCreated = false;
		var path = AppDomain.CurrentDomain.BaseDirectory;
		var saver = BuildDbSchemaSaver(databaseName);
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
				BackupDB(databaseName);
				_backupDatabases.Add(databaseName);
			}
		}

		ReportProgress("Applying scripts to database '" + databaseName + "'...");
		string totalMigrationScript = ReadScriptFromFile(Path.Combine(path, MIGRATION_SCRIPT_NAME));

		var csBuilder = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString);
		csBuilder.Database = databaseName;
		var queries = ParseTotalScript(totalMigrationScript);
		using (var conn = new NpgsqlConnection(csBuilder.ConnectionString))
		{
			conn.Open();
			foreach (var query in queries)
			{
				conn.Execute(query);
			}
		}

		// Reached only when every statement has succeeded. A missing database that may not be
		// created returns earlier and skips this call.
		NpgsqlDataSourceCache.InvalidateDatabase(_connectionFactory.ConnectionString, databaseName);
		return isNewDbCreated;
	}

	public void EnsureAllDatabasesUpToDate(bool backUpDatabase)
	{
		_backupDatabases.Clear();
		(GetDomainNames()).ForEach(domainName => EnsureDbUpToDate(domainName, true, backUpDatabase));
	}

	/// <summary>
	/// Restores each recorded database from the default folder, in the order they were backed up,
	/// then empties the list. If a restore throws, the list is kept.
	/// </summary>
	public void RevertToPreviousVersion()
	{
		_backupDatabases.ForEach(backupedDatabase => RevertToPreviousVersion(backupedDatabase));
		_backupDatabases.Clear();
	}

	/// <summary>
	/// Lowercases the name the same way EnsureDbUpToDate does, so the caller's casing does not
	/// change which database is dropped.
	/// </summary>
	public void DeleteDb(string domainName)
	{
		ThrowIf.Argument.IsEmpty(domainName, nameof(domainName));
		var saver = BuildDbSchemaSaver(domainName.ToLowerInvariant());
		saver.RemoveDatabase(true);
	}

	public List<string> BackupAllDatabases(string backupDir)
	{
		var backedUp = new List<string>();
		foreach (var domainName in GetDomainNames())
		{
			if (BuildDbSchemaSaver(domainName).DatabaseExists())
			{
				BackupDB(domainName, backupDir);
				backedUp.Add(domainName);
			}
		}
		return backedUp;
	}

	public void RestoreAllDatabases(List<string> databaseNames, string backupDir)
	{
		foreach (var domainName in databaseNames)
		{
			RevertToPreviousVersion(domainName, backupDir);
		}
	}
}
