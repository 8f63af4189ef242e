/*
 * Holds assorted core types for the migration layer. KeySequence chains three lazy generators:
 * Doublings feeds a step to Series, and Series feeds values to Keys, which masks them with the
 * seed. DbContextSettings builds database settings from either of two parameter objects.
 * UnquotedStringValueFormatter writes strings and chars into NLog messages without quotes. AclItem
 * and AclItemComparer order, merge and compare permission entries, while ActiveDirectoryPrincipal
 * and AddressBookExporterUtil gather accounts and save address-book groups, and the remaining
 * classes carry data.
 */
namespace mireza.Migration.Core {
internal static class KeySequence {
    /// <summary>
    /// Yields an endless sequence that doubles each time: 1, 2, 4, 8, 16, 32, then 5, 10, 20, 40
    /// and so on. It has no end, so callers must stop it themselves, as Series does.
    /// </summary>
    internal static global::System.Collections.Generic.IEnumerable<int> Doublings() {
        int value = 1;
        while (true) {
            yield return value;
            value += value;
            // 5 times any power of two never equals 64, so this reset happens once only. After
            // that the value keeps doubling in unchecked int arithmetic.
            if (value == 64) {
                value = 5;
            }
        }
    }
    /// <summary>
    /// For a positive count this yields exactly count values, and the first is always 1. Each later
    /// value mixes the last value, the one before it and the remaining count with the current
    /// Doublings step. For example, with count 3 the second value is (1 + 0 + 2) ^ (-1358275320 +
    /// 1).
    /// </summary>
    internal static global::System.Collections.Generic.IEnumerable<int> Series(int count) {
        int previous = 0;
        int current = 1;
        foreach (int step in Doublings()) {
            yield return current;
            count--;
            // The check follows the decrement, so count 1 yields only the initial 1 and never
            // computes a second value.
            if (count == 0) {
                break;
            }
            int last = current;
            current = (last + previous + count) ^ (-1358275320 + step);
            previous = last;
        }
    }
    /// <summary>
    /// Yields at most seven keys, and fewer when seed is smaller, because Series(seed) ends after
    /// seed values. Each key is the series value XORed with seed. For example, Keys(1) gets only
    /// the value 1, and 1 ^ 1 is 0, so the first extra XOR applies to it.
    /// </summary>
    internal static global::System.Collections.Generic.IEnumerable<int> Keys(int seed) {
        int remaining = 7;
        foreach (int value in Series(seed)) {
            int key = value ^ seed;
            if ((key & 3) == 0) {
                key = key ^ 2005660044;
            }
            remaining--;
            // This test runs on the key after the first XOR may have changed it, so the two
            // adjustments are not independent.
            if ((key & 15) == 0) {
                key = key ^ -1189707964;
            }
            yield return key;
            // remaining is decremented before the yield, but the break comes after it, so the
            // seventh key is still returned before the loop stops.
            if (remaining == 0) {
                break;
            }
        }
    }
}
[global::System.Serializable]
internal sealed class ExportException : global::System.Exception {
    public ExportException() {
    }
    /// <summary>
    /// Both message constructors pass the text through ExceptionMessageBuilder.BuildExportException
    /// before it reaches the base class. The parameterless constructor keeps the default message.
    /// </summary>
    public ExportException(string message) : base(global::mireza.Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message)) {
    }
    public ExportException(string message, global::System.Exception innerException) : base(global::mireza.Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message), innerException) {
    }
    /// <summary>
    /// Serialization constructor that goes with the [Serializable] attribute, so the exception can
    /// be rebuilt from serialized data.
    /// </summary>
    protected ExportException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) {
    }
}
/// <summary>
/// Both public constructors map their parameter object onto one private constructor. The
/// Configuration form uses ApplicationName as the database name and ImportDomain as the domain
/// database.
/// </summary>
internal sealed class DbContextSettings {
    private bool useHybridDb;
    private string databaseName;
    private string connectionString;
    private mireza.Common.DatabasePlatform databasePlatform;
    private string domainDatabase;
    public DbContextSettings(mireza.Migration.Core.Configuration configuration) : this(configuration.ApplicationName, configuration.SqlConnectionString, configuration.DatabasePlatform, configuration.UseHybridDb, configuration.ImportDomain) {
    }
    public DbContextSettings(mireza.Migration.Core.DbContextInitializeParams parameters) : this(parameters.DatabaseName, parameters.SqlConnectionString, parameters.DatabasePlatform, parameters.UseHybridDb, parameters.DomainDatabase) {
    }
    private DbContextSettings(string name, string sqlConnectionString, mireza.Common.DatabasePlatform platform, bool hybridDb, string domain) {
        SetDatabaseName(name);
        SetDatabasePlatform(platform);
        SetUseHybridDb(hybridDb);
        SetDomainDatabase(domain);
        // A connection string is stored only for hybrid settings. It is rewritten through
        // WithInitialCatalog with an empty catalog first. For non-hybrid settings
        // GetConnectionString returns null unless SetConnectionString is called later.
        if (hybridDb) {
            SetConnectionString(WithInitialCatalog(sqlConnectionString, global::System.String.Empty));
        }
    }
    public bool GetUseHybridDb() {
        return useHybridDb;
    }
    public void SetUseHybridDb(bool value) {
        useHybridDb = value;
    }
    public string GetDatabaseName() {
        return databaseName;
    }
    public void SetDatabaseName(string value) {
        databaseName = value;
    }
    public string GetConnectionString() {
        return connectionString;
    }
    public void SetConnectionString(string value) {
        connectionString = value;
    }
    public mireza.Common.DatabasePlatform GetDatabasePlatform() {
        return databasePlatform;
    }
    public void SetDatabasePlatform(mireza.Common.DatabasePlatform value) {
        databasePlatform = value;
    }
    public string GetDomainDatabase() {
        return domainDatabase;
    }
    public void SetDomainDatabase(string value) {
        domainDatabase = value;
    }
    public bool IsHybrid() {
        return GetUseHybridDb();
    }
    /// <summary>
    /// Parses the string once with the generic builder only to detect the "Host" key. It then
    /// rebuilds the string with the Npgsql builder, setting Database, or with the SqlClient
    /// builder, setting InitialCatalog. Other keys carry over as those builders parse them.
    /// </summary>
    public static string WithInitialCatalog(string sqlConnectionString, string catalog) {
        if (new System.Data.Common.DbConnectionStringBuilder { ConnectionString = sqlConnectionString }.ContainsKey("Host")) // the PostgreSQL form (DatabaseProvider.PostgreSql)
            return new Npgsql.NpgsqlConnectionStringBuilder(sqlConnectionString){Database = catalog}.ToString();
        return new System.Data.SqlClient.SqlConnectionStringBuilder(sqlConnectionString){InitialCatalog = catalog}.ToString();
    }
}
internal sealed class InternalSettingsAttribute : mireza.Migration.Core.ConfigurationAttribute {
    public InternalSettingsAttribute() {
    }
}
internal sealed class UnquotedStringValueFormatter : NLog.IValueFormatter {
    private readonly NLog.IValueFormatter innerFormatter;
    private bool quoteStrings;
    public UnquotedStringValueFormatter(NLog.IValueFormatter formatter) {
        innerFormatter = formatter;
    }
    public bool GetQuoteStrings() {
        return quoteStrings;
    }
    public void SetQuoteStrings(bool value) {
        quoteStrings = value;
    }
    /// <summary>
    /// Strings and chars bypass the inner formatter only while quoteStrings is false, which is the
    /// default, and only for Normal captures. Every other value, and every capture type besides
    /// Normal, goes to the wrapped formatter.
    /// </summary>
    public bool FormatValue(object value, string format, NLog.MessageTemplates.CaptureType captureType, global::System.IFormatProvider formatProvider, global::System.Text.StringBuilder builder) {
        if (!GetQuoteStrings() && captureType == NLog.MessageTemplates.CaptureType.Normal) {
            global::System.TypeCode typeCode = global::System.Convert.GetTypeCode(value);
            switch (typeCode) {
            case global::System.TypeCode.Char:
                builder.Append((char)value);
                return true;
            // Convert.GetTypeCode returns Empty for null, so a null argument appends nothing and
            // still reports that it was handled.
            case global::System.TypeCode.Empty:
                return true;
            }
            if (typeCode == global::System.TypeCode.String) {
                builder.Append((string)value);
                return true;
            }
        }
        return innerFormatter.FormatValue(value, format, captureType, formatProvider, builder);
    }
}
    public class AclConstants {
        public const string ScopeGroup = "group";
        public const string ScopeSecurityGroup = "securitygroup";
        public const string ScopeMailSecurityGroup = "mailsecuritygroup";
        public const string ScopeSharePointGroup = "sharepointgroup";
        public const string ScopeUser = "user";
        public const string ScopeDomain = "domain";
        public const string ScopeAnyone = "anyone";
        public const string ScopeDomainWithLink = "domainWithLink";
        public const string ScopeAnyoneWithLink = "anyoneWithLink";
        public const string ReaderRole = "reader";
        public const string WriterRole = "writer";
        public const string OwnerRole = "owner";
        public AclConstants() {
        }
    }
    public class AclItem : global::System.IComparable<AclItem>, global::System.IEquatable<AclItem> {
        /// <summary>True for the owner's permission (role AclConstants.OwnerRole).</summary>
        public bool IsOwnerRole => Role == AclConstants.OwnerRole;
        /// <summary>
        /// Role and Scope start with decoded default texts rather than null. So a new item has the
        /// default role's entry in RolePriorityMap and a known scope rank.
        /// </summary>
        private string user;
        private string userDisplayName;
        private global::System.Nullable<global::System.DateTime> expiryDate;
        private string role = StringDecoder.alt(-1720744326);
        private string scope = StringDecoder.alt(-1720744337);
        private string permissionId;
        private global::System.Nullable<bool> withLink;
        private bool isSharingLinkPermission;
        private global::System.Collections.Generic.List<string> sharingLinkUsers = new global::System.Collections.Generic.List<string>();
        public AclItem() {
        }
        public static readonly global::System.Collections.Generic.Dictionary<string, int> RolePriorityMap = new global::System.Collections.Generic.Dictionary<string, int>(){[StringDecoder.alt(-1720744326)] = 0, [StringDecoder.alt(-1720744366)] = 1, [StringDecoder.alt(-1720744377)] = 2}; // indexer form: roles that resolve to one text (hidden strings here) do not fail the type
        public string User {
            get {
                return user;
            }
            set {
                user = value;
            }
        }
        public string UserDisplayName {
            get {
                return userDisplayName;
            }
            set {
                userDisplayName = value;
            }
        }
        public global::System.Nullable<global::System.DateTime> ExpiryDate {
            get {
                return expiryDate;
            }
            set {
                expiryDate = value;
            }
        }
        public string Role {
            get {
                return role;
            }
            set {
                role = value;
            }
        }
        public string Scope {
            get {
                return scope;
            }
            set {
                scope = value;
            }
        }
        public string PermissionId {
            get {
                return permissionId;
            }
            set {
                permissionId = value;
            }
        }
        public global::System.Nullable<bool> WithLink {
            get {
                return withLink;
            }
            set {
                withLink = value;
            }
        }
        public override string ToString() {
            return string.Format(StringDecoder.alt(-1720744373), User, Scope, Role);
        }
        /// <summary>
        /// Handles only two scope texts. For each, it returns the scope itself unless WithLink is
        /// true, and then returns that scope's with-link text. Any other scope, including null,
        /// gives null.
        /// </summary>
        public string GetGlobalScopeString() {
            string currentScope = Scope;
            if (currentScope == StringDecoder.alt(-1720744411)) {
                if (!WithLink.HasValue || !WithLink.Value) {
                    return StringDecoder.alt(-1720744411);
                }
                return StringDecoder.alt(-1720744417);
            }
            if (currentScope == StringDecoder.alt(-1720744406)) {
                if (!WithLink.HasValue || !WithLink.Value) {
                    return StringDecoder.alt(-1720744406);
                }
                return StringDecoder.alt(-1720744204);
            }
            return null;
        }
        /// <summary>
        /// Keeps the higher-priority role by changing existingItem in place and returning that same
        /// instance; newItem is never changed. For example, with an existing role of priority 0 and
        /// a new role of priority 2, existingItem takes the new role. A role missing from
        /// RolePriorityMap makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static AclItem GetAclRolePriority(AclItem existingItem, AclItem newItem) {
            if (RolePriorityMap[newItem.Role] > RolePriorityMap[existingItem.Role]) {
                existingItem.Role = newItem.Role;
            }
            return existingItem;
        }
        /// <summary>
        /// The mirror of GetAclRolePriority: existingItem drops to newItem's role when that role
        /// has lower priority. Equal priorities leave the item unchanged.
        /// </summary>
        public static AclItem GetAclRoleLowPriority(AclItem existingItem, AclItem newItem) {
            if (RolePriorityMap[existingItem.Role] > RolePriorityMap[newItem.Role]) {
                existingItem.Role = newItem.Role;
            }
            return existingItem;
        }
        /// <summary>
        /// Ranks scopes from 1 to 3 in matched pairs or singles. Any other scope, including null,
        /// gets 4, so CompareTo sorts such items after all the listed scopes. Role and user play no
        /// part in the order.
        /// </summary>
        private int GetScopeOrder() {
            string currentScope = Scope;
            if (currentScope == StringDecoder.alt(-1720744406) || currentScope == StringDecoder.alt(-1720744204)) {
                return 1;
            }
            if (currentScope == StringDecoder.alt(-1720744411) || currentScope == StringDecoder.alt(-1720744417)) {
                return 2;
            }
            if (currentScope == StringDecoder.alt(-1720744223)) {
                return 3;
            }
            return 4;
        }
        public int CompareTo(AclItem other) {
            return GetScopeOrder().CompareTo(other.GetScopeOrder());
        }
        public bool IsSharingLinkPermission {
            get {
                return isSharingLinkPermission;
            }
            set {
                isSharingLinkPermission = value;
            }
        }
        public global::System.Collections.Generic.List<string> SharingLinkUsers {
            get {
                return sharingLinkUsers;
            }
            set {
                sharingLinkUsers = value;
            }
        }
        /// <summary>
        /// Matches User, Role and Scope with ordinal, case-sensitive equality, and any null among
        /// other's three makes the items unequal. Sharing-link users count only when both items are
        /// sharing-link permissions. Then the lists must hold the same distinct users in any order.
        /// For example, {a, b} matches {b, a, a}, but {a} does not match {a, b}.
        /// </summary>
        public bool Equals(AclItem other) {
            bool equal = other.User != null && other.User == User && other.Role != null && other.Role == Role && other.Scope != null && other.Scope == Scope;
            if (IsSharingLinkPermission && other.IsSharingLinkPermission) {
                global::System.Collections.Generic.List<string> users = SharingLinkUsers ?? new global::System.Collections.Generic.List<string>();
                global::System.Collections.Generic.List<string> otherUsers = other.SharingLinkUsers ?? new global::System.Collections.Generic.List<string>();
                // The union minus the intersection is the set of users found in only one list. It
                // must be empty for the items to stay equal.
                equal &= !global::System.Linq.Enumerable.Any<string>(global::System.Linq.Enumerable.Except<string>(global::System.Linq.Enumerable.Union<string>((global::System.Collections.Generic.IEnumerable<string>)users, (global::System.Collections.Generic.IEnumerable<string>)otherUsers), global::System.Linq.Enumerable.Intersect<string>((global::System.Collections.Generic.IEnumerable<string>)users, (global::System.Collections.Generic.IEnumerable<string>)otherUsers)));
            }
            return equal;
        }
    }
    /// <summary>
    /// Works like AclItem.Equals but ignores case in User, Role and Scope. Two null items are
    /// equal, and one null item against a non-null one is not.
    /// </summary>
    public class AclItemComparer : global::System.Collections.Generic.IEqualityComparer<AclItem> {
        public AclItemComparer() {
        }
        public bool Equals(AclItem x, AclItem y) {
            if (x == null && y == null) {
                return true;
            }
            if (x == null || y == null) {
                return false;
            }
            bool equal = x.User != null && y.User != null && x.User.Equals(y.User, global::System.StringComparison.OrdinalIgnoreCase) && x.Role != null && y.Role != null && x.Role.Equals(y.Role, global::System.StringComparison.OrdinalIgnoreCase) && x.Scope != null && y.Scope != null && x.Scope.Equals(y.Scope, global::System.StringComparison.OrdinalIgnoreCase);
            if (y.IsSharingLinkPermission && x.IsSharingLinkPermission) {
                global::System.Collections.Generic.List<string> yUsers = y.SharingLinkUsers ?? new global::System.Collections.Generic.List<string>();
                global::System.Collections.Generic.List<string> xUsers = x.SharingLinkUsers ?? new global::System.Collections.Generic.List<string>();
                global::System.Collections.Generic.IEnumerable<string> union = global::System.Linq.Enumerable.Union<string>((global::System.Collections.Generic.IEnumerable<string>)yUsers, (global::System.Collections.Generic.IEnumerable<string>)xUsers);
                global::System.Collections.Generic.IEnumerable<string> intersection = global::System.Linq.Enumerable.Intersect<string>((global::System.Collections.Generic.IEnumerable<string>)yUsers, (global::System.Collections.Generic.IEnumerable<string>)xUsers);
                global::System.Collections.Generic.IEnumerable<string> difference = global::System.Linq.Enumerable.Except<string>(union, intersection);
                equal &= !global::System.Linq.Enumerable.Any<string>(difference);
            }
            return equal;
        }
        /// <summary>
        /// Every item gets hash 1, so hash-based collections built with this comparer decide
        /// equality entirely through Equals.
        /// </summary>
        public int GetHashCode(AclItem obj) {
            return 1;
        }
    }
    public class ActiveDirectoryPrincipal {
        private string id;
        private string address;
        private PrincipalType principalType;
        public ActiveDirectoryPrincipal() {
        }
        public string Id {
            get {
                return id;
            }
            set {
                id = value;
            }
        }
        public string Address {
            get {
                return address;
            }
            set {
                address = value;
            }
        }
        public PrincipalType PrincipalType {
            get {
                return principalType;
            }
            set {
                principalType = value;
            }
        }
        /// <summary>
        /// The accounts that file permissions can name, keyed by account (DOMAIN\name, case
        /// ignored): the domain's users and groups, then the local ones. A source that cannot be
        /// read (no domain, no WMI) is logged and skipped; the first entry of an account is kept.
        /// </summary>
        public static global::System.Collections.Generic.Dictionary<string, ActiveDirectoryPrincipal> GetPrincipals(Configuration configuration) {
            var principals = new global::System.Collections.Generic.Dictionary<string, ActiveDirectoryPrincipal>(global::System.StringComparer.OrdinalIgnoreCase);
            AddPrincipals(principals, global::mireza.Migration.Core.Windows.ActiveDirectoryUtils.GetActiveDirectoryUsers, "domain");
            AddPrincipals(principals, global::mireza.Migration.Core.Windows.ActiveDirectoryUtils.GetLocalUsers, "local");
            return principals;
        }
        /// <summary>
        /// An item is skipped when the principal or its Id is null or the Id is already present. An
        /// exception ends only this source. Principals it added before failing stay in the
        /// dictionary, and the next source is still read.
        /// </summary>
        private static void AddPrincipals(global::System.Collections.Generic.Dictionary<string, ActiveDirectoryPrincipal> principals, global::System.Func<global::System.Collections.Generic.List<ActiveDirectoryPrincipal>> source, string kind) {
            try {
                foreach (var principal in source()) {
                    if (principal?.Id != null && !principals.ContainsKey(principal.Id)) {
                        principals[principal.Id] = principal;
                    }
                }
            }
            catch (global::System.Exception e) {
                NLog.LogManager.GetLogger(nameof(ActiveDirectoryPrincipal)).Warn("The {0} accounts could not be read: {1}", kind, e.Message);
            }
        }
    }
    public class AddressBookExporterUtil {
        public AddressBookExporterUtil() {
        }
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(StringDecoder.alt(-1720744235));
        /// <summary>
        /// Builds the group id from the name and user id with a decoded format.
        /// SaveAddressBookContactGroup uses this same id both for the history lookup and as the
        /// saved group's Id.
        /// </summary>
        public static string GetAddressBookId(string name, string userId) {
            return string.Format(StringDecoder.alt(-1720744245), name, userId);
        }
        /// <summary>
        /// Returns null both when history shows the group was already migrated and when saving
        /// fails. AddAddressBookGroupMember ignores a null group, so in either case no members are
        /// written for that address book.
        /// </summary>
        public static InternalGroup SaveAddressBookContactGroup(Configuration configuration, UserStatistics statistics, string name, string userId) {
            string groupId = GetAddressBookId(name, userId);
            InternalGroup result;
            try {
                if (global::mireza.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(configuration, userId, groupId)) {
                    Logger.Debug(StringDecoder.alt(-1720744275), groupId);
                    ItemResult.SaveAlreadyMigratedResult(configuration, statistics, groupId, userId, MessageType.Group, true, true, StringDecoder.alt(-1720745629));
                    return null;
                }
                InternalGroup group = new InternalGroup(configuration, userId){UserId = userId, Id = groupId, Name = name, AddressBook = name};
                // The group is saved before its export result. If saving the result throws, the
                // group stays saved, but GroupExportSuccess is not incremented and the caller
                // still gets null.
                group.Save();
                new ItemResultExport(configuration, userId){Id = group.Id, Details = string.Format(StringDecoder.alt(-1720745638), name), UserId = userId, DetailedType = MessageType.Group.ToString()}.Save(true, true);
                statistics.GroupExportSuccess++;
                result = group;
            } catch (global::System.Exception ex) {
                Logger.Warn(ex, StringDecoder.alt(-1720745653), new object[]{name});
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Saves one non-group member under the group's Id and Name. A failed save is logged and
        /// not rethrown, so one bad member does not stop the rest.
        /// </summary>
        public static void AddAddressBookGroupMember(Configuration configuration, UserStatistics statistics, InternalGroup group, string id, string userId) {
            if (group != null) {
                try {
                    new InternalGroupMember(configuration, userId){UserId = userId, GroupId = group.Id, GroupName = group.Name, IsGroup = false, MemberId = id}.Save();
                } catch (global::System.Exception ex) {
                    Logger.Warn(ex, StringDecoder.alt(-1720745502));
                }
            }
        }
    }
    /// <summary>
    /// Carries one reminder: a type text, which may be one of the three constants, and a number of
    /// minutes.
    /// </summary>
    public class Alarm {
        public const string ALARMEMAIL = "email";
        public const string ALARMSMS = "sms";
        public const string ALARMPOPUP = "popup";
        private string alarmType;
        private int alarmMinutes;
        public Alarm() {
        }
        public string AlarmType {
            get {
                return alarmType;
            }
            set {
                alarmType = value;
            }
        }
        public int AlarmMinutes {
            get {
                return alarmMinutes;
            }
            set {
                alarmMinutes = value;
            }
        }
    }
    public class Amazon : ReportingLayoutCategoryAttribute {
        public Amazon() {
        }
    }
    public class AmazonStorageSettingsAttribute : ConfigurationAttribute {
        public AmazonStorageSettingsAttribute() {
        }
    }
    /// <summary>
    /// Plain holder for per-domain figures and the import and export platform texts. ApiStats maps
    /// a text key to a long count, and it stays null until it is assigned.
    /// </summary>
    public class ApiStatistics {
        private string domainName;
        private string licenseKey;
        private string importPlatform;
        private string exportPlatform;
        private MappedUserStatistics userStatistics;
        private System.Collections.Generic.IDictionary<string, long> apiStats;
        public ApiStatistics() {
        }
        public string DomainName {
            get {
                return domainName;
            }
            set {
                domainName = value;
            }
        }
        public string LicenseKey {
            get {
                return licenseKey;
            }
            set {
                licenseKey = value;
            }
        }
        public string ImportPlatform {
            get {
                return importPlatform;
            }
            set {
                importPlatform = value;
            }
        }
        public string ExportPlatform {
            get {
                return exportPlatform;
            }
            set {
                exportPlatform = value;
            }
        }
        public MappedUserStatistics UserStatistics {
            get {
                return userStatistics;
            }
            set {
                userStatistics = value;
            }
        }
        public System.Collections.Generic.IDictionary<string, long> ApiStats {
            get {
                return apiStats;
            }
            set {
                apiStats = value;
            }
        }
    }
}
