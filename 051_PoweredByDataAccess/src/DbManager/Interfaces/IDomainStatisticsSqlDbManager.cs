/*
 * Contract that DomainStatisticsSqlDbManagerPostgre fulfils: update every domain or one domain, an
 * installation-time update with or without backup, revert, delete by domain, and directory backup
 * whose returned database names RestoreAllDatabases takes back.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.DbManager.Interfaces
{
    public interface IDomainStatisticsSqlDbManager
    {
        void EnsureDbUpToDate(bool createIfNotExists = false, bool backUpDatabase = false);

        bool EnsureDbUpToDate(string domainName, bool createIfNotExists = false, bool backUpDatabase = false);

        void RevertToPreviousVersion();

        void UpdateDomainStatisticsDatabasesDuringInstallation();

        void UpdateDomainStatisticsDatabasesDuringInstallation(bool backUpDatabase);

        void DeleteDb(string domainName);

        List<string> BackupAllDatabases(string backupDir);

        void RestoreAllDatabases(List<string> databaseNames, string backupDir);

        Action<string> OnProgress { get; set; }
    }
}
