/*
 * Builds file paths and SQLite connection strings for an application's or domain's local caches,
 * history, results and scan stores. Each path starts with a folder from the FolderContext given to
 * the constructor, which may be an application, domain or auth folder. Then come a part constant
 * such as FolderContext.DataFolderPart, a fixed prefix, the user name passed through
 * StringUtil.SanitiseUserId, and an extension. Connection strings format that path into one of
 * three templates whose {0} is the data source, and some methods first append ";encrypt=true" to
 * the template. Most methods check nothing, and those that validate are noted where they do.
 */
using System;

namespace mireza.Common
{
    /// <summary>
    /// Class that holds constant database parameters.
    /// </summary>
    public class DatabaseParams
    {
        /// <summary>
        /// Every location is resolved through this instance when a method is called, so paths
        /// follow its folders at that moment.
        /// </summary>
        readonly FolderContext _folderContext;
       
        /// <summary>
        /// Formatted with the sanitized user name, giving domain-migration-history-S.db3, where S
        /// is the result of SanitiseUserId.
        /// </summary>
        public const string DOMAIN_MIGRATION_HISTORY_SQLITE_FILE_NAME_FORMAT = @"domain-migration-history-{0}.db3";
        /// <summary>
        /// Formatted the same way and placed in the per-configuration failed-item folder.
        /// </summary>
        public const string DOMAIN_CONFIGURATION_FAILED_ITEM_SQLITE_FILE_NAME_FORMAT = @"failed-items-{0}.db3";
        /// <summary>
        /// Public prefix; GetFileDataConnectionString spells its own "e2-file-data-" prefix instead
        /// of reading this value.
        /// </summary>
        public const string FILE_DATA = "file-data-";

        /// <summary>
        /// Database parameters constructor.
        /// </summary>
        public DatabaseParams(FolderContext folderContext)
        {
            this._folderContext = folderContext;
        }

        /// <summary>
        /// SQLite connection string property.
        /// </summary>
        public string ConnectionString
        {
            // Default template. Synchronous=Off skips waiting for disk syncs, and Journal
            // Mode=Persist keeps the rollback journal file between transactions instead of
            // deleting it. Having no trailing semicolon lets callers append ";encrypt=true"
            // directly.
            get { return "Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Persist"; }
            
        }

        /// <summary>
        /// Same settings but with the rollback journal turned off; here it serves the two
        /// unique-item scan statistics stores.
        /// </summary>
        public string ConnectionStringEnvironmentScanUniqueItems
        {
            get { return "Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Off"; }
        }

        /// <summary>
        /// Keeps the journal in memory and sets a 20000-page cache of 4096-byte pages. It already
        /// ends in a semicolon, and here only GetStatisticsConnectionString uses it.
        /// </summary>
        public string StatsConnectionString
        {
            get { return "Data Source={0};Synchronous=Off;Pooling=True;Journal Mode=Memory;Cache Size=20000;Page Size=4096;"; }
        }

        /// <summary>
        /// Rejects a null or empty user name with ArgumentException before any path is built;
        /// appName is not checked.
        /// </summary>
        public string GetHistoryCacheConnectionString(string appName, string userName)
        {
            if (string.IsNullOrEmpty(userName)) throw new ArgumentException("userName cannot be empty");

            return string.Format(ConnectionString, GetHistoryCacheLocation(appName, userName));
        }

        public string GetCentralHistoryConnectionString(string importDomain, string userName)
        {
            // Both arguments are checked through ThrowIf before the path is built; the file sits
            // in the domain history folder rather than an application folder.
            ThrowIf.Argument.IsEmpty(importDomain, "importDomain");
            ThrowIf.Argument.IsEmpty(userName, "userName");
            return string.Format(ConnectionString, GetCentralHistoryLocation(importDomain, userName));
        }

        public string GetCentralFailedItemsConnectionString(string importDomain, string userName, string configurationId)
        {
            ThrowIf.Argument.IsEmpty(importDomain, "importDomain");
            ThrowIf.Argument.IsEmpty(userName, "userName");
            // All three arguments are checked, and configurationId selects the failed-item folder,
            // so each configuration gets its own file per user.
            ThrowIf.Argument.IsEmpty(configurationId, "configurationId");

            return string.Format(ConnectionString, GetCentralFailedItemLocation(importDomain, userName, configurationId));
        }

