/*
 * Contract for bringing one named database or all databases up to date with optional creation and
 * backup, reverting, deleting a domain's database, backup and restore through a directory, and an
 * OnProgress callback.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.DbManager.Interfaces
{
    public interface IDomainSqlDbManager
    {
        void RevertToPreviousVersion();

        void EnsureAllDatabasesUpToDate(bool backUpDatabase);

        bool EnsureDbUpToDate(string databaseName, bool createIfNotExists = false, bool backUpDatabase = false);

        void DeleteDb(string domainName);

        List<string> BackupAllDatabases(string backupDir);

        void RestoreAllDatabases(List<string> databaseNames, string backupDir);

        Action<string> OnProgress { get; set; }
    }
}
