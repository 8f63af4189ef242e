/*
 * Static helpers for an AutoMapper profile that turn data-access migration records into web models
 * and translate between related value sets: Exchange and SharePoint versions and export/import
 * platform values, URI schemes and connection protocols, and positional folder-name lists. Nothing
 * here keeps state between calls apart from the read-only folder lists; every helper builds a
 * fresh result. The version translations are not symmetric in their fallbacks, so a value can
 * change when it is converted one way and then back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Domain.Utils;
using PoweredBy.Web.Models.Users;
using DateTime = System.DateTime;
using UserModel = PoweredBy.Web.Models.Users.UserModel;

namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile : Profile
    {
        /// <summary>
        /// Built once when the type initializes, from enum member names (for example "Inbox"), and
        /// shared by every caller of the profile.
        /// </summary>
        private static readonly List<string> OneDriveImapFolderTypes = new List<string>()
        {
            ImapSpecialFolderType.Inbox.ToString(),
            ImapSpecialFolderType.Junk.ToString(),
            ImapSpecialFolderType.SentItems.ToString(),
            ImapSpecialFolderType.Deleted.ToString()
        };

        // The three folder-name lists below are read when a map uses them (not when the profile
        // type loads), so a hidden string that cannot be read only fails that map.
        private static List<string> exchangeFolderNames => new List<string>()
        {
            StringResolver.ResolveString(-755316746),
            StringResolver.ResolveString(-755316790),
            StringResolver.ResolveString(-755316771),
            StringResolver.ResolveString(-755316820)
        };

        /// <summary>
        /// A property rather than a field, so each read builds a new list and a caller can change
        /// its copy without affecting later reads.
        /// </summary>
        private static List<string> alternateFolderNames => new List<string>()
        {
            StringResolver.ResolveString(-755316832),
            StringResolver.ResolveString(-755316812),
            StringResolver.ResolveString(-755316856),
            StringResolver.ResolveString(-755316835)
        };

        /// <summary>
        /// Ten entries; the first three use the same ids as the first three of exchangeFolderNames,
        /// and seven more follow.
        /// </summary>
        private static List<string> extendedFolderNames => new List<string>()
        {
            StringResolver.ResolveString(-755316746),
            StringResolver.ResolveString(-755316790),
            StringResolver.ResolveString(-755316771),
            StringResolver.ResolveString(-755316847),
            StringResolver.ResolveString(-755316611),
            StringResolver.ResolveString(-755316661),
            StringResolver.ResolveString(-755316645),
            StringResolver.ResolveString(-755316692),
            StringResolver.ResolveString(-755316675),
            StringResolver.ResolveString(-755316687)
        };
        
        /// <summary>
        /// Null success and failure counts become 0 instead of staying null. InternalUserId is
        /// derived from the same UserId through EncodeUtil. SizeImported is turned into display
        /// text by StringUtil with the argument 2. A null entry throws NullReferenceException on
        /// the first property read.
        /// </summary>
        public static UserStatisticData MapUserStatisticsViewModel(DataAccess.Models.UserStatisticEntry entry) {
            return new UserStatisticData() {
                UserId = entry.UserId,
                InternalUserId = EncodeUtil.NormalizeInternalData(entry.UserId),
                State = entry.State,
                Status = entry.Status,
                TotalExportFailure = entry.TotalExportFailure ?? 0,
                TotalImportFailure = entry.TotalImportFailure ?? 0,
                TotalExportSuccess = entry.TotalExportSuccess ?? 0,
                TotalImportSuccess = entry.TotalImportSuccess ?? 0,
                SlaveId = entry.SlaveId,
                SizeImported = StringUtil.StrFormatByteSizeCustom(entry.SizeImported, 2),
                UserExportName = entry.UserExportName,
                MigrateItemsInParallel = entry.MigrateItemsInParallel
            };
        }

        /// <summary>
        /// Returns exactly one pair per selectable folder, in the same order, matched by index
        /// only. Name is the folder; Value is the entry at the same index in industryFilterList, or
        /// the folder name itself when that list is null or too short. Example: folders [A,B,C]
        /// with filter [X] give (A,X),(B,B),(C,C); filter entries past the folder count are
        /// ignored. selectableImapFolders must not be null.
        /// </summary>
        private static List<NameValueStringPair> BuildNameValuePairs(List<string> industryFilterList, List<string> selectableImapFolders)
        {
            var folderNameReplacementPairs = new List<NameValueStringPair>();
            for (var i = 0; i < selectableImapFolders.Count; i++)
            {
                var fldrName = selectableImapFolders[i];
                var xformedName = selectableImapFolders[i];
                if (industryFilterList != null && industryFilterList.Count > i)
                {
                    xformedName = industryFilterList[i];
                }
                
                folderNameReplacementPairs.Add(new NameValueStringPair()
                {
                    Name = fldrName,
                    Value = xformedName
                });
            }

            return folderNameReplacementPairs;
        }

        /// <summary>
        /// Reverse of BuildNameValuePairs: the result always has as many entries as
        /// selectableImapFolders. Pair names are never compared, so a pair applies to whichever
        /// folder shares its index. Example: pairs [(A,X),(B,"")] with folders [A,B,C] give
        /// [X,B,C].
        /// </summary>
        private static List<string> ExtractPairValues(List<NameValueStringPair> folderNameReplacementPairs, List<string> selectableImapFolders)
        {
            var industryFilterList = new List<string>();
            for (var i = 0; i < selectableImapFolders.Count; i++)
            {
                var imapSrcFldrName = selectableImapFolders[i];
                // An empty or null Value, a null pair, or a missing index all fall back to the
                // folder's own name, so clearing a replacement reverts it.
                if (folderNameReplacementPairs != null && folderNameReplacementPairs.Count > i && folderNameReplacementPairs[i] != null && !string.IsNullOrEmpty(folderNameReplacementPairs[i].Value))
                {
                    imapSrcFldrName = folderNameReplacementPairs[i].Value;
                }
                industryFilterList.Add(imapSrcFldrName);
            }

            return industryFilterList;
        }
        
        /// <summary>
        /// Uri.Scheme is lowercase, so only an https address yields TLS; http and every other
        /// scheme yield None.
        /// </summary>
        private static ConnectionProtocol GetConnectionProtocol(Uri address)
        {
            return address.Scheme == Uri.UriSchemeHttps ? ConnectionProtocol.TLS : ConnectionProtocol.None;
        }

        /// <summary>
        /// Any protocol other than None gives https. Round trips: https→TLS→https, http→None→http,
        /// ftp→None→http.
        /// </summary>
        private static string GetUriScheme(ConnectionProtocol connectionProtocol)
        {
            return connectionProtocol != ConnectionProtocol.None ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
        }

        /// <summary>
        /// Only the host, local path and query are passed to the format, so scheme, port and user
        /// info from the address are not part of the result. The local path is replaced by an empty
        /// string when it equals the resolved comparison value. A non-empty Uri.Query already
        /// starts with '?'.
        /// </summary>
        private static string FormatUriParts(Uri address)
        {
            return string.Format(
                StringResolver.ResolveString(-755316731),
                address.Host,
                address.LocalPath == StringResolver.ResolveString(-755316715) ? string.Empty : address.LocalPath,
                string.IsNullOrEmpty(address.Query) ? string.Empty : address.Query);
        }

        /// <summary>
        /// Unlike the reverse translations, an unlisted version throws NotSupportedException here
        /// instead of falling back.
        /// </summary>
        private static MigrationPlatformExport ToExportPlatform(ExchangeVersion value)
        {
            switch (value)
            {
                case ExchangeVersion.MicrosoftExchange2007:
                    return MigrationPlatformExport.Exchange2007;
                case ExchangeVersion.MicrosoftExchange2010:
                    return MigrationPlatformExport.Exchange2010;
                case ExchangeVersion.MicrosoftExchange2013:
                    return MigrationPlatformExport.Exchange2013;
                case ExchangeVersion.MicrosoftExchange2016:
                    return MigrationPlatformExport.Exchange2016;
                case ExchangeVersion.MicrosoftExchange2019:
                    return MigrationPlatformExport.Exchange2019;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The argument is ignored; every version maps to the generic Exchange value.
        /// </summary>
        private static MigrationPlatformExport ToDefaultExportPlatform(ExchangeVersion value)
        {
            return MigrationPlatformExport.Exchange;
        }

        /// <summary>
        /// Every platform value not listed, including the generic Exchange value, becomes 2013.
        /// Combined with ToDefaultExportPlatform, 2019 → Exchange → 2013.
        /// </summary>
        private static ExchangeVersion ExportToExchangeVersion(MigrationPlatformExport value)
        {
            switch (value)
            {
                case MigrationPlatformExport.Exchange2007:
                    return ExchangeVersion.MicrosoftExchange2007;
                case MigrationPlatformExport.Exchange2010:
                    return ExchangeVersion.MicrosoftExchange2010;
                case MigrationPlatformExport.Exchange2013:
                    return ExchangeVersion.MicrosoftExchange2013;
                case MigrationPlatformExport.Exchange2016:
                    return ExchangeVersion.MicrosoftExchange2016;
                case MigrationPlatformExport.Exchange2019:
                    return ExchangeVersion.MicrosoftExchange2019;
                default:
                    return ExchangeVersion.MicrosoftExchange2013;
            }
        }

        /// <summary>
        /// Wraps the name in a new provider; GetProviderName reads it back and throws on a null
        /// provider.
        /// </summary>
        private static HostedExchangeProvider CreateProvider(string e) => new HostedExchangeProvider()
        {
            Name = e
        };
        
        private static string GetProviderName(HostedExchangeProvider e) => e.Name;

        /// <summary>
        /// Same wrapping for platforms, read back by MapHostedExchangePlatform.
        /// </summary>
        private static HostedExchangePlatform CreatePlatform(string e) => new HostedExchangePlatform()
        {
            Name = e
        };
        
        private static string MapHostedExchangePlatform(HostedExchangePlatform e) => e.Name;

        /// <summary>
        /// The fallback here is 2010, while the export-side fallback in ExportToExchangeVersion is
        /// 2013.
        /// </summary>
        private static ExchangeVersion ImportToExchangeVersion(MigrationPlatformImport value)
        {
            switch (value)
            {
                case MigrationPlatformImport.Exchange2007:
                    return ExchangeVersion.MicrosoftExchange2007;
                case MigrationPlatformImport.Exchange2010:
                    return ExchangeVersion.MicrosoftExchange2010;
                case MigrationPlatformImport.Exchange2013:
                    return ExchangeVersion.MicrosoftExchange2013;
                case MigrationPlatformImport.Exchange2016:
                    return ExchangeVersion.MicrosoftExchange2016;
                case MigrationPlatformImport.Exchange2019:
                    return ExchangeVersion.MicrosoftExchange2019;
                default:
                    return ExchangeVersion.MicrosoftExchange2010;
            }
        }
        
        /// <summary>
        /// Unlisted versions fall back to the 2013 import platform, not the 2010 version used by
        /// ImportToExchangeVersion.
        /// </summary>
        private static MigrationPlatformImport GetMigrationPlatformFromExchangeVersionImport(ExchangeVersion value)
        {
            switch (value)
            {
                case ExchangeVersion.MicrosoftExchange2007:
                    return MigrationPlatformImport.Exchange2007;
                case ExchangeVersion.MicrosoftExchange2010:
                    return MigrationPlatformImport.Exchange2010;
                case ExchangeVersion.MicrosoftExchange2013:
                    return MigrationPlatformImport.Exchange2013;
                case ExchangeVersion.MicrosoftExchange2016:
                    return MigrationPlatformImport.Exchange2016;
                case ExchangeVersion.MicrosoftExchange2019:
                    return MigrationPlatformImport.Exchange2019;
                default:
                    return MigrationPlatformImport.Exchange2013;
            }
        }
        
        /// <summary>
        /// 2019 and any unlisted version share the generic SharePoint value.
        /// </summary>
        private static MigrationPlatformExport ToSharePointExportPlatform(SharePointVersion value)
        {
            switch (value)
            {
                case SharePointVersion.SharePoint2013:
                    return MigrationPlatformExport.SharePoint2013;
                case SharePointVersion.SharePoint2016:
                    return MigrationPlatformExport.SharePoint2016;
                case SharePointVersion.SharePoint2019:
                default:
                    return MigrationPlatformExport.SharePoint;
            }
        }
        
        /// <summary>
        /// The generic value and anything unlisted map to 2019, so 2019 survives a round trip
        /// through the generic SharePoint value.
        /// </summary>
        private static SharePointVersion GetSharePointVersionFromMigrationPlatform(MigrationPlatformExport value)
        {
            switch (value)
            {
                case MigrationPlatformExport.SharePoint2013:
                    return SharePointVersion.SharePoint2013;
                case MigrationPlatformExport.SharePoint2016:
                    return SharePointVersion.SharePoint2016;
                default:
                case MigrationPlatformExport.SharePoint:
                    return SharePointVersion.SharePoint2019;
            }
        }

        /// <summary>
        /// Null or empty input gives an empty sequence, never null.
        /// </summary>
        private static IEnumerable<string> SplitCommaList(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Enumerable.Empty<string>();
            }

            // When the resolved marker is absent, the whole value is returned as a single item
            // without splitting.
            if (!value.Contains(StringResolver.ResolveString(-755316499)))
            {
                return new List<string>() { value };
            }

            // No trimming and empty entries are kept: "a,,b " gives ["a","","b "].
            return value.Split(new[] { ',' });
        }

        /// <summary>
        /// The new() constraint lets each UserModel subtype reuse this copying; properties that
        /// only a subtype declares are left at their defaults for the caller to fill. Two names
        /// differ between sides: IdField becomes InternalId and Priority becomes IsPriority.
        /// </summary>
        private static TUserModel CreateUserModel<TUserModel>(DataAccess.Models.MigrationItem item) where TUserModel : UserModel, new()
        {
            var model = new TUserModel();
            model.Id = item.Id;
            model.InternalId = item.IdField;
            model.Name = item.Name;
            model.Notes = item.Notes;
            model.ArchivePath = item.ArchivePath;
            model.Calendar = item.Calendar;
            model.Contacts = item.Contacts;
            model.Description = item.Description;
            model.DocumentsPath = item.DocumentsPath;
            model.DocumentsDestinationPath = item.DocumentsDestinationPath;
            model.Drive = item.Drive;
            model.ExportName = item.ExportName;
            model.ExportType = item.ExportType;
            model.ImportName = item.ImportName;
            model.ImportType = item.ImportType;
            model.Mail = item.Mail;
            model.Migrate = item.Migrate;
            model.IsPriority = item.Priority;
            model.Password = item.Password;
            model.Sites = item.Sites;
            model.Tasks = item.Tasks;
            model.SendEmailOnComplete = item.SendEmailOnComplete;
            model.ObjectRef = item.ObjectRef;
            model.ImportObjectRef = item.ImportObjectRef;
            model.Channels = item.Channels;
            return model;
        }
    }
}
