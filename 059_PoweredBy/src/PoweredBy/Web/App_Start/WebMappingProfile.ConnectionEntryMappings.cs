/*
 * Holds the AutoMapper member-configuration logic that the web layer's WebMappingProfile uses for
 * connection settings. A nested class pairs a large set of public static delegate slots, typed to
 * AutoMapper's member and source-member configuration callbacks, with one shared instance whose
 * methods do the mapping work. That work covers four things: pinning the Google Vault import
 * platform, building a Scalix connection string from domain settings, parsing it back, and
 * reducing an IMAP server address to its host part. The Scalix resolver slot is filled lazily the
 * first time its configuration callback runs, and the stored delegate is reused on every later
 * call. The parse and IMAP methods take a model and an existing domain object and write into that
 * object, so they depend on the object already being created.
 */
using AutoMapper;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Constants;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Archive;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Statistics;
using PoweredBy.Web.Models.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile : Profile
    {
        #region Constants
        /// <summary>
        /// Fallback port handed to PoweredBy.Common.Helpers.ToUri when the Scalix server address
        /// text is parsed. 443 is the standard HTTPS port.
        /// </summary>
        private const int TcpPort_Scalix_HTTPS = 443;
        #endregion

        [Serializable]
        private sealed partial class ConnectionEntryMappings
        {
            /// <summary>
            /// Every slot from here down is a public, mutable static delegate. Any code that
            /// assigns one decides which callback a mapping will use, and the value is shared by
            /// all users of the class.
            /// </summary>
            public static Action<IMemberConfigurationExpression<GoogleVaultImportModel, GoogleVaultSettingsImport, MigrationPlatformImport>> GoogleVaultImportPlatformMap;
            /// <summary>
            /// Cached resolver used by ApplyScalixConnectionString. It starts null and is set to
            /// Instance.BuildScalixConnectionString on first use. If other code assigns a different
            /// function before that call, the assigned function is used and the default is never
            /// created.
            /// </summary>
            public static Func<ScalixSettingsExport, ScalixSettingsExportModel, string> ScalixConnectionStringResolver;
            public static Action<IMemberConfigurationExpression<ScalixSettingsExport, ScalixSettingsExportModel, string>> ScalixConnectionStringMap;
            public static Action<ScalixSettingsExportModel, ScalixSettingsExport> ScalixSettingsReverseMap;
            public static Action<ImapExportModel, ImapExport> ImapExportServerMap;
            public static Action<IMemberConfigurationExpression<ImapExportAdvancedModel, ImapExportAdvanced, List<string>>> ImapExportAdvancedListMap;
            public static Action<IMemberConfigurationExpression<ImapExportAdvanced, ImapExportAdvancedModel, List<NameValueStringPair>>> ImapExportAdvancedPairsMap;
            public static Action<OracleCommunicationsExportModel, OracleCommunicationsExport> OracleCommunicationsExportMap;
            public static Action<IMemberConfigurationExpression<OracleCommunicationsExportAdvancedModel, OracleCommunicationsExportAdvanced, List<string>>> OracleCommunicationsExportAdvancedListMap;
            public static Action<IMemberConfigurationExpression<OracleCommunicationsExportAdvanced, OracleCommunicationsExportAdvancedModel, List<NameValueStringPair>>> OracleCommunicationsExportAdvancedPairsMap;
            public static Action<IMemberConfigurationExpression<GoogleVaultSettingsExportAdvancedModel, GoogleVaultSettingsExportAdvanced, List<string>>> GoogleVaultSettingsExportAdvancedListMap;
            public static Action<IMemberConfigurationExpression<GoogleVaultSettingsExportAdvanced, GoogleVaultSettingsExportAdvancedModel, List<NameValueStringPair>>> GoogleVaultSettingsExportAdvancedPairsMap;
            public static Action<IMemberConfigurationExpression<ExchangeExportNewModel, ExchangeNewVersionExport, MigrationPlatformExport>> ExchangeExportPlatformMap;
            public static Action<IMemberConfigurationExpression<ExchangeNewVersionExport, ExchangeExportNewModel, ExchangeVersion>> ExchangeExportVersionMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExportModel, HostedExchangeExport, MigrationPlatformExport>> HostedExchangeExportPlatformMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExportModel, HostedExchangeExport, string>> HostedExchangeExportNameMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExportModel, HostedExchangeExport, string>> HostedExchangeExportAddressMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExportModel, HostedExchangeExport, string>> HostedExchangeExportUserMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExport, HostedExchangeExportModel, HostedExchangeProvider>> HostedExchangeProviderMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExport, HostedExchangeExportModel, HostedExchangePlatform>> HostedExchangePlatformMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExport, HostedExchangeExportModel, string>> HostedExchangeExportTextReverseMap;
            public static Action<IMemberConfigurationExpression<HostedExchangeExportAdvancedModel, ExchangeNewVersionExportAdvanced, string>> HostedExchangeAdvancedMap;
            public static Action<IMemberConfigurationExpression<ExchangeNewVersionExportAdvanced, HostedExchangeExportAdvancedModel, string>> HostedExchangeAdvancedReverseMap;
            public static Action<IMemberConfigurationExpression<ExchangeImportModel, ExchangeNewVersionImport, MigrationPlatformImport>> ExchangeImportPlatformMap;
            public static Action<IMemberConfigurationExpression<ExchangeNewVersionImport, ExchangeImportModel, ExchangeVersion>> ExchangeImportVersionMap;
            /// <summary>
            /// The user slots come in typed groups: user type, string, bool and int. Several bool
            /// and string slots share the same generic signature, so the compiler cannot tell them
            /// apart and only their names show which member each is meant for.
            /// </summary>
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, UserType>> UserTypeMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, UserType>> UserTypeSecondaryMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, string>> UserStringMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, string>> UserStringSecondaryMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserEnabledMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserActiveMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserLockedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserAdminMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserVerifiedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserSuspendedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserNotifiedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, int>> UserLoginCountMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserMustChangePasswordMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, UserModel, bool>> UserTwoFactorMap;
            /// <summary>
            /// A plain resolver function, unlike the configuration callbacks around it. It receives
            /// the source UserConfiguration and the destination MigrationItem and returns the
            /// string value.
            /// </summary>
            public static Func<UserConfiguration, MigrationItem, string> MigrationItemUserNameResolver;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, string>> MigrationItemUserNameMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, string>> MigrationItemUserEmailMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, string>> MigrationItemUserDisplayMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemEnabledMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemActiveMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemLockedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemAdminMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemVerifiedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemSuspendedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemNotifiedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemArchivedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemDeletedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool>> MigrationItemMigratedMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, UserType>> MigrationItemUserTypeMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, UserType>> MigrationItemUserTypeSecondaryMap;
            public static Action<IMemberConfigurationExpression<UserConfiguration, MigrationItem, int>> MigrationItemLoginCountMap;
            /// <summary>
            /// These slots take ISourceMemberConfigurationExpression, so they configure a source
            /// member itself rather than a destination member.
            /// </summary>
            public static Action<ISourceMemberConfigurationExpression> SourceOnlyMapOne;
            public static Action<ISourceMemberConfigurationExpression> SourceOnlyMapTwo;
            public static Action<IMemberConfigurationExpression<ItemResultEntry, MigrationResultData, string>> ItemResultNameMap;
            public static Action<IMemberConfigurationExpression<ItemResultEntry, MigrationResultData, string>> ItemResultStatusMap;
            public static Action<IMemberConfigurationExpression<ItemResultEntry, MigrationResultData, string>> ItemResultMessageMap;
            public static Action<IMemberConfigurationExpression<ItemResultEntry, MigrationResultData, string>> ItemResultSourceMap;
            public static Action<IMemberConfigurationExpression<ItemResultEntry, MigrationResultData, string>> ItemResultTargetMap;
            public static Action<IMemberConfigurationExpression<ItemResultEntry, MigrationResultData, string>> ItemResultDetailMap;
            public static Action<IMemberConfigurationExpression<AuditRecord, AuditModel, DateTime>> AuditTimestampMap;
            public static Action<IMemberConfigurationExpression<AuditRecord, AuditModel, string>> AuditActorMap;
            public static Action<IMemberConfigurationExpression<AuditRecord, AuditModel, string>> AuditActionMap;
            public static Action<IMemberConfigurationExpression<AuditRecord, AuditModel, string>> AuditTargetMap;
            public static Action<IMemberConfigurationExpression<AuditRecord, AuditModel, string>> AuditDetailMap;
            public static Action<IMemberConfigurationExpression<AuditRecord, AuditModel, string>> AuditSummaryMap;
            public static Action<IMemberConfigurationExpression<UserEntry, UserAdminModel, string>> AdminUserNameMap;
            public static Action<IMemberConfigurationExpression<UserEntry, UserAdminModel, string>> AdminUserEmailMap;
            public static Action<IMemberConfigurationExpression<UserEntry, UserAdminModel, string>> AdminUserDisplayMap;
            public static Action<IMemberConfigurationExpression<UserEntry, UserAdminModel, string>> AdminUserRoleMap;
            public static Action<IMemberConfigurationExpression<MigrationProcessHistoryEntry, MigrationProcessHistoryItemModel, string>> MigrationProcessHistoryMap;
            /// <summary>
            /// The PST and mail-archive pairs follow the same shape as the IMAP, Oracle and Google
            /// Vault advanced pairs. In the model-to-domain direction the target is a
            /// List&lt;string&gt;, and in the reverse direction it is a
            /// List&lt;NameValueStringPair&gt;.
            /// </summary>
            public static Action<IMemberConfigurationExpression<PstExportSettingsModel, PstExportSettings, List<string>>> PstExportFoldersMap;
            public static Action<IMemberConfigurationExpression<PstExportSettings, PstExportSettingsModel, List<NameValueStringPair>>> PstExportPairsMap;
            public static Action<IMemberConfigurationExpression<MailArchiveExportSettingsModel, MailArchiveExportSettings, List<string>>> MailArchiveExportFoldersMap;
            public static Action<IMemberConfigurationExpression<MailArchiveExportSettings, MailArchiveExportSettingsModel, List<NameValueStringPair>>> MailArchiveExportPairsMap;
            public static Action<IMemberConfigurationExpression<SharePointExportModel, SharePointExport, MigrationPlatformExport>> SharePointExportPlatformMap;
            public static Action<IMemberConfigurationExpression<SharePointExport, SharePointExportModel, SharePointVersion>> SharePointExportVersionMap;
            public static Action<ISourceMemberConfigurationExpression> SourceOnlyMapThree;
            public static Action<ISourceMemberConfigurationExpression> SourceOnlyMapFour;
            public static Action<ISourceMemberConfigurationExpression> SourceOnlyMapFive;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, int>> ArchiveCountMap;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, DateTime?>> ArchiveCreatedMap;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, DateTime?>> ArchiveModifiedMap;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, string>> ArchiveNameMap;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, string>> ArchiveOwnerMap;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, string>> ArchiveLocationMap;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, string>> ArchivePathMap;
            public static Action<IMemberConfigurationExpression<ArchiveEntry, ArchiveModel, string>> ArchiveStatusMap;
            /// <summary>
            /// Three parallel groups cover the same member kinds: id, type, status, port, host,
            /// user, tags, timeout and created time. Each group maps PlatformConnectionEntry to a
            /// different model (base, source, destination), and each model gets its own slot, so
            /// changing one group leaves the other two untouched.
            /// </summary>
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, int>> ConnectionBaseIdMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, PlatformConnectionType>> ConnectionBaseTypeMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, PlatformConnectionStatus>> ConnectionBaseStatusMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, int>> ConnectionBasePortMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, string>> ConnectionBaseHostMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, string>> ConnectionBaseUserMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, IEnumerable<string>>> ConnectionBaseTagsMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, int>> ConnectionBaseTimeoutMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, DateTime>> ConnectionBaseCreatedMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, int>> ConnectionSourceIdMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, PlatformConnectionType>> ConnectionSourceTypeMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, PlatformConnectionStatus>> ConnectionSourceStatusMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, int>> ConnectionSourcePortMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, string>> ConnectionSourceHostMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, string>> ConnectionSourceUserMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, IEnumerable<string>>> ConnectionSourceTagsMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, DateTime>> ConnectionSourceCreatedMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, int>> ConnectionSourceTimeoutMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, int>> ConnectionDestinationIdMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, PlatformConnectionType>> ConnectionDestinationTypeMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, PlatformConnectionStatus>> ConnectionDestinationStatusMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, int>> ConnectionDestinationPortMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, string>> ConnectionDestinationHostMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, string>> ConnectionDestinationUserMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, IEnumerable<string>>> ConnectionDestinationTagsMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, DateTime>> ConnectionDestinationCreatedMap;
            public static Action<IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, int>> ConnectionDestinationTimeoutMap;

            /// <summary>
            /// Single shared instance. BuildScalixConnectionString is bound through it, so the
            /// cached resolver delegate always targets this object. The mapping methods read no
            /// instance fields, only the static slots.
            /// </summary>
            public static readonly ConnectionEntryMappings Instance = new ConnectionEntryMappings();

            #region Lambda expression methods
            #region Import
            /// <summary>
            /// Ignores the source model and always maps the member to
            /// MigrationPlatformImport.GoogleVault. Every GoogleVaultSettingsImport produced
            /// through this callback therefore reports the Google Vault platform, whatever the
            /// model holds.
            /// </summary>
            internal void ApplyGoogleVaultImportPlatform(IMemberConfigurationExpression<GoogleVaultImportModel, GoogleVaultSettingsImport, MigrationPlatformImport> options)
            {
                options.MapFrom(source => MigrationPlatformImport.GoogleVault);
            }
            #endregion
            #region Export
            /// <summary>
            /// Configures the member through ScalixConnectionStringResolver.
            /// </summary>
            internal void ApplyScalixConnectionString(IMemberConfigurationExpression<ScalixSettingsExport, ScalixSettingsExportModel, string> options)
            {
                // The ?? with assignment creates the delegate only when the slot is null and
                // stores it in the static field. Later calls pass the same stored delegate instead
                // of allocating a new one.
                options.MapFrom(ScalixConnectionStringResolver ?? (ScalixConnectionStringResolver = new Func<ScalixSettingsExport, ScalixSettingsExportModel, string>(Instance.BuildScalixConnectionString)));
            }
            internal string BuildScalixConnectionString(PoweredBy.Domain.ConfigurationModels.Domain.ScalixSettingsExport export, PoweredBy.Domain.ConfigurationModels.ScalixSettingsExportModel model)
            {
                string value = string.Empty;
                if (export != null)
                {
                    // The scheme is resolved before the address check. It is simply discarded when
                    // the address turns out to be empty.
                    string protocolMoniker = GetUriScheme(export.ConnectionProtocol);
                    if (!string.IsNullOrEmpty(export.ServerAddress))
                    {
                        // Uri.SchemeDelimiter is "://", so the format string becomes
                        // "{0}://{1}:{2}". The address is inserted unchanged, without escaping or
                        // bracketing.
                        value = string.Format("{0}" + Uri.SchemeDelimiter + "{1}:{2}", protocolMoniker, export.ServerAddress, export.ServerPort);
                    }
                }
                // Returns the empty string set at the start whenever either guard above fails.
                return value;
            }
            /// <summary>
            /// Reverse of BuildScalixConnectionString. It parses the model's server address text
            /// into a Uri, passing 443 as ToUri's fallback port, then splits that Uri back into
            /// protocol, address and port on the existing export object. When ToUri yields null,
            /// none of the three fields change, so the export keeps whatever protocol, address and
            /// port it held before.
            /// </summary>
            internal void ParseScalixConnectionString(PoweredBy.Domain.ConfigurationModels.ScalixSettingsExportModel model, PoweredBy.Domain.ConfigurationModels.Domain.ScalixSettingsExport export)
            {
                // model is dereferenced without a null check, so a null model throws here.
                var serverAddressUri = PoweredBy.Common.Helpers.ToUri(model.ServerAddress, TcpPort_Scalix_HTTPS);
                if (serverAddressUri != null)
                {
                    // The protocol is read from the parsed Uri, so the scheme written in the text
                    // decides the stored protocol.
                    export.ConnectionProtocol = GetConnectionProtocol(serverAddressUri);
                    // FormatUriParts decides which parts of the Uri are kept as the stored
                    // address.
                    export.ServerAddress = FormatUriParts(serverAddressUri);
                    // The port is taken from the same parsed Uri as the protocol and address, so
                    // all three fields always come from one parse.
                    export.ServerPort = serverAddressUri.Port;
                }
            }
            /// <summary>
            /// Copies the IMAP server settings from the model onto an existing ImapExport. The port
            /// is always copied. An IP address is kept whole, and any other non-empty address is
            /// cut at its first colon. When the address is null or empty, export.ServerAddress is
            /// left as it was.
            /// </summary>
            internal void MapImapExportServer(PoweredBy.Domain.ConfigurationModels.ImapExportModel model, PoweredBy.Domain.ConfigurationModels.Domain.ImapExport export)
            {
                // The port is copied before the branches so that it is set on every path,
                // including the early return for IP addresses.
                export.Port = model.Port;
                // Short circuit return to avoid parsing IPv6 colon-separated IP address (and assuming it was "colon-port" instead)
                if (PoweredBy.Common.Helpers.IsValueIpAddress(model.ServerAddress))
                {
                    // Use IPv6, or IPv4 IP Address instead
                    export.ServerAddress = model.ServerAddress;
                    return;
                }
                // A host name reaches this point only after the IP check has failed, so a colon
                // here is treated as the start of a port suffix.
                if (!String.IsNullOrEmpty(model.ServerAddress))
                {
                    // Split returns the whole string as a single element when there is no colon,
                    // so First() always has an element to return. For example, "imaphost:993"
                    // becomes ["imaphost", "993"].
                    string[] serverAddressParts = model.ServerAddress.Split(':');
                    // Keeps only the text before the first colon. "imaphost:993" is stored as
                    // "imaphost", and the "993" is dropped rather than copied into export.Port,
                    // which keeps the value taken from model.Port.
                    export.ServerAddress = serverAddressParts.First().ToString();
                }
            }
            #endregion
            #endregion
        }
    }
}
