/*
 * Rewrites an address according to the configuration in a fixed order, where several steps end the
 * work on a hit. The steps are: optional removal of a Google test domain, a per-type on/off
 * switch, the CSV table applied to an ACL's global scope and then to the address, the user map for
 * addresses in a source domain or listed as a source address, and finally end-string replacements.
 * Those end-string replacements apply the Google export domain to import domain pair, then the
 * configured DomainReplacements. The CSV table, user map and source sets are static caches built
 * lazily from the first configuration seen and guarded by _lock. Later configurations are ignored
 * until ClearCache resets them.
 */
using mireza.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public class DomainReplacer
    {
        private static readonly Logger _logger = LogManager.GetLogger("DomainReplacer");

        /// <summary>
        /// Parsed CSV table. It stays null when no replacements file is set, which the
        /// LeaveOriginal check in ReplaceDomainAddreses relies on.
        /// </summary>
        private static Dictionary<string, string> _replacementsTable = null;

        /// <summary>
        /// Maps export name to import name, case-insensitively, and is built once from
        /// UserConfigurations.
        /// </summary>
        private static Dictionary<string, string> _userMap = null;

        private static object _lock = new object();

        /// <summary>
        /// Source domains, matched case-insensitively and filled once by CacheSourceAddresses.
        /// </summary>
        private static HashSet<string> _sourceAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Whole source addresses, taken from user configurations whose export name is a valid
        /// email.
        /// </summary>
        private static HashSet<string> _sourceEmailAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set once the two sets are filled; ClearCache resets it so the next call rebuilds them.
        /// </summary>
        private static bool _cached = false;

        /// <summary>
        /// A set assigned here keeps its own comparer, so case handling then depends on how that
        /// set was created; ClearCache clears whichever set is current.
        /// </summary>
        public static HashSet<string> SourceDomains
        {
            get => _sourceAddresses;
            set => _sourceAddresses = value;
        }

        public static HashSet<string> SourceEmailAddresses
        {
            get => _sourceEmailAddresses;
            set => _sourceEmailAddresses = value;
        }

        /// <summary>
        /// Needed whenever the configuration changes, since every cache here is filled only once.
        /// </summary>
        public static void ClearCache()
        {
            lock (_lock)
            {
                _replacementsTable = null;
                _userMap = null;
                SourceDomains.Clear();
                SourceEmailAddresses.Clear();
                _cached = false;
            }
        }
        public static Dictionary<string, string> GetDomainReplacementsTable(Configuration configuration)
        {
            lock (_lock)
            {
                // Checked before the cache, so an unset file yields null even if a table was
                // cached earlier.
                if (String.IsNullOrEmpty(configuration.DomainReplacementsFile))
                {
                    return null;
                }
                if (_replacementsTable != null)
                {
                    return _replacementsTable;
                }
                try
                {
                    // Only the first successful parse is kept; a later configuration naming
                    // another file still gets this table.
                    _replacementsTable = CsvHelper.ParseNameValueFileDictionary(configuration.DomainReplacementsFile, true);
                    _logger.Debug($"Read {_replacementsTable.Count} replacements for from CSV {configuration.DomainReplacementsFile} ");
                    return _replacementsTable;
                }
                catch (Exception ex)
                {
                    // Only the message of the parse error is carried into the new exception.
                    throw new Exception($"Could not parse {nameof(configuration.DomainReplacementsFile)} because {ex.Message}");
                }

            }
        }

        /// <summary>
        /// Built once; later configurations are ignored until ClearCache.
        /// </summary>
        private static Dictionary<string, string> GetDomainUserReplacementsTable(Configuration configuration)
        {
            lock (_lock)
            {
                if (_userMap != null)
                {
                    return _userMap;
                }
                try
                {
                    _userMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    foreach (var item in configuration.UserConfigurations)
                    {
                        if (item.ExportName != null &&
                            item.ExportObjectType != UserType.TeamDrive &&
                            !_userMap.ContainsKey(item.ExportName))
                        {
                            _userMap.Add(item.ExportName, item.ImportName);
                        }
                    }

                    return _userMap;
                }
                catch (Exception ex)
                {
                    throw new Exception($"Could not initilaize {nameof(_userMap)}  because {ex.Message}");
                }

            }
        }

        /// <summary>
        /// Changes address in place and may change aclItem. It returns at the first decisive step,
        /// so later steps only see addresses the earlier ones left alone.
        /// </summary>
        public static void ReplaceDomainAddreses(ref String address, DomainReplacementType type, Configuration configuration, AclItem aclItem = null)
        {
            // We remove test domain before replacing also the srouce domains.
            // We do not need to work against the user visible email address.
            if (configuration.GoogleExportStripTestDomain)
            {
                if (configuration.MigrationPlatform == MigrationPlatformExport.Otd ||
                    configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
                {
                    var originalEmail = address;
                    if (GoogleAddressUtil.TryStripTestDomain(ref address))
                    {
                        _logger.Debug("Testdomain removed from " + originalEmail + " to " + address + " for Google Drive migration.");
                    }
                }
            }


            // Test-domain stripping above runs even when the replacement for this type is switched
            // off; types without a case here are always processed.
            switch (type)
            {
                case DomainReplacementType.Appointment:
                    if (!configuration.DomainReplacementAppointment) return;
                    break;
                case DomainReplacementType.Contact:
                    if (!configuration.DomainReplacementContact) return;
                    break;
                case DomainReplacementType.Email:
                    if (!configuration.DomainReplacementEmail) return;
                    break;
                case DomainReplacementType.Site:
                    if (!configuration.DomainReplacementSite) return;
                    break;
                case DomainReplacementType.Task:
                    if (!configuration.DomainReplacementTask) return;
                    break;
                case DomainReplacementType.User:
                    if (!configuration.DomainReplacementUser) return;
                    break;
                default:
                    break;
            }

            CacheSourceAddresses(configuration);

            // When the CSV table rewrites the ACL's global scope string, address and scope are
            // both taken from that result and nothing else is applied.
            if (aclItem != null)
            {
                string globalScope = aclItem.GetGlobalScopeString();
                if (globalScope != null && StringUtil.ReplaceStrings(GetDomainReplacementsTable(configuration), ref globalScope))
                {
                    ApplyScopeReplacement(globalScope, ref address, ref aclItem);
                    return;
                }
            }

            // A CSV hit on the address itself is final.
            if (StringUtil.ReplaceStrings(GetDomainReplacementsTable(configuration), ref address))
            {
                return;
            }

            if (configuration.DomainReplacementsFromCsvOnly)
            {
                return;
            }

            bool mappedByUsermap = false;

            // The user map is tried only for valid emails whose domain is a source domain or whose
            // full address is a known source address.
            if (configuration.ReplaceDomainAddresses && StringUtil.IsValidEmail(address))
            {
                var domain = StringUtil.GetEmailDomainPart(address, out bool isValid);
                if ((isValid && SourceDomains.Contains(domain)) || SourceEmailAddresses.Contains(address))
                {
                    mappedByUsermap = StringUtil.ReplaceUserStrings(GetDomainUserReplacementsTable(configuration), ref address);
                }
            }

            if (_replacementsTable != null && _replacementsTable.Count > 0 &&
                configuration.ReplaceDomainAddresses && StringUtil.IsValidEmail(address) && !mappedByUsermap
                && configuration.NonMatchedAddressReplacementBehaviour == NonMatchedAddressReplacementBehaviour.LeaveOriginal)
            {
                // CSV Has been used. Unmapped items are not transformed via .ImportDomain.
                return;
            }

            // Also reached after a user-map hit, so a mapped address still goes through these
            // end-string replacements; for Google exports the export domain to import domain pair
            // is applied first.
            if (configuration.MigrationPlatform == MigrationPlatformExport.Otd ||
                configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                StringUtil.ReplaceEndStrings(new List<NameValueStringPair>()
                {
                    new NameValueStringPair() { Name = configuration.GoogleExportDomain, Value = configuration.ImportDomain }
                }, ref address);
            }

            // The configured DomainReplacements are applied last, to whatever the earlier steps
            // produced.
            StringUtil.ReplaceEndStrings(configuration.DomainReplacements, ref address);
        }

        private static void ApplyScopeReplacement(string replacedScope, ref string address, ref AclItem aclItem)
        {
            address = replacedScope;
            // Default scope, kept unless the suffix names one of the recognized scopes.
            aclItem.Scope = "user";
            int separatorIndex = address.IndexOf(':');
            if (separatorIndex != -1)
            {
                address = replacedScope.Substring(0, separatorIndex);
                string scope = replacedScope.Substring(separatorIndex + 1);
                if ("SCOPE_A".Equals(scope) || "user".Equals(scope))
                {
                    aclItem.WithLink = false;
                    aclItem.Scope = scope;
                    return;
                }
                if ("SCOPE_B".Equals(scope))
                {
                    aclItem.Scope = scope;
                    return;
                }
            }
            else
            {
                aclItem.WithLink = false;
            }
        }

        /// <summary>
        /// Filled once from the first configuration. Source domains come from non-blank
        /// DomainReplacements names, plus GoogleExportDomain for Google exports. Source addresses
        /// come from export names that are valid emails.
        /// </summary>
        private static void CacheSourceAddresses(Configuration configuration)
        {
            lock (_lock)
            {
                if (!_cached)
                {
                    // UnionWith keeps any entries put into SourceDomains beforehand.
                    SourceDomains.UnionWith(configuration.DomainReplacements
                        .Where(i => !string.IsNullOrWhiteSpace(i.Name)).Select(i => i.Name));

                    if (configuration.MigrationPlatform == MigrationPlatformExport.Otd ||
                   configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
                    {
                        SourceDomains.Add(configuration.GoogleExportDomain);
                    }

                    foreach (var item in configuration.UserConfigurations.Where(t => StringUtil.IsValidEmail(t.ExportName)))
                    {
                        SourceEmailAddresses.Add(item.ExportName);
                    }
                    _cached = true;
                }
            }
        }
    }
}
