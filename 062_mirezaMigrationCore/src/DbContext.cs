using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core.Cache;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.EnvironmentScan.Statistics.Mail;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;
using mireza.Migration.Core.InternalObjects.MailboxRules;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.InternalObjects.TeamPlanner;
using mireza.Migration.Core.OAuth.Microsoft;

namespace mireza.Migration.Core {
    /// <summary>
    /// Routes one entity type and user to its storage. It decides between a per-user SQLite file
    /// and SQL Server, picks the main or domain database, and builds data access and schema writers
    /// for that target. Instances are immutable apart from the lazily built access and saver.
    /// </summary>
    public class DbContext {
        /// <summary>
        /// The user id given for tables that all users share (types without a user id): no user,
        /// so the key and the database are those of the migration, not of one user.
        /// </summary>
        public const string SHARED_USER_KEY = null;

        /// <summary>
        /// Maps an entity type to the SQLite file it lives in. Unmapped types default to
        /// SecureCacheData in GetLocation.
        /// </summary>
        private static readonly Dictionary<Type, DbContextLocation> typeLocations;
        /// <summary>
        /// These types are kept in SQLite even when bpt() returns true, unless forceSqlServer is
        /// set.
        /// </summary>
        private static readonly HashSet<Type> sqliteTypes;
        /// <summary>
        /// These types may be created without a user id. All other types throw when building a
        /// SQLite connection string with an empty user id.
        /// </summary>
        private static readonly HashSet<Type> typesWithoutUserId;
        /// <summary>
        /// These types use the domain database instead of databaseName, but only on the SQL Server
        /// path.
        /// </summary>
        private static readonly HashSet<Type> domainDatabaseTypes;
        private readonly DbContextSettings connectionSettings;
        private readonly bool useSqlite;
        private readonly Type entityType;
        private readonly bool ignoreCase;
        private readonly string userId;
        private readonly bool inheritedMembers;
        private readonly string databaseName;
        private readonly string domainDatabase;
        private readonly FolderContext folderContext;
        private readonly DatabaseProvider databaseProvider;
        private HybridDbSchemaSaver schemaSaver;
        private IDbAccess dbAccess;
        private string dbKey;

