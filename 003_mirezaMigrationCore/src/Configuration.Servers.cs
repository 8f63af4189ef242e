/*
 * Holds the migration configuration's server and account settings for each source and destination
 * platform, and looks up per-user entries from UserConfigurations. ExportDomain picks the
 * source-side address or domain property that matches MigrationPlatform. LocateUserFromUserId,
 * LocateUserFromObjectRef and LocateUserFromExportName build a lower-cased key dictionary (bjz,
 * bka, bkb) from UserConfigurations the first time each is called, then answer every later call
 * from it. LocateUserFromExportName also reads ExportDomain, so a name given as an email at the
 * export domain can match a user stored by bare name. Most of the remaining members are stored
 * values tagged with platform setting attributes and ReportingLayout entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using mireza.Common;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// Gives the source-side server address, domain or fixed label for the current
        /// MigrationPlatform, and LocateUserFromExportName compares email domains against it. The
        /// result is only as non-null as the property it returns.
        /// </summary>
        public string ExportDomain
        {
            get
            {
                // The first switch covers Google, Domino Notes and the GroupWise variants, and its
                // default branch tests for Exchange web-service platforms. Platforms matched here
                // never reach the second switch.
                switch (this.MigrationPlatform)
                {
                    // GoogleApps is handled here, while GoogleAppsV2 is handled in the second
                    // switch; both return GoogleExportDomain.
                    case MigrationPlatformExport.GoogleApps:
                        return this.GoogleExportDomain;
                    case MigrationPlatformExport.DominoNotes:
                        return this.NotesServerAddress;
                    case MigrationPlatformExport.GroupWise:
                    case MigrationPlatformExport.GroupWiseRest:
                    case MigrationPlatformExport.GroupWisePoa:
                    case MigrationPlatformExport.GroupWiseKabana:
                    case MigrationPlatformExport.GroupWiseKabanaPoa:
                        return this.GroupWiseServerAddress;
                    default:
                        // The Exchange WS test runs before the second switch, so a platform that
                        // both the helper accepts and the second switch lists gets
                        // ExchangeWsDomainNameExport.
                        if (PlatformVersionHelper.IsExchangeWSExportPlatform(this.MigrationPlatform))
                        {
                            return this.ExchangeWsDomainNameExport;
                        }
                        break;
                }
                // Only reached when the first switch hit its default branch and the platform did
                // not pass the Exchange WS test.
                switch (this.MigrationPlatform)
                {
                    case MigrationPlatformExport.Scalix:
                        return this.ScalixServerNames;
                    case MigrationPlatformExport.Imap2007:
                        return this.ImapServerAddress;
                    case MigrationPlatformExport.Zimbra:
                        // Zimbra prefers the configured domain and falls back to the server
                        // address when ZimbraDomain is null or "".
                        if(!string.IsNullOrEmpty(this.ZimbraDomain))
                        {
                            return this.ZimbraDomain;
                        }
                        return this.ZimbraServerAddress;
                    // The Office 365 variants have no server property here, so they return the
                    // enum member's description text taken from the MigrationPlatformExport type.
                    case MigrationPlatformExport.Office365:
                    case MigrationPlatformExport.Office365Imap2007:
                    case MigrationPlatformExport.Office365Imap2010:
                    case MigrationPlatformExport.Office365Imap2013:
                    case MigrationPlatformExport.Office365V2:
                        return EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), this.MigrationPlatform);
                    case MigrationPlatformExport.SharePointOnPremise2007:
                    case MigrationPlatformExport.SharePointOnPremise2010:
                    case MigrationPlatformExport.SharePointOnPremise2013:
                    case MigrationPlatformExport.SharePointOnPremise2016:
                      return this.SharePointOnPremiseDomainNameExport;
                    // EmailExportsDirectory, DynamicRest and FileSystem return fixed labels
                    // instead of configured values.
                    case MigrationPlatformExport.EmailExportsDirectory:
                        return "Email Export Files";
                    case MigrationPlatformExport.DynamicRest:
                        return "Dynamic App";
                    case MigrationPlatformExport.FileSystem:
                        return "File System";
                    case MigrationPlatformExport.GoogleAppsV2:
                        return this.GoogleExportDomain;
                    // Any platform not named in either switch gets the same label as
                    // EmailExportsDirectory.
                    default:
                        return "Email Export Files";
                }
            }
        }

        /// <summary>
        /// Always true. No setter exists, so callers can't switch import off through this property.
        /// </summary>
        public bool Import
        {
            get
            {
                // always import
                return true;
            }
        }
        /// <summary>
        /// Always true, in the same way as Import.
        /// </summary>
        public bool Export
        {
            get
            {
                return true;
            }
        }

        
        /// <summary>
        /// Finds the entry whose ImportName equals user exactly, case-sensitive, and whose
        /// ProcessUser flag is set, searching the list ResolveUserConfigurations returns. The first
        /// match in that list wins; null means no processing entry matched.
        /// </summary>
        public UserConfiguration LocateProcessingUser(string user)
        {
            // The search runs over the resolved list, not over UserConfigurations directly, and it
            // does not use the cached dictionaries the other lookups build.
            List<UserConfiguration> userConfigurations = ResolveUserConfigurations(this.UserConfigurations, true);
            foreach(UserConfiguration configuration in userConfigurations)
            {
                // user.Equals is called on the argument, so user must not be null. An entry with a
                // matching name but ProcessUser false is skipped, and the search continues to
                // later entries.
                if(user.Equals(configuration.ImportName) && configuration.ProcessUser)
                {
                    // A PublicFolder entry has its ObjectType changed to Group on the returned
                    // object before it is handed back, so callers of this method see Group for
                    // such entries.
                    if(configuration.ObjectType.Equals(UserType.PublicFolder))
                    {
                        configuration.ObjectType = UserType.Group;
                    }
                    return configuration;
                }
            }
            // Reached when no entry matches, including when the resolved list is empty.
            return null;
        }

        /// <summary>
        /// Looks up an entry by ImportName without regard to case. Example: "JSmith" finds the
        /// entry stored under "jsmith". A null userId returns null before the dictionary is
        /// touched.
        /// </summary>
        public UserConfiguration LocateUserFromUserId(string userId)
        {
            if (userId == null)
            {
                return null;
            }

            // bjz is built only on the first call that passes a non-null id. Later calls reuse it
            // and don't read UserConfigurations again, and the UserConfigurations setter shown
            // here only assigns the list.
            if(this.bjz == null)
            {
                bjz = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                // Entries are visited sorted by ImportName, so when two names differ only by case,
                // the one that sorts first claims the lower-cased key.
                foreach (UserConfiguration config in this.UserConfigurations.OrderBy(uc => uc.ImportName))
                {
                    // Entries with a null or empty ImportName are left out, so looking up ""
                    // returns null. The ContainsKey check keeps the first claimant instead of
                    // overwriting it.
                    if (!string.IsNullOrEmpty(config.ImportName) && !bjz.ContainsKey(config.ImportName.ToLowerInvariant()))
                    {
                        bjz[config.ImportName.ToLowerInvariant()] = config;
                    }
                }
            }

            // The id is lower-cased with the invariant culture, the same way the keys were built.
            if(bjz.ContainsKey(userId.ToLowerInvariant()))
            {
                return bjz[userId.ToLowerInvariant()];
            }

            return null;
        }

        /// <summary>
        /// Looks up an entry by any one of the ';'-separated references in its ObjectRef, without
        /// regard to case. When useEmailNamePart is true and the full value finds nothing, it
        /// retries with the name part of the reference.
        /// </summary>
        public UserConfiguration LocateUserFromObjectRef(string userObjectRef, bool useEmailNamePart = false)
        {
            if (userObjectRef == null)
            {
                return null;
            }

            // bka is filled once, on the first non-null call, in list order. The first entry to
            // claim a reference keeps it.
            if (this.bka == null)
            {
                bka = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                foreach (UserConfiguration config in this.UserConfigurations)
                {
                    if (!string.IsNullOrEmpty(config.ObjectRef))
                    {
                        var objectRefs = config.ObjectRef.Split(new[]{ ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach(var objectRef in objectRefs)
                        {
                            // A reference shared by two entries maps to whichever entry appears
                            // first in UserConfigurations.
                            if(!bka.ContainsKey(objectRef.ToLowerInvariant()))
                            {
                                bka.Add(objectRef.ToLowerInvariant(), config);
                            }
                        }
                    }
                }
            }

            // The argument is lower-cased once here, so the name part used by the fallback is also
            // taken from the lower-cased text.
            userObjectRef = userObjectRef.ToLowerInvariant();
            if (bka.ContainsKey(userObjectRef))
            {
                return bka[userObjectRef];
            }
            else if(useEmailNamePart)
            {
                // The fallback key comes from StringUtil.GetEmailNamePart, and is matched against
                // the same keys as the full reference, so it only hits an entry whose ObjectRef
                // holds that bare name as one of its pieces.
                var userObjectRefNamePart = StringUtil.GetEmailNamePart(userObjectRef);
                if(bka.ContainsKey(userObjectRefNamePart))
                {
                    return bka[userObjectRefNamePart];
                }
            }

            return null;
        }

        public UserConfiguration LocateUserFromExportName(string userExportName)
        {
            UserConfiguration config = LocateUserFromExportNameInternal(userExportName);
            // The domain fallback only runs after a miss, so an entry stored under the full email
            // address is preferred over one stored under the bare name.
            if (config == null)
            {
                // isEmail reports whether StringUtil recognised the value as an email; a non-email
                // never reaches the second lookup.
                var pe = StringUtil.GetEmailDomainPart(userExportName, out bool isEmail);
                // ExportDomain is evaluated here, so the domain comparison depends on
                // MigrationPlatform and on whichever property that platform maps to, and that
                // property must be non-null for the comparison to run.
                if(isEmail && this.ExportDomain.Equals(pe, StringComparison.OrdinalIgnoreCase))
                {
                    config = LocateUserFromExportNameInternal(StringUtil.GetEmailNamePart(userExportName));
                }
            }

            return config;
        }

        /// <summary>
        /// Dictionary lookup on ExportName, without regard to case, shared by both attempts in
        /// LocateUserFromExportName. A null name returns null.
        /// </summary>
        private UserConfiguration LocateUserFromExportNameInternal(string userExportName)
        {
            if (userExportName == null)
            {
                return null;
            }

            // bkb is built once, in list order, and skips entries with a null or empty ExportName.
            // On a case-insensitive duplicate the earlier entry is kept.
            if (bkb == null)
            {
                bkb = new Dictionary<string, UserConfiguration>(this.UserConfigurations.Count);
                foreach (UserConfiguration config in this.UserConfigurations)
                {
                    if (!string.IsNullOrEmpty(config.ExportName) && !bkb.ContainsKey(config.ExportName.ToLowerInvariant()))
                    {
                        bkb.Add(config.ExportName.ToLowerInvariant(), config);
                    }
                }
            }

            if (bkb.ContainsKey(userExportName.ToLowerInvariant()))
            {
                return bkb[userExportName.ToLowerInvariant()];
            }

            return null;
        }

        /// <summary>
        /// Read-only view of UseHybridDb; nothing else is consulted.
        /// </summary>
        public bool UsesNonLocalDb
        {
            get
            {
                return this.UseHybridDb;
            }
        }

        /// <summary>
        /// Plain storage in bkc, with no check on the value.
        /// </summary>
        public DateTime ExpiryDate
        {
            get { return bkc; }
            set { bkc = value; }
        }

        public string LicencedCompany
        {
            get { return bkd; }
            set { bkd = value; }
        }

        /// <summary>
        /// The getter returns the stored list itself, so callers that change it change this
        /// configuration's list. The three lookup dictionaries are built from this list the first
        /// time each lookup runs.
        /// </summary>
        public List<UserConfiguration> UserConfigurations
        {
            get { return bke; }
            set { bke = value; }
        }

        /// <summary>
        /// Separate list from UserConfigurations, and none of the lookups in this class search it.
        /// </summary>
        public List<UserConfiguration> NoneMigratingUserConfigurations
        {
            get { return bkf; }
            set { bkf = value; }
        }

        /// <summary>
        /// Stored as given; the list reference is shared with the caller.
        /// </summary>
        [GlobalSetting]
        public List<int> PowershellScriptIds
        {
            get { return bkg; }
            set { bkg = value; }
        }

        /// <summary>
        /// The ReportingLayout arguments are a label, a section name and a number. The numbers
        /// 76.1, 76.2, 76.3 and so on sit between Admin Email's 76 and Timeout's 77 in the same
        /// section.
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Migration Base URL 1.0", "Destination Platform Server Settings", 76.1f)]
        public string GmailBaseMailUrl
        {
            get { return bkh; }
            set { bkh = value; }
        }

        [GMailSetting]
        [ReportingLayout("Migration Base URL 2.0", "Destination Platform Server Settings", 76.2f)]
        public string GmailBaseMailUrl2
        {
            get
            {
                return bki;
            }

            set
            {
                bki = value;
            }
        }

        /// <summary>
        /// Marked Sanitize in its GMailSetting attribute; its accessors carry DebuggerStepThrough,
        /// so the debugger steps over them.
        /// </summary>
        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Admin Email", "Destination Platform Server Settings", 76)]
        public string GMailAdminName
        {
            [DebuggerStepThrough]
            get { return bkj; }
            [DebuggerStepThrough]
            set { bkj = value; }
        }

        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Test User Email", "Destination Platform Server Settings", 76.3f)]
        public string GMailTestName
        {
            [DebuggerStepThrough]
            get { return bkk; }
            [DebuggerStepThrough]
            set { bkk = value; }
        }

        [GMailSetting]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 75)]
        public string GMailDomain
        {
            [DebuggerStepThrough]
            get { return bkl; }
            [DebuggerStepThrough]
            set { bkl = value; }
        }

        [GMailSetting]
        [ReportingLayout("Import Google Certificate Path", "Destination Platform Server Settings", 76.4f)]
        public string ImportGoogleCertificatePath
        {
            get { return bkm; }
            set { bkm = value; }
        }

        /// <summary>
        /// Tagged as a GMail setting with Sanitize, and reported under the destination section like
        /// the other import-side Google values.
        /// </summary>
        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Google Service Account Email Address", "Destination Platform Server Settings", 76.5f)]
        public string ImportGoogleServiceAccountEmail
        {
            get { return bkn; }
            set { bkn = value; }
        }

        /// <summary>
        /// No ReportingLayout attribute, unlike most of its neighbours.
        /// </summary>
        [GMailSetting]
        public bool TraceGoogleLibrary
        {
            get { return bkr; }
            set { bkr = value; }
        }

        /// <summary>
        /// Values of -1 and above are stored as given. Anything below -1 is stored as int.MaxValue.
        /// Example: setting -5 stores 2147483647, while setting -1 stores -1.
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Timeout", "Destination Platform Server Settings", 77)]
        public int GMailTimeout
        {
            [DebuggerStepThrough]
            get { return bjn; }
            [DebuggerStepThrough]
            set
            {
                // The value > int.MaxValue part can never be true for an int, so only the value <
                // -1 part decides the branch.
                if (value > int.MaxValue || value < -1)
                {
                    bjn = int.MaxValue;
                }
                else
                {
                    bjn = value;
                }
            }

        }

        /// <summary>
        /// Plain stored int, with no range check, unlike GMailTimeout.
        /// </summary>
        [ReportingLayout("Maximum Batch Size", "Destination Platform Server Settings", 78)]
        [GMailSetting]
        public int GMailMaxBatchSize
        {
            [DebuggerStepThrough]
            get { return bko; }
            [DebuggerStepThrough]
            set { bko = value; }
        }

        [GMailSetting]
        [ReportingLayout("Maximum Batch Count", "Destination Platform Server Settings", 79)]
        public int GMailMaxBatchCount
        {
            [DebuggerStepThrough]
            get { return bkp; }
            [DebuggerStepThrough]
            set { bkp = value; }
        }

        [GMailSetting]
        [ReportingLayout("Retry Count", "Destination Platform Server Settings", 80)]
        public int GMailRetryCount
        {
            [DebuggerStepThrough]
            get { return bkq; }
            [DebuggerStepThrough]
            set { bkq = value; }
        }

        [GMailSetting]
        [ReportingLayout("Gzip Transfers", "Destination Platform Server Settings", 81)]
        public bool GMailUseGzip
        {
            [DebuggerStepThrough]
            get { return bks; }
            [DebuggerStepThrough]
            set { bks = value; }
        }

        /// <summary>
        /// The setter also sets HttpScheme, so the flag and the scheme are changed together
        /// whenever this property is assigned.
        /// </summary>
        [GMailSetting]
        public bool GMailUseSSL
        {
            [DebuggerStepThrough]
            get { return this.bjo; }

            set
            {
                // true gives HttpScheme "https" and false gives "http".
                if (value)
                {
                    this.HttpScheme = "https";
                }
                else
                {
                    this.HttpScheme = "http";
                }

                // The getter returns only this stored flag, so assigning HttpScheme directly
                // afterwards does not change what GMailUseSSL reports.
                this.bjo = value;
            }
        }

        [GMailSetting]
        [ReportingLayout("Modify Request", "Destination Platform Server Settings", 83)]
        public bool GMailRemoveExpect100
        {
            get { return bkt; }
            set { bkt = value; }
        }

        /// <summary>
        /// Source-side Google values are tagged GMailSetting, not GoogleExportSetting, and are
        /// reported under the source section.
        /// </summary>
        [GMailSetting]
        [ReportingLayout("Private Key Path", "Source Platform Server Settings", 100.1f)]
        public string ExportGoogleCertificatePath
        {
            get { return bku; }
            set { bku = value; }
        }

        [GMailSetting(Sanitize = true)]
        [ReportingLayout("Service Account Email Address", "Source Platform Server Settings", 100.2f)]
        public string ExportGoogleServiceAccountEmail
        {
            get { return bkv; }
            set { bkv = value; }
        }

        /// <summary>
        /// The Exchange source settings are tagged ExchangeSetting and reported under the source
        /// section. Server address, user name and test user carry Sanitize.
        /// </summary>
        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Exchange Server Address", "Source Platform Server Settings", 23)]
        public string ExchangeServerAddress
        {
            [DebuggerStepThrough]
            get { return bkw; }
            [DebuggerStepThrough]
            set { bkw = value; }
        }

        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Exchange Server Username", "Source Platform Server Settings", 24)]
        public string ExchangeUsername
        {
            [DebuggerStepThrough]
            get { return bkx; }
            [DebuggerStepThrough]
            set { bkx = value; }
        }

        /// <summary>
        /// Carries both Encrypt and Sanitize and has no ReportingLayout attribute, unlike the
        /// username above it.
        /// </summary>
        [ExchangeSetting(Encrypt = true, Sanitize = true)]
        public string ExchangePassword
        {
            [DebuggerStepThrough]
            get { return bky; }
            [DebuggerStepThrough]
            set { bky = value; }
        }

        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Exchange Test Username", "Source Platform Server Settings", 100.5f)]
        public string ExchangeTestUserName
        {
            get { return bkz; }
            set { bkz = value; }
        }

        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("ActiveDirectory Address", "Source Platform Server Settings", 18.6f)]
        public string ActiveDirectoryAddress
        {
            [DebuggerStepThrough]
            get { return bla; }
            [DebuggerStepThrough]
            set { bla = value; }
        }

        [ExchangeSetting]
        [ReportingLayout("Active Directory Base DN", "Source Platform Server Settings", 19)]
        public string ActiveDirectoryBaseDN
        {
            [DebuggerStepThrough]
            get { return blb; }
            [DebuggerStepThrough]
            set { blb = value; }
        }

        [ExchangeSetting]
        [ReportingLayout("Configuration DN", "Source Platform Server Settings", 21)]
        public string ConfigurationDN
        {
            [DebuggerStepThrough]
            get { return blc; }
            [DebuggerStepThrough]
            set { blc = value; }
        }

        [ExchangeSetting]
        [ReportingLayout("Organisation Name", "Source Platform Server Settings", 22)]
        public string OrganisationName
        {
            [DebuggerStepThrough]
            get { return bld; }
            [DebuggerStepThrough]
            set { bld = value; }
        }

        [ExchangeSetting]
        [ReportingLayout("Search Filter", "Source Platform Server Settings", 20)]
        public string ActiveDirectorySearchFilter
        {
            get { return ble; }
            set { ble = value; }
        }

        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Base URL", "Source Platform Server Settings", 25)]
        public string ExchangeBaseUrl
        {
            get { return blf; }
            set { blf = value; }
        }

        /// <summary>
        /// ConnectionProtocol and AuthenticationMethod are enum values from types defined outside
        /// this class, stored without checks.
        /// </summary>
        [ExchangeSetting]
        [ReportingLayout("Connection Protocol", "Source Platform Server Settings", 26)]
        public ConnectionProtocol ConnectionProtocol
        {
            get { return blg; }
            set { blg = value; }
        }

        [ReportingLayout("Authentication Method", "Source Platform Server Settings", 27)]
        [ExchangeSetting]
        public AuthenticationMethod AuthenticationMethod
        {
            get { return blh; }
            set { blh = value; }
        }

        /// <summary>
        /// Shares the number 27 with AuthenticationMethod in the same section.
        /// </summary>
        [ReportingLayout("Keep Alive", "Source Platform Server Settings", 27)]
        [ExchangeSetting]
        public bool ExchangeKeepAlive
        {
            get { return bli; }
            set { bli = value; }
        }

        /// <summary>
        /// No ReportingLayout attribute; plain stored flag.
        /// </summary>
        [ExchangeSetting]
        public bool ExchangeIncludePublicFoldersList
        {
            get { return blj; }
            set { blj = value; }
        }

        /// <summary>
        /// ScalixServerAddress is separate from ScalixServerNames. ExportDomain returns
        /// ScalixServerNames for the Scalix platform, not this address.
        /// </summary>
        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Server Address", "Source Platform Server Settings", 41)]
        public string ScalixServerAddress
        {
            get { return blk; }
            set { blk = value; }
        }

        [ScalixSetting]
        [ReportingLayout("Port", "Source Platform Server Settings", 44)]
        public int ScalixServerPort
        {
            get { return bll; }
            set { bll = value; }
        }

        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Admin User Name", "Source Platform Server Settings", 45)]
        public string ScalixUsername
        {
            get { return blm; }
            set { blm = value; }
        }

        /// <summary>
        /// Encrypt and Sanitize, with no ReportingLayout attribute, as with the other password
        /// properties here.
        /// </summary>
        [ScalixSetting(Encrypt = true, Sanitize = true)]
        public string ScalixPassword
        {
            get { return bln; }
            set { bln = value; }
        }

        /// <summary>
        /// This is the value ExportDomain returns when MigrationPlatform is Scalix.
        /// </summary>
        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Server Names", "Source Platform Server Settings", 42)]
        public string ScalixServerNames
        {
            get { return this.blo; }
            set { this.blo = value; }
        }

        [ReportingLayout("Connection Protocol", "Source Platform Server Settings", 43)]
        [ScalixSetting]
        public ConnectionProtocol ScalixConnectionProtocol
        {
            get { return blp; }
            set { blp = value; }
        }

        [ScalixSetting(Sanitize = true)]
        [ReportingLayout("Test Email Address", "Source Platform Server Settings", 46)]
        public string ScalixTestUsername
        {
            get { return blq; }
            set { blq = value; }
        }

        /// <summary>
        /// The trusted application name and key carry no ReportingLayout attribute and no Sanitize
        /// or Encrypt flag.
        /// </summary>
        [GroupWiseSetting]
        public string GroupWiseTrustedAppName
        {
            [DebuggerStepThrough]
            get { return blr; }
            [DebuggerStepThrough]
            set { blr = value; }
        }

        [GroupWiseSetting]
        public string GroupWiseTrustedAppKey
        {
            [DebuggerStepThrough]
            get { return bls; }
            [DebuggerStepThrough]
            set { bls = value; }
        }

        /// <summary>
        /// Port and server address both use the number 11 in the source section, and Admin Port
        /// uses 11.1.
        /// </summary>
        [ReportingLayout("Server Port", "Source Platform Server Settings", 11)]
        [GroupWiseSetting]
        public int GroupWiseServerPort
        {
            [DebuggerStepThrough]
            get { return blt; }
            [DebuggerStepThrough]
            set { blt = value; }
        }

        [ReportingLayout("Admin Port", "Source Platform Server Settings", 11.1f)]
        [GroupWiseSetting]
        public int GroupWiseAdminPort
        {
            [DebuggerStepThrough]
            get { return blu; }
            [DebuggerStepThrough]
            set { blu = value; }
        }

        /// <summary>
        /// This is the value ExportDomain returns for every GroupWise platform variant listed
        /// there.
        /// </summary>
        [ReportingLayout("Server Address", "Source Platform Server Settings", 11)]
        [GroupWiseSetting(Sanitize = true)]
        public string GroupWiseServerAddress
        {
            [DebuggerStepThrough]
            get { return blv; }
            [DebuggerStepThrough]
            set { blv = value; }
        }

        /// <summary>
        /// The only property here that also carries a System.ComponentModel Category attribute,
        /// naming the same section as its ReportingLayout.
        /// </summary>
        [ReportingLayout("Domain DN", "Source Platform Server Settings", 12)]
        [GroupWiseSetting]
        [Category("Source Platform Server Settings")]
        public string GroupWiseDomain
        {
            [DebuggerStepThrough]
            get { return blw; }
            [DebuggerStepThrough]
            set { blw = value; }
        }

        [ReportingLayout("Admin Domain Path", "Source Platform Server Settings", 20)]
        [GroupWiseSetting]
        public string GroupwiseAdminDomainPath
        {
            [DebuggerStepThrough]
            get { return blx; }
            [DebuggerStepThrough]
            set { blx = value; }
        }

        [ReportingLayout("Tree Name", "Source Platform Server Settings", 13)]
        [GroupWiseSetting]
        public string GroupWiseTreeName
        {
            [DebuggerStepThrough]
            get { return bly; }
            [DebuggerStepThrough]
            set { bly = value; }
        }

        [ReportingLayout("Admin Name", "Source Platform Server Settings", 14)]
        [GroupWiseSetting(Sanitize = true)]
        public string GroupwiseUserName
        {
            get { return blz; }
            set { blz = value; }
        }

        /// <summary>
        /// Unlike the Exchange, Scalix and Notes passwords, this one also has a ReportingLayout
        /// entry.
        /// </summary>
        [GroupWiseSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Password", "Source Platform Server Settings", 14.1f)]
        public string GroupwisePassword
        {
            get { return bma; }
            set { bma = value; }
        }

        [ReportingLayout("Use System Address Book", "Source Platform Server Settings", 21)]
        [GroupWiseSetting]
        public bool GroupWiseUsersFromSystemAddressBook
        {
            get { return bmb; }
            set { bmb = value; }
        }

        /// <summary>
        /// ExportDomain returns this address when MigrationPlatform is DominoNotes.
        /// </summary>
        [ReportingLayout("Server Address", "Source Platform Server Settings", 16)]
        [NotesSetting(Sanitize = true)]
        public string NotesServerAddress
        {
            get { return bmc; }
            set { bmc = value; }
        }

        [ReportingLayout("Id File Path", "Source Platform Server Settings", 17)]
        [NotesSetting]
        public string NotesIdPath
        {
            get { return bmd; }
            set { bmd = value; }
        }

        [ReportingLayout("Notes Admin Username", "Source Platform Server Settings", 18)]
        [NotesSetting(Sanitize = true)]
        public string NotesAdminUsername
        {
            get { return bme; }
            set { bme = value; }
        }

        /// <summary>
        /// Encrypt and Sanitize with no ReportingLayout attribute. The Windows user name and
        /// password below follow the same pattern.
        /// </summary>
        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesAdminPassword
        {
            get { return bmf; }
            set { bmf = value; }
        }

        [ReportingLayout("User Database", "Source Platform Server Settings", 19)]
        [NotesSetting]
        public string NotesUserDatabase
        {
            get { return bmg; }
            set { bmg = value; }
        }

        [ReportingLayout("User View", "Source Platform Server Settings", 20)]
        [NotesSetting]
        public string NotesUserView
        {
            get { return bmh; }
            set { bmh = value; }
        }

        [ReportingLayout("Resource Database", "Source Platform Server Settings", 21)]
        [NotesSetting]
        public string NotesResourceDatabase
        {
            get { return bmi; }
            set { bmi = value; }
        }

        /// <summary>
        /// Unlike the other Notes values, this holds a list, and the getter hands back the stored
        /// list itself.
        /// </summary>
        [ReportingLayout("Resource View", "Source Platform Server Settings", 22)]
        [NotesSetting]
        public List<string> NotesResourceViews
        {
            get { return bmj; }
            set { bmj = value; }
        }

        [ReportingLayout("Notes Import Name Field", "Source Platform Server Settings", 24)]
        [NotesSetting]
        public string NotesImportNameField
        {
            get { return bmk; }
            set { bmk = value; }
        }

        /// <summary>
        /// Both Windows credentials, user name as well as password, are marked Encrypt.
        /// </summary>
        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesWindowsUserName
        {
            get { return bml; }
            set { bml = value; }
        }

        [NotesSetting(Encrypt = true, Sanitize = true)]
        public string NotesWindowsPassword
        {
            get { return bmm; }
            set { bmm = value; }
        }

        /// <summary>
        /// The Google export settings use GoogleExportSetting and the numbers 74 to 75.1 in the
        /// source section.
        /// </summary>
        [ReportingLayout("Admin Email", "Source Platform Server Settings", 75)]
        [GoogleExportSetting(Sanitize = true)]
        public string GoogleExportAdminName
        {
            get { return bmn; }
            set { bmn = value; }
        }

        [GoogleExportSetting(Sanitize = true)]
        [ReportingLayout("Test User Email", "Source Platform Server Settings", 75.1f)]
        public string GoogleExportTestName
        {
            get { return bmo; }
            set { bmo = value; }
        }

        [GoogleExportSetting]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 74)]
        public string GoogleExportDomain
        {
            get { return bmp; }
            set { bmp = value; }
        }

        /// <summary>
        /// Assigning this sets GoogleExportHttpScheme to "https" or "http" before storing the flag,
        /// in the same way as GMailUseSSL does for HttpScheme. The getter returns only the stored
        /// flag.
        /// </summary>
        [GoogleExportSetting]
        public bool GoogleExportUseSSL
        {
            get { return this.bjm; }

            set
            {
                if (value)
                {
                    this.GoogleExportHttpScheme = "https";
                }
                else
                {
                    this.GoogleExportHttpScheme = "http";
                }

                this.bjm = value;
            }
        }

        /// <summary>
        /// Tagged ExchangeWsSetting with no ReportingLayout attribute; the O365Plan value is stored
        /// without checks.
        /// </summary>
        [ExchangeWsSetting]
        public O365Plan Office365PlanOption
        {
            get
            {
                return bmq;
            }

            set
            {
                bmq = value;
            }
        }
    }
}
