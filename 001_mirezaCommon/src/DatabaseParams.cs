/*
 * Builds file paths and SQLite-style connection strings for per-application and per-user database
 * files, with every folder root supplied by the injected FolderContext. Each Get...Location method
 * joins an application or domain folder, a fixed folder part and a file name that usually embeds
 * the sanitised user name. The matching Get...ConnectionString method then puts that path into the
 * {0} slot of ConnectionString or StatsConnectionString. The class keeps no mutable state, so its
 * methods can be called in any order. Only some connection-string methods reject an empty user
 * name, and the location methods pass it on unchecked.
 */
using System;

namespace mireza.Common
{
    /// <summary>
    /// Provides a raw database connection string.
    /// </summary>
    public class DatabaseParams
    {
        /// <summary>
        /// This is the only dependency: every folder root below comes from it, and it is not
        /// reassigned after construction.
        /// </summary>
        private readonly FolderContext folderContext;

        /// <summary>
        /// No null check is made here, so a null context fails only later, with a
        /// NullReferenceException on the first path or connection-string call.
        /// </summary>
        public DatabaseParams(FolderContext folderContext)
        {
            this.folderContext = folderContext;
        }

        /// <summary>
        /// The {0} slot takes the user name sanitised with StringUtil.SanitiseUserId, like the
        /// other per-user file names.
        /// </summary>
        public const string DOMAIN_MIGRATION_HISTORY_SQLITE_FILE_NAME_FORMAT = "domain-migration-history-{0}.db3";

        /// <summary>
        /// Connection string for a database that is persisted to disk.
        /// </summary>
        public string ConnectionString => "Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Persist";

        /// <summary>
        /// Connection string for a stats database whose journal is kept in memory.
        /// </summary>
        public string StatsConnectionString => "Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Memory;Cache Size=20000;Page Size=4096;";

        /// <summary>
        /// Connection string for history cache.
        /// </summary>
        public string GetHistoryCacheConnectionString(string appName, string userName)
        {
            // Null or empty user names are rejected here, before the path is built;
            // GetHistoryCacheLocation itself does no such check.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            // For a location P, this gives "Data Source=P;Synchronous=Off;Pooling=True;Journal
            // Mode=Persist".
            return string.Format(ConnectionString, GetHistoryCacheLocation(appName, userName));
        }

        public string GetCentralHistoryConnectionString(string importDomain, string userName)
        {
            // The domain is checked first, so when both arguments are empty the exception is about
            // the domain, not the user.
            if (string.IsNullOrEmpty(importDomain))
            {
                throw new ArgumentNullException("importDomain cannot be empty");
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            // The path comes from the domain history folder rather than an application folder, so
            // this file is kept per domain and user, not per application.
            return string.Format(ConnectionString, GetCentralHistoryLocation(importDomain, userName));
        }

        public string GetDocumentRecordConnectionString(string appName, string userName, bool persistent = false)
        {
            // With persistent left at false the file lives under the data folder part; true puts
            // the same file name under the static folder part.
            return string.Format(ConnectionString, GetDocumentRecordCacheLocation(appName, userName, persistent));
        }

        public string GetCentralisedObjectConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetCentralisedObjectCacheLocation(appName, userName));
        }

        public string GetItemResultFailureConnectionString(string appName, string userId)
        {
            // The userId argument goes straight through as the user name that is sanitised into
            // the file name.
            return string.Format(ConnectionString, GetItemResultFailureCacheLocation(appName, userId));
        }

        /// <summary>
        /// Connection string for data database.
        /// </summary>
        public string GetDataConnectionString(string appName, string userName, bool encrypt = true)
        {
            // Encryption is on by default, so callers must pass false explicitly to get the plain
            // connection string.
            if (encrypt == true)
            {
                // The flag is appended before formatting. Because the template has no trailing
                // semicolon, the leading ";" supplies the separator, giving "...;Journal
                // Mode=Persist;encrypt=true" with the path in {0}.
                return string.Format(ConnectionString + ";encrypt=true", GetDataLocation(appName, userName));
            }
            else
            {
                // Even without the flag, this still points at the migration-cache file, not the
                // "-u-" file that GetUnencryptedDataConnectionString uses.
                return string.Format(ConnectionString, GetDataLocation(appName, userName));
            }
        }