        /// <summary>
        /// The four tables are independent. A type can sit in several of them, and each table
        /// controls a different decision: the SQLite file, the SQLite versus SQL Server choice,
        /// whether a user id is required, and which SQL Server database is used.
        /// </summary>
        static DbContext() {
            // When a type is added here with a per-user location, either give it a user id or list
            // it in typesWithoutUserId. Otherwise building its SQLite connection string throws.
            typeLocations = new() {
                { typeof(UserStatistics), DbContextLocation.Statistics },
                { typeof(TotalStatistics), DbContextLocation.Statistics },
                { typeof(InternalSystemAddressBookContact), DbContextLocation.SystemAddressBook },
                { typeof(DbContext), DbContextLocation.SystemAddressBook },
                { typeof(GoogleAuthCache), DbContextLocation.AuthCache },
                { typeof(BoxOAuthCache), DbContextLocation.AuthCache },
                { typeof(DropboxOAuthCache), DbContextLocation.AuthCache },
                { typeof(DropboxPKCE), DbContextLocation.AuthCache },
                { typeof(MicrosoftGraphOAuthCache), DbContextLocation.AuthCache },
                { typeof(CachedGoogleToken), DbContextLocation.AuthCache },
                { typeof(MicrosoftAccessTokenCache), DbContextLocation.AuthCache },
                { typeof(ItemResultExport), DbContextLocation.Results },
                { typeof(ItemResultImport), DbContextLocation.Results },
                { typeof(InternalDriveFileMapping), DbContextLocation.DocumentMapping },
                { typeof(MigrationHistory), DbContextLocation.History },
                { typeof(InternalDocumentRecord), DbContextLocation.DocumentRecord },
                { typeof(InternalDocumentRecordPersistent), DbContextLocation.DocumentRecordPersistent },
                { typeof(ItemResultExportFailure), DbContextLocation.FailedResultsCache },
                { typeof(ItemResultImportFailure), DbContextLocation.FailedResultsCache },
                { typeof(MigrationHistoryCache), DbContextLocation.HistoryCache },
                { typeof(CentralMigrationHistory), DbContextLocation.CentralHistory },
                { typeof(PersistentHistoryItem), DbContextLocation.PersistentHistory },
                { typeof(CentralFailedItemRetry), DbContextLocation.CentralFailedItems },

                { typeof(InternalSharePointCache), DbContextLocation.SecureData },
                { typeof(InternalDropboxUserGroupCache), DbContextLocation.SecureData },
                { typeof(InternalAdUserCache), DbContextLocation.SecureData },
                { typeof(InternalUserCache), DbContextLocation.SecureData },
                { typeof(InternalGroupCache), DbContextLocation.SecureData },
                { typeof(InternalObjectCache), DbContextLocation.SecureData },
                { typeof(InternalProcessingItem), DbContextLocation.SecureData },
                { typeof(InternalDriveUserStatus), DbContextLocation.SecureData },
                { typeof(InternalDictionaryCache), DbContextLocation.SecureData },
                { typeof(InternalTeamDriveMembers), DbContextLocation.SecureData },
                { typeof(InternalChannelFileSystemInfo), DbContextLocation.SecureData },
                { typeof(InternalSharingLinkNotification), DbContextLocation.SecureData },
                { typeof(InternalSharePointItemImport), DbContextLocation.SecureData },

                { typeof(BaseEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(DropboxEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(BoxEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(FileSystemEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(SharePointOneDriveEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(GoogleDriveEnvironmentScanUnit), DbContextLocation.EnvironmentScan },
                { typeof(FileScanStatisticsEntity), DbContextLocation.EnvironmentScanFileStatistics },
                { typeof(UniqueFileEntity), DbContextLocation.EnvironmentScanUniqueFileStatistics },
                { typeof(UniqueFolderEntity), DbContextLocation.EnvironmentScanUniqueFolderStatistics },
                { typeof(ScanErrorEntity), DbContextLocation.EnvironmentScanFileStatistics },
                { typeof(SharePointUserLibraryReport), DbContextLocation.EnvironmentScanFileCustomData },

                { typeof(FailedItemRetry), DbContextLocation.FailedItemRetry },
                
                { typeof(EmailScanErrorEntity), DbContextLocation.EnvironmentScanEmailStatistics },
                { typeof(EmailScanFolderEntity), DbContextLocation.EnvironmentScanEmailStatistics },
                { typeof(EmailScanStatisticsEntity), DbContextLocation.EnvironmentScanEmailStatistics },
                { typeof(InternalMatter), DbContextLocation.CentralisedObject },
                { typeof(InternalSharePointMigrationApiImportJob), DbContextLocation.CentralisedObject },
                { typeof(InternalTeamChannelToSpaceMapping), DbContextLocation.CentralisedObject },
                
                { typeof(InternalBinaryValue), DbContextLocation.DictionaryCache },
                { typeof(InternalBinaryValueStatic), DbContextLocation.DomainDictionaryCache },
                { typeof(InternalBinaryFileData), DbContextLocation.FileData },
            };
            // Removing a type from this set moves it to SQL Server whenever bpt() returns true.
            // Its existing SQLite data is then no longer read through this context.
            sqliteTypes = new() {
                typeof(InternalAppointment),
                typeof(InternalMailMessage),
                typeof(CloudStorageMailMetadata),
                typeof(InternalGroup),
                typeof(InternalGroupMember),
                typeof(InternalContact),
                typeof(InternalCalendar),
                typeof(InternalLabel),
                typeof(InternalAddressBook),
                typeof(InternalSystemAddressBookContact),
                typeof(InternalDocument),
                typeof(InternalChatMessage),
                typeof(InternalPrivateChatRehydrationMessage),
                typeof(InternalPrivateChatRehydrationMessageEntry),

                typeof(InternalSite),
                typeof(InternalTask),
                typeof(InternalSignature),
                typeof(InternalDelegateUser),
                typeof(InternalFilter),
                typeof(InternalForwardingSettings),
                typeof(InternalPopSettings),
                typeof(InternalImapSettings),
                typeof(InternalNickname),
                typeof(InternalProcessingItem),
                typeof(InternalSkipItem),
                typeof(InternalNote),
                typeof(InternalMailRule),
                typeof(InternalOutOfOffice),
                typeof(InternalJournalRecord),
                typeof(MigrationHistoryCache),
                typeof(ItemResultExportFailure),
                typeof(ItemResultImportFailure),

                typeof(GoogleAuthCache),
                typeof(CachedGoogleToken),
                typeof(MicrosoftAccessTokenCache),

                typeof(UserStatistics),
                typeof(TotalStatistics),

                typeof(InternalDriveFileMapping),

                typeof(InternalDocumentRecord),
                typeof(InternalDocumentRecordPersistent),

                typeof(InternalAdUserCache),
                typeof(InternalUserCache),
                typeof(InternalGroupCache),
                typeof(InternalObjectCache),
                typeof(InternalDictionaryCache),

                typeof(ItemResultExport),
                typeof(ItemResultImport),
                typeof(CentralMigrationHistory),
                typeof(PersistentHistoryItem),
                typeof(InternalSharePointCache),
                typeof(CentralFailedItemRetry),

                typeof(BaseEnvironmentScanUnit),
                typeof(DropboxEnvironmentScanUnit),
                typeof(BoxEnvironmentScanUnit),
                typeof(FileSystemEnvironmentScanUnit),
                typeof(SharePointOneDriveEnvironmentScanUnit),
                typeof(GoogleDriveEnvironmentScanUnit),
                typeof(FileScanStatisticsEntity),
                typeof(UniqueFileEntity),
                typeof(UniqueFolderEntity),
                typeof(ScanErrorEntity),
                typeof(SharePointUserLibraryReport),

                typeof(EmailScanErrorEntity),
                typeof(EmailScanFolderEntity),
                typeof(EmailScanStatisticsEntity),
                
                typeof(InternalMatter),
                typeof(InternalDriveUserStatus),
                typeof(InternalTeamDriveMembers),
                typeof(InternalSharePointItem),
                typeof(InternalSharePointItemImport),
                typeof(InternalBinaryValue),
                typeof(InternalBinaryValueStatic),

                typeof(InternalBinaryFileData),

                typeof(InternalCloudStorageObject),
                typeof(InternalDropboxItem),
                typeof(InternalSharingLinkNotification),
                
                typeof(InternalDropboxUserGroupCache),
                typeof(InternalChannelFileSystemInfo),
                typeof(InternalSharePointMigrationApiImportJob),
                typeof(InternalTeamPlan),
                typeof(InternalTeamPlanBucket),
                typeof(InternalTeamPlanTask),
                typeof(InternalTeamChannelTab),

                typeof(FailedItemRetry),
                typeof(InternalSharePointListMetadata),
                
                typeof(InternalSpacesRehydrationMessage),
                typeof(InternalSpace),
                typeof(InternalMailDelegateSettings),
                typeof(InternalTeamChannelToSpaceMapping),
            };
            // DbContext itself is listed here and mapped to SystemAddressBook, so a context keyed
            // on DbContext needs no user id.
            typesWithoutUserId = new() {
                typeof(InternalSystemAddressBookContact),
                typeof(GoogleAuthCache),
                typeof(CachedGoogleToken),
                typeof(InternalDriveFileMapping),
                typeof(DbContext),
                typeof(UserStatistics),
                typeof(TotalStatistics),
                typeof(ItemResultExportFailure),
                typeof(ItemResultImportFailure),
                typeof(MicrosoftAccessTokenCache),
                typeof(DbAccessFactory), // the context of DbAccessFactory.CreateSchemaSaver, which serves no one user
            };
            // MicrosoftGraphDeviceFlowOAuthCache has no entry in typeLocations. On the SQLite path
            // it therefore falls back to the SecureCacheData file.
            domainDatabaseTypes = new() {
                typeof(MigrationHistory),
                typeof(BoxOAuthCache),
                typeof(InternalDocumentRecord),
                typeof(PersistentHistoryItem),
                typeof(InternalMatter),
                typeof(MicrosoftGraphOAuthCache),
                typeof(DropboxOAuthCache),
                typeof(DropboxPKCE),
                typeof(InternalSharePointMigrationApiImportJob),
                typeof(MicrosoftGraphDeviceFlowOAuthCache),
                typeof(InternalTeamChannelToSpaceMapping),
            };
        }

        /// <summary>
        /// This builds the parameters from the configuration. See the main constructor for how the
        /// type, user id and flags are used.
        /// </summary>
        public DbContext(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false, bool ignoreCase = false)
            : this(new DbContextInitializeParams(configuration), type, userId, inheritedMembers, forceSqlServer, ignoreCase) {
        }

        /// <summary>
        /// The type decides the store, the database and the SQLite file. The user id is required
        /// unless the type is listed in typesWithoutUserId. That requirement is checked only when a
        /// SQLite connection string is built, not here.
        /// </summary>
        public DbContext(DbContextInitializeParams parameters, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false, bool ignoreCase = false) {
            entityType = type;
            this.ignoreCase = ignoreCase;
            // The user id is sanitised once here, and every per-user connection string below uses
            // this sanitised value. The key built at the end of the constructor uses the raw
            // argument instead.
            this.userId = StringUtil.SanitiseUserId(userId);
            this.inheritedMembers = inheritedMembers;
            connectionSettings = new(parameters);

            // SQLite is chosen whenever bpt() returns false, whatever the type. When bpt() returns
            // true, only the types in sqliteTypes stay on SQLite, and forceSqlServer sends even
            // those to SQL Server.
            useSqlite = !connectionSettings.GetUseHybridDb() || IsSqliteType(type, forceSqlServer);
            databaseName = parameters.DatabaseName;
            domainDatabase = parameters.DomainDatabase;
            // This must run after useSqlite is assigned, because UsesDomainDatabase reads that
            // field. Calling it earlier would see false, and domain types could be routed to the
            // domain database even when they end up in SQLite.
            connectionSettings.SetDatabaseName(UsesDomainDatabase(type) ? domainDatabase : databaseName);
            folderContext = parameters.FolderContext;
            databaseProvider = parameters.DatabaseProvider;

            // The key combines the type name, the user id as passed (before sanitising, with a
            // fallback text for null), inheritedMembers, bpv(), the SQLite choice and
            // forceSqlServer. Two contexts share a key only when all of these match, so a new
            // setting that changes the target store should be added here too.
            // The same values are also joined plainly after the formatted text, so the key tells
            // contexts apart even where the hidden format yields no text.
            SetDbKey(string.Format(StringDecoder.alt(-1720731368), type.Name, userId ?? StringDecoder.alt(-1720745420), inheritedMembers, connectionSettings.GetDatabaseName(), useSqlite, forceSqlServer)
                + string.Join("\u001f", type.FullName, userId, inheritedMembers, connectionSettings.GetDatabaseName(), useSqlite, forceSqlServer));
        }

        /// <summary>
        /// This key identifies the target store and options of this context. It can serve to tell
        /// contexts apart or share them.
        /// </summary>
        public string DbKey {
            get {
                return dbKey;
            }
        }

        private void SetDbKey(string key) {
            dbKey = key;
        }

        /// <summary>
        /// This always returns the SQL Server connection string from the settings, even when this
        /// context uses SQLite.
        /// </summary>
        public string ConnectionString {
            get { return connectionSettings.GetConnectionString(); }
        }

        /// <summary>
        /// Each call builds a new data access object and replaces the one held before.
        /// </summary>
        public IDbAccess CreateDbAccess() {
            InitializeDbAccess();
            return dbAccess;
        }

        /// <summary>
        /// Each call builds a new saver. The call also clears the held data access object, as noted
        /// in InitializeSqlServer.
        /// </summary>
        public IDbSchemaSaver CreateSchemaSaver() {
            InitializeSchemaSaver();
            return schemaSaver;
        }

        /// <summary>
        /// forceSqlServer overrides membership in sqliteTypes.
        /// </summary>
        private static bool IsSqliteType(Type type, bool forceSqlServer) {
            if (forceSqlServer)
                return false;
            return sqliteTypes.Contains(type);
        }

        /// <summary>
        /// The domain database applies only on the SQL Server path: bpt() must return true, the
        /// type must not use SQLite, and it must be listed in domainDatabaseTypes. Every other case
        /// uses databaseName.
        /// </summary>
        private bool UsesDomainDatabase(Type type) {
            return connectionSettings.GetUseHybridDb() && !useSqlite && domainDatabaseTypes.Contains(type);
        }

        private void InitializeDbAccess() {
            if (useSqlite) {
                // A SQLite context gets its file from the location of entityType, not from
                // databaseName or domainDatabase.
                dbAccess = new DbAccess(CmtDbType.Sqlite, GetSqliteConnectionString(), connectionSettings.GetDatabaseName(), entityType, inheritedMembers, ignoreCase);
                return;
            }

            // true creates the SQL Server data access. No schema savers are added on this path.
            InitializeSqlServer(true, false);
        }

        private void InitializeSchemaSaver() {
            // Each call builds a new saver, so savers from earlier calls are not reused or merged.
            schemaSaver = new HybridDbSchemaSaver();
            if (useSqlite) {
                schemaSaver.Add(new DbSchemaSaver<SQLiteConnection, SQLiteCommand>(GetSqliteConnectionString(), connectionSettings.GetDatabaseName(), folderContext));
            }

            // The SQL Server schema savers are added whenever bqd() returns true, even if this
            // context uses SQLite. One saver can therefore carry both a SQLite target and two SQL
            // Server targets.
            if (connectionSettings.IsHybrid())
                InitializeSqlServer(false, true);
        }

        /// <summary>
        /// When addSchemaSavers is true, schemaSaver must already exist, or the Add calls throw.
        /// InitializeSchemaSaver creates it before this call.
        /// </summary>
        private void InitializeSqlServer(bool createDbAccess, bool addSchemaSavers = false) {
            if (databaseProvider == DatabaseProvider.PostgreSql) {
                InitializePostgreSql(createDbAccess, addSchemaSavers);
                return;
            }

            if (addSchemaSavers) {
                // Schema is written to both the main database and the domain database on the same
                // connection string, so that tables exist whichever of the two a type is routed
                // to.
                schemaSaver.Add(new DbSchemaSaver<System.Data.SqlClient.SqlConnection, System.Data.SqlClient.SqlCommand>(connectionSettings.GetConnectionString(), databaseName, folderContext));
                schemaSaver.Add(new DbSchemaSaver<System.Data.SqlClient.SqlConnection, System.Data.SqlClient.SqlCommand>(connectionSettings.GetConnectionString(), domainDatabase, folderContext));
            }

            // With createDbAccess false, the field is set to null, not left as it was.
            dbAccess = createDbAccess ? new DbAccess(CmtDbType.SqlServer, connectionSettings.GetConnectionString(), connectionSettings.GetDatabaseName(), entityType, inheritedMembers, ignoreCase) : null;
        }

        /// <summary>
        /// The server path of a PostgreSQL platform (the configuration's DatabaseProvider): the
        /// same databases on the PostgreSQL server of the connection string. A database without a
        /// name (no import domain) gets no saver.
        /// </summary>
        private void InitializePostgreSql(bool createDbAccess, bool addSchemaSavers) {
            if (addSchemaSavers) {
                foreach (var name in new[] { databaseName, domainDatabase }.Where(n => !string.IsNullOrEmpty(n)).Distinct()) {
                    schemaSaver.Add(new DbSchemaSaverPostgre<Npgsql.NpgsqlConnection, Npgsql.NpgsqlCommand>(connectionSettings.GetConnectionString(), name.ToLowerInvariant(), folderContext));
                }
            }

            dbAccess = createDbAccess ? new DbAccess(CmtDbType.PostgreSql, connectionSettings.GetConnectionString(), connectionSettings.GetDatabaseName(), entityType, inheritedMembers, ignoreCase) : null;
        }

        /// <summary>
        /// Total for any type: types without an entry get SecureCacheData, and no type throws here.
        /// </summary>
        public static DbContextLocation GetLocation(Type t) {
            // Types missing from typeLocations fall back to SecureCacheData. Many types in
            // sqliteTypes, such as mail and calendar items, get no entry and land in the per-user
            // data cache file.
            var typeLocation = DbContextLocation.SecureCacheData;
            if (typeLocations.ContainsKey(t)) {
                typeLocation = typeLocations[t];
            }

            return typeLocation;
        }

        /// <summary>
        /// The target file depends on the location of entityType. Locations that hold per-user data
        /// include userId, while shared ones such as Statistics or EnvironmentScan pass only bpv().
        /// </summary>
        private string GetSqliteConnectionString() {
            // This check runs before any connection string is built, so a per-user location is
            // never opened with a null or empty user id. Types listed in typesWithoutUserId skip
            // the check.
            EnsureUserId();

            switch (GetLocation(entityType)) {
                case DbContextLocation.Statistics:
                    return folderContext.Database.GetStatisticsConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.SystemAddressBook:
                    return folderContext.Database.GetSystemAddressBookConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.AuthCache:
                    return folderContext.Database.GetAuthCacheConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.Results:
                    return folderContext.Database.GetResultsConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.DocumentMapping:
                    return folderContext.Database.GetFolderMappingsConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.History:
                    return folderContext.Database.GetHistoryConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.PersistentHistory:
                    return folderContext.Database.GetPersistentHistoryConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.FileData:
                    return folderContext.Database.GetFileDataConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.DocumentRecord:
                    return folderContext.Database.GetDocumentRecordConnectionString(connectionSettings.GetDatabaseName(), userId, false);
                case DbContextLocation.DocumentRecordPersistent:
                    return folderContext.Database.GetDocumentRecordConnectionString(connectionSettings.GetDatabaseName(), userId, true);
                case DbContextLocation.CentralisedObject:
                    return folderContext.Database.GetCentralisedObjectConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.FailedResultsCache:
                    return folderContext.Database.GetItemResultFailureConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.FailedItemRetry:
                    return folderContext.Database.GetFailedItemRetryConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.HistoryCache:
                    return folderContext.Database.GetHistoryCacheConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.SecureData:
                    return folderContext.Database.GetDataConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.SecureCacheData:
                    return folderContext.Database.GetDataCacheConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.EnvironmentScan:
                    return folderContext.Database.GetEnvironmentScanConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.EnvironmentScanFileStatistics:
                    return folderContext.Database.GetEnvironmentScanFileStatisticsConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.EnvironmentScanUniqueFileStatistics:
                    return folderContext.Database.GetEnvironmentScanUniqueFileStatisticsConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.EnvironmentScanUniqueFolderStatistics:
                    return folderContext.Database.GetEnvironmentScanUniqueFolderStatisticsConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.EnvironmentScanFileCustomData:
                    return folderContext.Database.GetEnvironmentScanFileCustomDataConnectionString(connectionSettings.GetDatabaseName());
                case DbContextLocation.EnvironmentScanEmailStatistics:
                    return folderContext.Database.GetEnvironmentScanEmailConnectionString(connectionSettings.GetDatabaseName());
                // The central locations pass bqb() rather than bpv() as the first argument, unlike
                // every other case.
                case DbContextLocation.CentralHistory:
                    return folderContext.Database.GetCentralHistoryConnectionString(connectionSettings.GetDomainDatabase(), userId);
                case DbContextLocation.DictionaryCache:
                    return folderContext.Database.GetDictionaryCacheConnectionString(connectionSettings.GetDatabaseName(), userId);
                case DbContextLocation.CentralFailedItems:
                    // This case also passes bpv() as a third argument after the user id.
                    return folderContext.Database.GetCentralFailedItemsConnectionString(connectionSettings.GetDomainDatabase(), userId, connectionSettings.GetDatabaseName());
                case DbContextLocation.DomainDictionaryCache:
                    return folderContext.Database.GetDomainDictionaryCacheConnectionString(connectionSettings.GetDomainDatabase(), userId);
                // This is reached only for a DbContextLocation value that has no case above.
                // Adding a value to that enum without a case here makes SQLite connection building
                // throw.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Throws ArgumentException naming the entity type.
        /// </summary>
        private void EnsureUserId() {
            // The check uses the sanitised user id. An id that becomes empty after sanitising is
            // rejected here as well.
            if (!typesWithoutUserId.Contains(entityType) && string.IsNullOrEmpty(userId)) {
                throw new ArgumentException($"{entityType} is only allowed to be instantiated with a user id");
            }
        }
    }

    /// <summary>
    /// Carries the storage settings used to build a DbContext. The Configuration overload copies
    /// ApplicationName into DatabaseName, ImportDomain into DomainDatabase and StorageContext into
    /// FolderContext.
    /// </summary>
    public class DbContextInitializeParams {
        private string databaseName;
        private string domainDatabase;
        private DatabasePlatform databasePlatform;
        private string sqlConnectionString;
        private bool useHybridDb;
        private FolderContext folderContext;
        private bool encryptSecureData;
        private DatabaseProvider databaseProvider;

        /// <summary>
        /// ApplicationName becomes the main database name and ImportDomain becomes the domain
        /// database name.
        /// </summary>
        public DbContextInitializeParams(Configuration config)
            : this(config.ApplicationName, config.ImportDomain, config.DatabasePlatform, config.SqlConnectionString, config.UseHybridDb, config.StorageContext, config.EncryptSecureData) {
            this.DatabaseProvider = config.DatabaseProvider;
        }

        public DbContextInitializeParams(string database, string domainDatabase, DatabasePlatform platform, string sqlConnectionString,
            bool useHybridDb, FolderContext folderContext, bool encryptSecureData) {
            this.DatabaseName = database;
            this.DomainDatabase = domainDatabase;
            this.DatabasePlatform = platform;
            this.SqlConnectionString = sqlConnectionString;
            this.UseHybridDb = useHybridDb;
            this.FolderContext = folderContext;
            this.EncryptSecureData = encryptSecureData;
        }

        public string DatabaseName {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public string DomainDatabase {
            get { return domainDatabase; }
            set { domainDatabase = value; }
        }

        public DatabasePlatform DatabasePlatform {
            get { return databasePlatform; }
            set { databasePlatform = value; }
        }

        public string SqlConnectionString {
            get { return sqlConnectionString; }
            set { sqlConnectionString = value; }
        }

        public bool UseHybridDb {
            get { return useHybridDb; }
            set { useHybridDb = value; }
        }

        public FolderContext FolderContext {
            get { return folderContext; }
            set { folderContext = value; }
        }

        public bool EncryptSecureData {
            get { return encryptSecureData; }
            set { encryptSecureData = value; }
        }

        /// <summary>
        /// The server a hybrid database lives on (SQL Server unless the configuration names
        /// PostgreSQL, as the platform's connection factory does).
        /// </summary>
        public DatabaseProvider DatabaseProvider {
            get { return databaseProvider; }
            set { databaseProvider = value; }
        }
    }

    /// <summary>
    /// Any code using this attribute shall only be executed when the destination user removed/deprovisioned/offboarded.
    /// </summary>
    public class DeprovisioningAttribute : ConfigurationAttribute {
    }

    /// <summary>
    /// Holds options for getting a disposable stream.
    /// </summary>
    public class DisposableStreamGetterOptions {
        private bool ignoreHashNotMatchError;

        public bool IgnoreHashNotMatchError {
            get { return ignoreHashNotMatchError; }
            set { ignoreHashNotMatchError = value; }
        }
    }
    
    /// <summary>
    /// Represents a document comment.
    /// </summary>
    /// <remarks>
    /// Used to manage and serialize <a href="https://developers.google.com/workspace/drive/api/reference/rest/v3/comments">Google Doc comments</a>.
    /// </remarks>
    public class DocumentComment : DocumentCommentBase {
        private string anchor;
        private string commentId;
        private List<DocumentCommentReply> replies;
        private string status;
        private ContextData context;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentComment"/> object.
        /// </summary>
        public DocumentComment() {
        }

        /// <summary>
        /// Anchor of this comment. 
        /// The format of this anchor is controlled by the content type that was supplied for this comment, for example: application/vnd.google-apps.document. 
        /// If an anchor hasn't been supplied, or isn't recognized, comments can be handled as unanchored (tab comments).
        /// </summary>
        public string Anchor {
            get { return anchor; }
            set { anchor = value; }
        }

        /// <summary>
        /// The immutable ID for this comment or the tab comment ID for tab comments. 
        /// Ignored in create and update requests.
        /// </summary>
        public string CommentId {
            get { return commentId; }
            set { commentId = value; }
        }

        /// <summary>
        /// Replies to this post.
        /// </summary>
        public List<DocumentCommentReply> Replies {
            get { return replies; }
            set { replies = value; }
        }

        /// <summary>
        /// The status of this post. Valid values are: - open - resolved
        /// </summary>
        public string Status {
            get { return status; }
            set { status = value; }
        }

        public ContextData Context {
            get { return context; }
            set { context = value; }
        }
    }

    /// <summary>
    /// Holds the fields shared by comments and replies: the author, the created and modified dates,
    /// and the content.
    /// </summary>
    public class DocumentCommentBase {
        private DocumentCommentUser author;
        private DateTime createdDate;
        private DateTime modifiedDate;
        private string content;

        public DocumentCommentBase() {
        }

        public DocumentCommentUser Author {
            get { return this.author; }
            set { this.author = value; }
        }
        
        /// <summary>
        /// The date when this post was created.
        /// </summary>
        public DateTime CreatedDate {
            get { return createdDate; }
            set { createdDate = value; }
        }

        /// <summary>
        /// The date when this post was last modified.
        /// </summary>
        public DateTime ModifiedDate {
            get { return modifiedDate; }
            set { modifiedDate = value; }
        }

        public string Content {
            get { return content; }
            set { content = value; }
        }
    }

    /// <summary>
    /// Represents a reply to a document comment.
    /// </summary>
    /// <remarks>
    /// Used to manage and serialize <a href="https://developers.google.com/workspace/drive/api/reference/rest/v3/comments">Google Doc comments</a>.
    /// </remarks>
    public class DocumentCommentReply : DocumentCommentBase {
        private string replyId;
        private string verb;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentCommentReply"/> object.
        /// </summary>
        public DocumentCommentReply() {
        }

        public string ReplyId {
            get { return replyId; }
            set { replyId = value; }
        }
        
        /// <summary>
        /// The status of this parent comment for which this reply was posted to.
        /// </summary>
        /// <remarks>
        /// To create a resolve reply, you can set the 'verb' field in the request body to 'resolve'.
        /// To reopen a resolved comment, you can set the 'verb' field in the request body to 'reopen'.
        /// Valid values are: - open - resolved
        /// </remarks>
        public string Verb {
            get { return verb; }
            set { verb = value; }
        }
    }

    /// <summary>
    /// Holds the author of a comment or reply, identified by display name and email address.
    /// </summary>
    public class DocumentCommentUser {
        private string displayName;
        private string emailAddress;
        public DocumentCommentUser() {
        }

        public string DisplayName {
            get { return this.displayName; }
            set { this.displayName = value; }
        }

        public string EmailAddress {
            get { return this.emailAddress; }
            set { this.emailAddress = value; }
        }
    }
}