        /// <summary>
        /// persistent is passed through and selects the static folder instead of the data folder.
        /// </summary>
        public string GetDocumentRecordConnectionString(string appName, string userName, bool persistent = false)
        {
            return string.Format(ConnectionString, GetDocumentRecordCacheLocation(appName, userName, persistent));
        }

        public string GetCentralisedObjectConnectionString(string appName, string userName)
        {
            return string.Format(ConnectionString, GetCentralisedObjectCacheLocation(appName, userName));
        }

        public string GetItemResultFailureConnectionString(string appName, string userId)
        {
            return string.Format(ConnectionString, GetItemResultFailureCacheLocation(appName, userId));
        }

        public string GetFailedItemRetryConnectionString(string appName, string userId)
        {
            return string.Format(ConnectionString, GetFailedItemRetryCacheLocation(appName, userId));
        }

        public string GetDataCacheConnectionString(string appName, string userName)
        {
            // Appends ";encrypt=true" after the template. For path P this gives Data
            // Source=P;Synchronous=Off;Pooling=True;Journal Mode=Persist;encrypt=true.
            return string.Format(this.ConnectionString + ";encrypt=true", GetDataCacheLocation(appName, userName));
        }

        public string GetDataCacheLocation(string appName, string userName)
        {
            // Parts are joined by plain concatenation with no separator added, so separators must
            // come from the folder and part values. The result is application folder + data part +
            // migration-cache-S.db3.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetDataConnectionString(string appName, string userName)
        {
            return string.Format(this.ConnectionString + ";encrypt=true", GetDataLocation(appName, userName));
        }

        public string GetDataLocation(string appName, string userName)
        {
            // Differs from GetDataCacheLocation only by the "a-" after migration-cache-, so for
            // the same user the two stores use different files.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-cache-a-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetHistoryCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-history-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetCentralHistoryLocation(string domainName, string userName)
        {
            // The domain folder is used as returned and followed by the formatted file name, with
            // no part constant inserted.
            return _folderContext.GetDomainHistoryFolder(domainName) + string.Format(DOMAIN_MIGRATION_HISTORY_SQLITE_FILE_NAME_FORMAT, StringUtil.SanitiseUserId(userName));
        }

        public string GetCentralFailedItemLocation(string domainName, string userName, string configurationId)
        {
            return _folderContext.GetDomainFailedItemFolder(domainName, configurationId) + string.Format(DOMAIN_CONFIGURATION_FAILED_ITEM_SQLITE_FILE_NAME_FORMAT, StringUtil.SanitiseUserId(userName));
        }

        public string GetDictionaryCacheConnectionString(string appName, string userName)
        {
            return string.Format(this.ConnectionString + ";encrypt=true", GetObjectCacheLocation(appName, userName));
        }

        public string GetObjectCacheLocation(string appName, string userName)
        {
            // This is the file behind GetDictionaryCacheConnectionString, which adds the encrypt
            // flag.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-object-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetDomainDictionaryCacheConnectionString(string domainName, string userName)
        {
            return string.Format(this.ConnectionString + ";encrypt=true", GetDomainObjectCacheLocation(domainName, userName));
        }

        public string GetDomainObjectCacheLocation(string domainName, string userName)
        {
            // Uses the domain static folder directly, with a "static-" prefix and no part
            // constant.
            return _folderContext.GetDomainStaticFolder(domainName) + "static-migration-object-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetObjectBinaryCacheConnectionString(string appName, string userName)
        {
            // Unlike the object cache, the binary cache string gets no encrypt flag.
            return string.Format(this.ConnectionString, GetObjectBinaryCacheLocation(appName, userName));
        }

        public string GetObjectBinaryCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-binary-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetDocumentRecordCacheLocation(string appName, string userName, bool persistent = false)
        {
            // When persistent is false the file sits under the data part; when true, the same file
            // name sits under the static part.
            if (!persistent)
            {
                return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "document-record-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
            }

            return _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "document-record-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetCentralisedObjectCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "centralised-object-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetItemResultFailureCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "failed-migration-results-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetItemResultSuccessCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "successful-migration-results-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetFailedItemRetryCacheLocation(string appName, string userName)
        {
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "failed-item-retry-cache-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetResultsLocation(string appName, string userName)
        {
            // Same path that GetResultsConnectionString formats, but without that method's
            // user-name check.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-results-" + StringUtil.SanitiseUserId(userName) + ".db3";
        }

        public string GetTempNsfLocation(string appName, string userName)
        {
            // Uses the .nsf extension rather than .db3.
            return _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "tempnsf-" + StringUtil.SanitiseUserId(userName) + ".nsf";
        }

        public string GetAuthCacheConnectionString(string appName)
        {
            // The file name comes wholly from FolderContext.GetAuthCacheFileName, given the app
            // name and the literal "e4-".
            return string.Format(this.ConnectionString + ";encrypt=true", _folderContext.GetAuthCacheFileName(appName, "e4-"));
        }

        public string GetStatisticsConnectionString(string appName)
        {
            // A fixed per-application file with no user part, so the path is the same whichever
            // user calls it.
            return string.Format(StatsConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-statistics.db3");
        }

        public string GetFolderMappingsConnectionString(string appName)
        {
            // Folder mappings sit under the static part, with one file per application.
            return string.Format(ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "folder-mappings.db3");
        }

        public string GetSystemAddressBookConnectionString(string appName)
        {
            // The .sdb3 extension means the *.db3* pattern in DbSchemaSaver.RemoveCacheFiles would
            // not match this name.
            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "system-address-book-cache.sdb3");
        }

        public string GetHistoryConnectionString(string appName, string userName)
        {
            // Rejects a null or empty user name first. History uses HistoryFolderPart, while the
            // history cache sits under the data part.
            if (string.IsNullOrEmpty(userName)) throw new ArgumentException("userName cannot be empty");

            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.HistoryFolderPart + "migration-history-" + StringUtil.SanitiseUserId(userName) + ".db3");
        }

        public string GetPersistentHistoryConnectionString(string appName, string userName)
        {
            // Persistent history goes under the static part, with no user-name check.
            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "persistent-history-" + StringUtil.SanitiseUserId(userName) + ".db3");
        }

        public string GetFileDataConnectionString(string appName, string userName)
        {
            // Encrypted file-data store under the static part, named e2-file-data-S.db3.
            return string.Format(this.ConnectionString + ";encrypt=true", _folderContext.GetApplicationFolder(appName) + FolderContext.StaticFolderPart + "e2-file-data-" + StringUtil.SanitiseUserId(userName) + ".db3");
        }

        public string GetResultsConnectionString(string appName, string userName)
        {
            // Rejects a null or empty user name, like the two history methods above.
            if (string.IsNullOrEmpty(userName)) throw new ArgumentException("userName cannot be empty");

            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.DataFolderPart + "migration-results-" + StringUtil.SanitiseUserId(userName) + ".db3");
        }

        public string GetEnvironmentScanConnectionString(string appName)
        {
            // Environment scan data goes under its own scan-data part, with no user name in the
            // path.
            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanDataFolderPart + "environment-scan-data.db3");
        }

        public string GetEnvironmentScanFileStatisticsConnectionString(string appName)
        {
            // The scan statistics files share EnvironmentScanStatisticsFolderPart and differ only
            // by file name.
            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-file-statistics.db3");
        }

        public string GetEnvironmentScanUniqueFileStatisticsConnectionString(string appName)
        {
            // Unique file statistics use the journal-off template.
            return string.Format(this.ConnectionStringEnvironmentScanUniqueItems, _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-unique-file-statistics.db3");
        }

        public string GetEnvironmentScanUniqueFolderStatisticsConnectionString(string appName)
        {
            // Unique folder statistics also use the journal-off template.
            return string.Format(this.ConnectionStringEnvironmentScanUniqueItems, _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-unique-folder-statistics.db3");
        }

        public string GetEnvironmentScanFileCustomDataConnectionString(string appName)
        {
            // Custom scan data uses the default template, like the file statistics store.
            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-custom-data.db3");
        }

        public string GetEnvironmentScanEmailConnectionString(string appName)
        {
            // Email scan statistics use the default template in the same statistics folder.
            return string.Format(this.ConnectionString, _folderContext.GetApplicationFolder(appName) + FolderContext.EnvironmentScanStatisticsFolderPart + "environment-scan-email-statistics.db3");
        }
    }
}
