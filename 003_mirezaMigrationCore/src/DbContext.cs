/*
 * Decides, for one object type and user, whether data goes to SQLite or SQL Server and which
 * database and connection string it uses. It then builds the matching IDbAccess or schema saver.
 * The constructor fixes all state up front: the SQLite choice from the hybrid setting and the type
 * sets, the default database on the connection helper, and DbKey, which DbAccessFactory uses as
 * its cache key. CreateDbAccess and CreateSchemaSaver build objects from that state. On the SQLite
 * path the connection string comes from the type's DbContextLocation through
 * ComputeConnectionString; the SQL Server path uses the helper's connection string.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlClient;
using mireza.Common;
using mireza.Common.Database;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Chooses the database (SQLite or SQL Server) and the connection used to store a given object type
    /// </summary>
    /// <remarks>
    /// Every object type maps to a <see cref="DbContextLocation"/>; types that are not mapped are stored in
    /// <see cref="DbContextLocation.SecureData"/>.
    /// Types that are not in the singular types are per user and require a valid user id, otherwise an
    /// <see cref="ArgumentException"/> is thrown while computing the connection string.
    /// </remarks>
    public class DbContext
    {
        #region Object type mapping

        /// <summary>
        /// Mapping between object types and their <see cref="DbContextLocation"/>
        /// </summary>
        private static readonly Dictionary<Type, DbContextLocation> DbContextLocationMapping =
            new Dictionary<Type, DbContextLocation>
            {
                {typeof (UserStatistics), DbContextLocation.Statistics},
                {typeof (TotalStatistics), DbContextLocation.Statistics},
                {typeof (InternalSystemAddressBookContact), DbContextLocation.SystemAddressBook},
                {typeof (DbContext), DbContextLocation.SystemAddressBook},
                {typeof (GoogleAuthCache), DbContextLocation.AuthCache},
                {typeof (BoxOAuthCache), DbContextLocation.AuthCache},
                {typeof (DropboxOAuthCache), DbContextLocation.AuthCache},
                {typeof (DropboxPKCE), DbContextLocation.AuthCache},
                {typeof (MicrosoftGraphOAuthCache), DbContextLocation.AuthCache},
                {typeof (CachedGoogleToken), DbContextLocation.AuthCache},
                {typeof (ItemResultExport), DbContextLocation.Results},
                {typeof (ItemResultImport), DbContextLocation.Results},
                {typeof (InternalDriveFileMapping), DbContextLocation.DocumentMapping},
                {typeof (MigrationHistory), DbContextLocation.History},
                {typeof (InternalDocumentRecord), DbContextLocation.DocumentRecord},
                {typeof (InternalDocumentRecordPersistent), DbContextLocation.DocumentRecordPersistent},
                {typeof (ItemResultExportFailure), DbContextLocation.FailedResultsCache},
                {typeof (ItemResultImportFailure), DbContextLocation.FailedResultsCache},
                {typeof (MigrationHistoryCache), DbContextLocation.HistoryCache},
                {typeof (CentralMigrationHistory), DbContextLocation.CentralHistory},
                {typeof (PersistentHistoryItem), DbContextLocation.PersistentHistory},
                {typeof (InternalSharePointCache), DbContextLocation.Data},
                {typeof  (InternalO365GroupCache), DbContextLocation.Data},
                {typeof (InternalDropboxUserGroupCache), DbContextLocation.Data},
                {typeof (InternalAdUserCache), DbContextLocation.Data},
                {typeof (InternalUserCache), DbContextLocation.Data},
                {typeof (InternalObjectCache), DbContextLocation.Data},
                {typeof(InternalProcessingItem), DbContextLocation.Data},
                {typeof(EnvironmentScan.BaseEnvironmentScanUnit), DbContextLocation.EnvironmentScan},
                {typeof(EnvironmentScan.DropboxEnvironmentScanUnit), DbContextLocation.EnvironmentScan},
                {typeof(EnvironmentScan.BoxEnvironmentScanUnit), DbContextLocation.EnvironmentScan},
                {typeof(EnvironmentScan.FileSystemEnvironmentScanUnit), DbContextLocation.EnvironmentScan},
                {typeof(EnvironmentScan.SharePointOneDriveEnvironmentScanUnit), DbContextLocation.EnvironmentScan},
                {typeof(EnvironmentScan.GoogleDriveEnvironmentScanUnit), DbContextLocation.EnvironmentScan},
                {typeof (InternalDictionaryCache), DbContextLocation.Data},
                {typeof (InternalMatter), DbContextLocation.CentralisedObject},
                {typeof(InternalDriveUserStatus), DbContextLocation.Data},
                {typeof(InternalTeamDriveMembers), DbContextLocation.Data},
                {typeof(InternalSharePointItem), DbContextLocation.ObjectCache},
                {typeof(InternalBinaryValue), DbContextLocation.ObjectCache },
                {typeof(InternalBinaryValueCaseInsensitive), DbContextLocation.ObjectCache},
                {typeof(InternalDropboxItem), DbContextLocation.ObjectCache },
                {typeof(InternalSharingLinkNotification), DbContextLocation.SharingLinkUserEmails},
            };

        /// <summary>
        /// HashSet of all migrated 'objects' that will be stored in extended database platforms
        /// </summary>
        private static readonly HashSet<Type> ExtendedDbObjectTypes = new HashSet<Type>
        {
            typeof(InternalAppointment),
            typeof(InternalMailMessage),
            typeof(InternalGroup),
            typeof(InternalGroupMember),
            typeof(InternalContact),
            typeof(InternalCalendar),
            typeof(InternalLabel),
            typeof(InternalAddressBook),
            typeof(InternalSystemAddressBookContact),
            typeof(InternalDocument),
            typeof(InternalChatMessage),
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
            typeof(InternalSharePointSite),
            typeof(InternalNote),
            typeof(InternalOutOfOffice),
            typeof(InternalJournalRecord),
            typeof(MigrationHistoryCache),
            typeof(ItemResultExportFailure),
            typeof(ItemResultImportFailure),
            typeof(GoogleAuthCache),
            typeof(CachedGoogleToken),
            typeof(UserStatistics),
            typeof(TotalStatistics),
            typeof(InternalDriveFileMapping),
            typeof(InternalDocumentRecord),
            typeof(InternalDocumentRecordPersistent),
            typeof(InternalAdUserCache),
            typeof(InternalUserCache),
            typeof(InternalObjectCache),
            typeof(InternalDictionaryCache),
            typeof(ItemResultExport),
            typeof(ItemResultImport),
            typeof(CentralMigrationHistory),
            typeof(PersistentHistoryItem),
            typeof(InternalSharePointCache),
            typeof(EnvironmentScan.BaseEnvironmentScanUnit),
            typeof(EnvironmentScan.DropboxEnvironmentScanUnit),
            typeof(EnvironmentScan.BoxEnvironmentScanUnit),
            typeof(EnvironmentScan.FileSystemEnvironmentScanUnit),
            typeof(EnvironmentScan.SharePointOneDriveEnvironmentScanUnit),
            typeof(EnvironmentScan.GoogleDriveEnvironmentScanUnit),
            typeof(InternalMatter),
            typeof(InternalDriveUserStatus),
            typeof(InternalTeamDriveMembers),
            typeof(InternalSharePointItem),
            typeof(InternalBinaryValue),
            typeof(InternalBinaryValueCaseInsensitive),
            typeof(InternalDropboxItem),
            typeof(InternalSharingLinkNotification),
            typeof(InternalO365GroupCache),
            typeof(InternalDropboxUserGroupCache),
        };

        /// <summary>
        /// HashSet of all object types that aren't per user
        /// </summary>
        private static readonly HashSet<Type> SingularDbObjectTypes = new HashSet<Type>
        {
            typeof (InternalSystemAddressBookContact),
            typeof (GoogleAuthCache),
            typeof (CachedGoogleToken),
            typeof (InternalDriveFileMapping),
            typeof (DbContext),
            typeof (UserStatistics),
            typeof (TotalStatistics),
            typeof (ItemResultExportFailure),
            typeof (ItemResultImportFailure)
        };

        /// <summary>
        /// Defines which object types are stored in the domain database when SQL Server is used.
        /// </summary>
        private static readonly HashSet<Type> ForcedSqlServerDbObjectTypes = new HashSet<Type>
        {
            typeof(MigrationHistory),
            typeof(BoxOAuthCache),
            typeof(InternalDocumentRecord),
            typeof(PersistentHistoryItem),
            typeof (InternalMatter),
            typeof(MicrosoftGraphOAuthCache),
            typeof(DropboxOAuthCache),
            typeof(DropboxPKCE),
        };

        #endregion

        #region private instance fields

        /// <summary>
        /// Indicates if the database is SQLite or something else
        /// </summary>
        private readonly bool _isSqlite;

        /// <summary>
        /// Indicates that the context object is dependent on the parent database for security. User migration databases
        ///       risk exposure when they contains access tokens that help authorise the migration.
        /// </summary>
        private readonly bool _isSecure = true;

        // owner type of DbAccess instance
        private readonly Type _type;

        // the userId property
        private readonly string _userId;

        // use the <see cref="Type"/> inherited members property
        private readonly bool _useInheritedMembers;

        /// <summary>
        /// Name of the main database; it is also the target of the first SQL Server schema saver.
        /// </summary>
        private readonly string _databaseName;
        /// <summary>
        /// Becomes the default database for types in ForcedSqlServerDbObjectTypes when hybrid mode
        /// sends them to SQL Server, and backs the second SQL Server schema saver.
        /// </summary>
        private readonly string _domainDatabase;
        /// <summary>
        /// Its Database member supplies every SQLite connection string, and each schema saver is
        /// given this context.
        /// </summary>
        private readonly FolderContext _storageContext;

        #endregion

        /// <summary>
        /// Generate context using user id and flag for inheritance or not
        /// </summary>
        public DbContext(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false)
            : this(new DbContextInitializeParams(configuration), type, userId, inheritedMembers, forceSqlServer) { }

        /// <summary>
        /// Generate context using user id and flag for inheritance or not
        /// </summary>
        public DbContext(DbContextInitializeParams parameters, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false)
        {
            _type = type;
            // The sanitised id is what ComputeConnectionString and CheckContext see; DbKey below
            // is built from the userId argument as passed.
            _userId = userId.SanitiseUserId();
            _useInheritedMembers = inheritedMembers;

            DbHelper = new DbConnectionHelper(parameters);
            // Without hybrid mode every type uses SQLite. With it, a type uses SQLite only when it
            // is in ExtendedDbObjectTypes and forceSqlServer is false; for example
            // MigrationHistory, which is not in that set, goes to SQL Server.
            _isSqlite = DbHelper.UseHybridDb ? SqliteOnForBoth(type, forceSqlServer) : true;

            // If we are using SqlServer (new capability), we need the security context
            _isSecure = parameters.EncryptSecureData;

            // Key settings
            _databaseName = parameters.DatabaseName;
            _domainDatabase = parameters.DomainDatabase;
            // Must run after _isSqlite is set, because IsDomainMapped reads it. Example: with
            // hybrid on, MigrationHistory is not on SQLite and is in ForcedSqlServerDbObjectTypes,
            // so the domain database becomes the default. InternalMailMessage stays on SQLite, so
            // the main database name is set.
            DbHelper.SetDefaultDatabase(IsDomainMapped(type) ? _domainDatabase : _databaseName);
            _storageContext = parameters.FolderContext;

            // Each input that changes which database or connection is chosen is part of the key,
            // so contexts that differ in any of them get separate cached instances. Example: type
            // InternalMailMessage, user "u1", inherited true, no hybrid and no force gives
            // "T:InternalMailMessage_U:u1_INH:True_SCHEMA:" followed by the schema identifier and
            // "_SQL:True:_FORCE:False".
            DbKey = $"T:{type.Name}_U:{userId}_INH:{inheritedMembers}_SCHEMA:{DbHelper.SchemaIdentifier}_SQL:{_isSqlite}:_FORCE:{forceSqlServer}";
        }

        // database key (combination of database type, user id and <see cref="Type"/>) for the cache
        public string DbKey { get; }

        /// <summary>
        /// The SQL Server path builds DbAccess and schema savers from this string; the SQLite path
        /// uses ComputeConnectionString instead.
        /// </summary>
        public string ConnectionString => DbHelper.ConnectionString;

        private DbConnectionHelper DbHelper { get; }

        /// <summary>
        /// Set by InitializeSchemaSaver; holds the composite saver that CreateSchemaSaver returns.
        /// </summary>
        private HybridDbSchemaSaver dbHelper;

        // single database access instance
        private IDbAccess _dbAccess;

        /// <summary>
        /// Builds a new IDbAccess on each call; reuse across calls comes from the DbAccessFactory
        /// cache, not from here. On the SQLite path this throws ArgumentException for a per-user
        /// type with no user id.
        /// </summary>
        public IDbAccess CreateDbAccess()
        {
            Initialize();
            return _dbAccess;
        }

        /// <summary>
        /// Find the schema provider for this DB ContextProvides access to table definitions and contents.
        /// </summary>
        /// <returns></returns>
        public IDbSchemaSaver CreateSchemaSaver()
        {
            // Replaces any earlier saver, so each call returns a new composite.
            InitializeSchemaSaver();
            return dbHelper;
        }

        /// <summary>
        /// Indicates if this context would use SQLite or not
        /// </summary>
        /// <param name="type"></param>
        /// <param name="forceSqlServer"></param>
        /// <returns></returns>
        private static bool SqliteOnForBoth(Type type, bool forceSqlServer)
        {
            if (forceSqlServer)
                return false;

            // Only reached when not forced; membership in ExtendedDbObjectTypes alone then decides
            // SQLite.
            return ExtendedDbObjectTypes.Contains(type);
        }

        /// <summary>
        /// True only in hybrid mode on SQL Server for a type listed in
        /// ForcedSqlServerDbObjectTypes; such types default to the domain database instead of the
        /// main one.
        /// </summary>
        private bool IsDomainMapped(Type type)
        {
            return DbHelper.UseHybridDb && _isSqlite == false && ForcedSqlServerDbObjectTypes.Contains(type);
        }

        #region create instance

        private void Initialize()
        {
            if (_isSqlite)
            {
                // The connection string depends on the type's location and, for most locations,
                // the user id, so it is computed here, not taken from the helper.
                _dbAccess = new DbAccess(CmtDbType.SQLite, ComputeConnectionString(), DbHelper.SchemaIdentifier, _type, _useInheritedMembers);
            }
            else
            {
                // One DbAccess on the helper's connection string; no schema savers are added on
                // this path.
                SetDbAccess(singleInstance: true, addSchemaSavers: false);
            }
        }

        private void InitializeSchemaSaver()
        {
            dbHelper = new HybridDbSchemaSaver();

            if (_isSqlite)
            {
                // A SQLite saver is added only when this context itself uses SQLite.
                dbHelper.Add(new DbSchemaSaver<SQLiteConnection, SQLiteCommand>(ComputeConnectionString(), DbHelper.SchemaIdentifier, _storageContext));
            }

            // The SQL Server savers depend on the helper's SqliteOnForEither result, not on
            // _isSqlite, so one composite can hold a SQLite saver and two SQL Server savers
            // together.
            if (DbHelper.SqliteOnForEither())
            {
                // Passing singleInstance false also sets _dbAccess to null.
                SetDbAccess(singleInstance: false, addSchemaSavers: true);
            }
        }

        private void SetDbAccess(bool singleInstance, bool addSchemaSavers)
        {
            if (addSchemaSavers)
            {
                // One saver per SQL Server database, the main one and then the domain one, both
                // over the same helper connection string.
                dbHelper.Add(new DbSchemaSaver<SqlConnection, SqlCommand>(DbHelper.ConnectionString, _databaseName, _storageContext));
                dbHelper.Add(new DbSchemaSaver<SqlConnection, SqlCommand>(DbHelper.ConnectionString, _domainDatabase, _storageContext));
            }

            _dbAccess = singleInstance ? new DbAccess(CmtDbType.SqlServer, DbHelper.ConnectionString, DbHelper.SchemaIdentifier, _type,
                _useInheritedMembers) : null;
        }

        #endregion create instance

        /// <summary>
        /// Find out what tenant table type we are after. Note that this either relates to:
        ///  - Something to be saved on SQLite, OR
        ///  - Something to be saved in the 'secure' context of a tenant
        /// </summary>
        /// <param name="t">The type of migrated object being saved, e.g. UserMetadata</param>
        /// <returns></returns>
        public static DbContextLocation GetLocation(Type t)
        {
            // Types absent from DbContextLocationMapping default to SecureData; for example
            // InternalMailMessage is not mapped, so it lands in SecureData, while
            // InternalProcessingItem maps to Data.
            var tablePrefix = DbContextLocation.SecureData;
            if (DbContextLocationMapping.ContainsKey(t))
            {
                tablePrefix = DbContextLocationMapping[t];
            }

            return tablePrefix;
        }

        /// <summary>
        /// Generate database connection string
        /// </summary>
        /// <returns></returns>
        private string ComputeConnectionString()
        {
            // Runs before the location is read, so a per-user type without a user id fails here
            // with ArgumentException whatever its location.
            CheckContext();

            // Statistics, SystemAddressBook, AuthCache and DocumentMapping take only the schema
            // identifier; every other location also takes the user id.
            switch (GetLocation(_type))
            {
                case DbContextLocation.Statistics:
                    return _storageContext.Database.GetStatisticsConnectionString(DbHelper.SchemaIdentifier);
                case DbContextLocation.SystemAddressBook:
                    return _storageContext.Database.GetSystemAddressBookConnectionString(DbHelper.SchemaIdentifier);
                case DbContextLocation.AuthCache:
                    return _storageContext.Database.GetAuthCacheConnectionString(DbHelper.SchemaIdentifier);
                case DbContextLocation.Results:
                    return _storageContext.Database.GetResultsConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.DocumentMapping:
                    return _storageContext.Database.GetFolderMappingsConnectionString(DbHelper.SchemaIdentifier);
                case DbContextLocation.History:
                    return _storageContext.Database.GetHistoryConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.PersistentHistory:
                    return _storageContext.Database.GetPersistentHistoryConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.DocumentRecord:
                    return _storageContext.Database.GetDocumentRecordConnectionString(DbHelper.SchemaIdentifier, _userId,
                        persistent:false);
                case DbContextLocation.DocumentRecordPersistent:
                    return _storageContext.Database.GetDocumentRecordConnectionString(DbHelper.SchemaIdentifier, _userId,
                        persistent: true);
                case DbContextLocation.CentralisedObject:
                    return _storageContext.Database.GetCentralisedObjectConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.FailedResultsCache:
                    return _storageContext.Database.GetItemResultFailureConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.HistoryCache:
                    return _storageContext.Database.GetHistoryCacheConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.Data:
                    return _storageContext.Database.GetUnencryptedDataConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.SecureData:
                    // Only SecureData receives the EncryptSecureData setting through _isSecure;
                    // Data uses the unencrypted connection string.
                    return _storageContext.Database.GetDataConnectionString(DbHelper.SchemaIdentifier, _userId, _isSecure);
                case DbContextLocation.EnvironmentScan:
                    return _storageContext.Database.GetEnvironmentScanConnectionString(DbHelper.SchemaIdentifier, _userId);
                case DbContextLocation.CentralHistory:
                    // Uses the central reporting schema identifier instead of this context's
                    // schema identifier.
                    return _storageContext.Database.GetCentralHistoryConnectionString(DbHelper.CentralReportingSchemaIdentifier, _userId);
                case DbContextLocation.ObjectCache:
                    return _storageContext.Database.GetObjectCacheConnectionString(DbHelper.SchemaIdentifier,_userId);
                case DbContextLocation.SharingLinkUserEmails:
                    return _storageContext.Database.GetSharingLinkUserEmailsConnectionString(DbHelper.SchemaIdentifier, _userId);
                default:
                    // Reached only for a location value that has no case above.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Check the user id is populated while generating the database connection string that requires user id
        /// </summary>
        private void CheckContext()
        {
            // Types in SingularDbObjectTypes are shared across users and may have an empty id;
            // every other type needs one. Example: InternalMailMessage with user id "" throws,
            // UserStatistics with "" passes.
            if (SingularDbObjectTypes.Contains(_type) == false && string.IsNullOrEmpty(_userId))
            {
                throw new ArgumentException($"Type {_type} is per user and should contain a valid user id");
            }
        }
    }
}