        public string GetUnencryptedDataConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetUnencryptedDataLocation(appName, userName));
        }

        /// <summary>
        /// Location of the data database.
        /// </summary>
        public string GetDataLocation(string appName, string userName)
        {
            // Parts are joined by plain concatenation with no separator added, so any path
            // separators must already be in the values FolderContext returns. For example, a user
            // name sanitised to "bob" yields a file named migration-cache-bob.db3.
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"migration-cache-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        public string GetUnencryptedDataLocation(string appName, string userName)
        {
            // The "-u-" infix keeps this file apart from the default data file for the same user,
            // so both can exist side by side.
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"migration-cache-u-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        /// <summary>
        /// Location of the history cache.
        /// </summary>
        public string GetHistoryCacheLocation(string appName, string userName)
        {
            // This file is distinct from the one GetHistoryConnectionString uses, which sits under
            // the history folder part with a different name.
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"migration-history-cache-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        public string GetCentralHistoryLocation(string domainName, string userName)
        {
            // Fills the {0} slot of DOMAIN_MIGRATION_HISTORY_SQLITE_FILE_NAME_FORMAT; a user
            // sanitised to "bob" gives domain-migration-history-bob.db3, appended to the domain
            // history folder.
            return
                this.folderContext.GetDomainHistoryFolder(domainName)
                + string.Format(DOMAIN_MIGRATION_HISTORY_SQLITE_FILE_NAME_FORMAT, StringUtil.SanitiseUserId(userName));
        }

        /// <summary>
        /// Connection string for object cache.
        /// </summary>
        public string GetObjectCacheConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetObjectCacheLocation(appName, userName));
        }

        /// <summary>
        /// Location of the migration object cache.
        /// </summary>
        public string GetObjectCacheLocation(string appName, string userName)
        {
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"migration-object-cache-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        /// <summary>
        /// Connection string for object binary cache.
        /// </summary>
        public string GetObjectBinaryCacheConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetObjectBinaryCacheLocation(appName, userName));
        }

        /// <summary>
        /// Location of the migration binary cache.
        /// </summary>
        public string GetObjectBinaryCacheLocation(string appName, string userName)
        {
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"migration-binary-cache-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        /// <summary>
        /// Location of the document record cache.
        /// </summary>
        public string GetDocumentRecordCacheLocation(string appName, string userName, bool persistent = false)
        {
            // Both branches use the same file name, so the persistent flag only chooses between
            // the data and static folder parts.
            if (!persistent)
            {
                return
                    this.folderContext.GetApplicationFolder(appName)
                    + FolderContext.DataFolderPart
                    + $"document-record-cache-{StringUtil.SanitiseUserId(userName)}.db3";
            }
            else
            {
                return
                    this.folderContext.GetApplicationFolder(appName)
                    + FolderContext.StaticFolderPart
                    + $"document-record-cache-{StringUtil.SanitiseUserId(userName)}.db3";
            }
        }

        /// <summary>
        /// Location of the centralised object cache.
        /// </summary>
        public string GetCentralisedObjectCacheLocation(string appName, string userName)
        {
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"centralised-object-cache-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        /// <summary>
        /// Location of the item result failure cache.
        /// </summary>
        public string GetItemResultFailureCacheLocation(string appName, string userName)
        {
            return
                folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"failed-migration-results-cache-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        /// <summary>
        /// Connection location for results
        /// </summary>
        public string GetResultsLocation(string appName, string userName)
        {
            // This is the same path GetResultsConnectionString builds, but this method does no
            // empty-name check.
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"migration-results-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        /// <summary>
        /// Location of a temporary Notes NSF file.
        /// </summary>
        public string GetTempNsfLocation(string appName, string userName)
        {
            // Unlike the other locations, this returns a .nsf file path and has no
            // connection-string method in this class.
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"tempnsf-{StringUtil.SanitiseUserId(userName)}.nsf";
        }

        /// <summary>
        /// Location of SharingLink Users' Emails database
        /// </summary>
        public string GetSharingLinkUserEmailsLocation(string appName, string userName)
        {
            return
                this.folderContext.GetApplicationFolder(appName)
                + FolderContext.DataFolderPart
                + $"sharing-users-emails-{StringUtil.SanitiseUserId(userName)}.db3";
        }

        /// <summary>
        /// Connection string for SharingLink Users' Emails database
        /// </summary>
        public string GetSharingLinkUserEmailsConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetSharingLinkUserEmailsLocation(appName, userName));
        }

        /// <summary>
        /// Connection string for the Auth cache.
        /// </summary>
        public string GetAuthCacheConnectionString(string appName)
        {
            // The auth cache file name is taken whole from FolderContext, and no user name goes
            // into it.
            return string.Format(ConnectionString, folderContext.GetAuthCacheFileName(appName));
        }

        /// <summary>
        /// Connection string for migration statistics database.
        /// </summary>
        /// <param name="appName">Application name.</param>
        public string GetStatisticsConnectionString(string appName)
        {
            // Uses the stats template, which keeps the journal in memory and sets a cache size of
            // 20000 and a page size of 4096. There is one such file per application, not per user.
            return string.Format(this.StatsConnectionString, this.folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-statistics.db3");
        }

        /// <summary>
        /// Connection string for the folder mappings.
        /// </summary>
        /// <param name="appName">Application name.</param>
        public string GetFolderMappingsConnectionString(string appName)
        {
            // One file per application, placed under the static folder part instead of the data
            // folder part.
            return string.Format(this.ConnectionString, this.folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "folder-mappings.db3");
        }

        /// <summary>
        /// Connection string for the system address book database.
        /// </summary>
        /// <param name="appName">Application name.</param>
        public string GetSystemAddressBookConnectionString(string appName)
        {
            // One file per application, with an .sdb3 extension unlike the .db3 files elsewhere.
            return string.Format(this.ConnectionString, this.folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "system-address-book-cache.sdb3");
        }

        public string GetHistoryConnectionString(string appName, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            // History files live under their own history folder part, separate from the data
            // folder part used by the caches.
            return string.Format(this.ConnectionString, this.folderContext.GetApplicationFolder(appName) + FolderContext.HistoryFolderPart + $"migration-history-{StringUtil.SanitiseUserId(userName)}.db3");
        }

        public string GetPersistentHistoryConnectionString(string appName, string userName)
        {
            // No empty-name check is done here, unlike in GetHistoryConnectionString.
            return string.Format(this.ConnectionString, this.folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + $"persistent-history-{StringUtil.SanitiseUserId(userName)}.db3");
        }

        /// <summary>
        /// Connection string for results
        /// </summary>
        public string GetResultsConnectionString(string appName, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            // Builds the same path as GetResultsLocation inline rather than calling it, so a
            // change to one file name must be copied to the other.
            return string.Format(this.ConnectionString, this.folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + $"migration-results-{StringUtil.SanitiseUserId(userName)}.db3");
        }

        public string GetEnvironmentScanConnectionString(string appName, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be empty");
            }

            // The report file is placed under the environment scan folder part, apart from the
            // data, static and history files.
            return string.Format(this.ConnectionString, this.folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanFolderPart + $"ennironmment-scan-report-{StringUtil.SanitiseUserId(userName)}.db3");
        }
    }
}
