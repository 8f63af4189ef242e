/*
 * Contract for bringing one named database or all databases up to date, optionally creating and
 * backing them up, plus reverting, backing up to and restoring from a directory, and an OnProgress
 * message callback.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.DbManager.Interfaces
{
    public interface IConfigurationDbManager
    {
        bool EnsureDbUpToDate(string databaseName, bool createIfNotExists = false, bool backUpDatabase = false);

        void EnsureAllDatabasesUpToDate(bool backUpDatabase);

        void RevertToPreviousVersion();

        List<string> BackupAllDatabases(string backupDir);

        void RestoreAllDatabases(List<string> databaseNames, string backupDir);

        Action<string> OnProgress { get; set; }
    }
}
