/*
 * Rewrites e-mail and ACL addresses from source domains to target domains, using static caches
 * shared by all callers. The caches are a name/value CSV table read once, a map from each user's
 * export name to import name, and sets of known source domains and addresses. Each cache is filled
 * on first use under syncRoot from the configuration passed at that time. Later calls keep those
 * values until ClearCache empties every cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class DomainReplacer
	{
		static Dictionary<string, string> domainReplacementsTable;
		static Dictionary<string, string> userClonePairs;
        /// <summary>
        /// Both sets compare case-insensitively, so lookups ignore case.
        /// </summary>
        static HashSet<string> sourceDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> sourceEmailAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		static bool sourceAddressesLoaded = false;

        public static HashSet<string> SourceDomains { get => sourceDomains; set => sourceDomains = value; }
        public static HashSet<string> SourceEmailAddresses { get => sourceEmailAddresses; set => sourceEmailAddresses = value; }

        static readonly Logger logger = LogManager.GetLogger(StringDecoder.alt(-1720732605));
		static readonly object syncRoot = new object();

		public static void ClearCache()
		{
			lock (syncRoot)
			{
				domainReplacementsTable = null;
				userClonePairs = null;
				SourceDomains.Clear();
				SourceEmailAddresses.Clear();
				sourceAddressesLoaded = false;
			}
		}

		/// <summary>
		/// Returns null without caching when no file is configured. A parse failure leaves the
		/// table null, so the next call reads the file again; the error is rethrown as a new
		/// Exception carrying the original message.
		/// </summary>
		public static Dictionary<string, string> GetDomainReplacementsTable(Configuration configuration)
		{
			lock (syncRoot)
			{
				if (string.IsNullOrEmpty(configuration.DomainReplacementsFile))
				{
					return null;
				}
				if (domainReplacementsTable != null)
				{
					return domainReplacementsTable;
				}
				try
				{
					domainReplacementsTable = mireza.Common.CsvHelper.ParseNameValueFileDictionary(configuration.DomainReplacementsFile, true);
					logger.Debug((StringDecoder.alt(-1720732616)), domainReplacementsTable.Count, configuration.DomainReplacementsFile);
					return domainReplacementsTable;
				}
				catch (Exception ex)
				{
					throw new Exception((string.Format(StringDecoder.alt(-1720732463), ex.Message)));
				}
			}
		}

		/// <summary>
		/// Rules are tried in priority order, and the first that applies ends the call: ACL scope
		/// match, exact CSV match, exact configured match in CSV-only mode, then user-address
		/// cloning. Last comes suffix replacement with the configured pairs. The address is changed
		/// in place.
		/// </summary>
		public static void ReplaceDomainAddreses(ref string address, DomainReplacementType type, Configuration configuration, AclItem aclItem = null)
		{
			// Test-domain stripping runs before the per-type switch, so it applies even when
			// replacement is disabled for this item type.
			if (configuration.GoogleExportStripTestDomain)
			{
				if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration || configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
				{
					string originalAddress = address;
					if (GoogleAddressUtil.TryStripTestDomain(ref address))
					{
						logger.Debug(StringDecoder.alt(-1720732507), originalAddress, address);
					}
				}
			}

			// A type with no case here skips the enable check and is processed.
			switch (type)
			{
				case DomainReplacementType.Appointment:
					if (!configuration.DomainReplacementAppointment)
					{
						return;
					}
					break;
				case DomainReplacementType.Contact:
					if (!configuration.DomainReplacementContact)
					{
						return;
					}
					break;
				case DomainReplacementType.Email:
					if (!configuration.DomainReplacementEmail)
					{
						return;
					}
					break;
				case DomainReplacementType.Site:
					if (!configuration.DomainReplacementSite)
					{
						return;
					}
					break;
				case DomainReplacementType.Task:
					if (!configuration.DomainReplacementTask)
					{
						return;
					}
					break;
				case DomainReplacementType.User:
					if (!configuration.DomainReplacementUser)
					{
						return;
					}
					break;
			}

			LoadSourceAddressWhitelist(configuration);
			if (aclItem != null)
			{
				// The scope string is looked up in the CSV table. On an exact match the replaced
				// value supplies both the address and the ACL scope.
				string scopeString = aclItem.GetGlobalScopeString();
				if (scopeString != null && StringUtil.ReplaceExactMatch(GetDomainReplacementsTable(configuration), ref scopeString))
				{
					ApplyAclScope(scopeString, ref address, ref aclItem);
					return;
				}
			}

			if (StringUtil.ReplaceExactMatch(GetDomainReplacementsTable(configuration), ref address))
			{
				return;
			}

			// In CSV-only mode the configured pairs are used only for exact matches, and no suffix
			// replacement follows.
			if (configuration.DomainReplacementsFromCsvOnly)
			{
				StringUtil.ReplaceExactMatch(configuration.DomainReplacements, ref address);
				return;
			}

			bool replaceUserAddesesApplied = false;

			if (configuration.ReplaceDomainAddresses && address.IsValidEmail())
			{
				string domainPart = address.GetEmailDomainPart(out bool isValidDomain);
				// Cloning is tried only for valid e-mails whose domain is a known source domain or
				// which equal a user's export name.
				if ((isValidDomain && SourceDomains.Contains(domainPart))
					|| SourceEmailAddresses.Contains(address))
				{
					replaceUserAddesesApplied = StringUtil.ReplaceUserStrings(UserClonePairs(configuration), ref address);
				}
			}

			// WE Ignore DomainReplacements for user address if we've applied ReplaceUserStrings.
			if (domainReplacementsTable != null && domainReplacementsTable.Count > 0 && configuration.ReplaceDomainAddresses && address.IsValidEmail() && !replaceUserAddesesApplied && configuration.NonMatchedAddressReplacementBehaviour == NonMatchedAddressReplacementBehaviour.LeaveOriginal)
			{
				return;
			}

			// With LeaveOriginal, an address no earlier rule matched stays unchanged. An address
			// already rewritten by cloning also stops here.
			if (configuration.NonMatchedAddressReplacementBehaviour == NonMatchedAddressReplacementBehaviour.LeaveOriginal)
            {
				return;
            }

			// Otherwise suffix replacement runs, even on an address already rewritten by user
			// cloning.
			StringUtil.ReplaceEndStrings(configuration.DomainReplacements, ref address);
		}

		/// <summary>
		/// Example: a replaced value X:Y becomes address X, and Y is then examined. Two recognised
		/// Y values set that scope and turn off WithLink, a third sets only the scope, and any
		/// other Y keeps the default scope. Without a colon the whole value is the address and
		/// WithLink is turned off.
		/// </summary>
		static void ApplyAclScope(string original, ref string address, ref AclItem aclItem)
		{
			address = original;
			aclItem.Scope = StringDecoder.alt(-1720744223);
			int colonIndex = address.IndexOf(':');
			if (colonIndex != -1)
			{
				address = original.Substring(0, colonIndex);
				string groupScopeType = original.Substring(colonIndex + 1);
				if (StringDecoder.alt(-1720744337).Equals(groupScopeType) || StringDecoder.alt(-1720744223).Equals(groupScopeType))
				{
					aclItem.WithLink = false;
					aclItem.Scope = groupScopeType;
					return;
				}

				if (StringDecoder.alt(-1720744411).Equals(groupScopeType))
				{
					aclItem.Scope = groupScopeType;
					return;
				}
			}
			else
			{
				aclItem.WithLink = false;
			}
		}

		/// <summary>
		/// Runs once per cache lifetime. Domains come from the configured pair names, plus the
		/// export domain for Google or cloud-storage platforms; addresses come from user export
		/// names that are valid e-mails.
		/// </summary>
		static void LoadSourceAddressWhitelist(Configuration configuration)
		{
			lock (syncRoot)
			{
				if (!sourceAddressesLoaded)
				{
					SourceDomains.UnionWith(configuration.DomainReplacements.Where(o => !string.IsNullOrWhiteSpace(o.Name)).Select(t => t.Name));
					if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration || configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
					{
						SourceDomains.Add(configuration.GoogleExportDomain);
					}
					if (PlatformHelper.IsCloudStorageExport(configuration.MigrationPlatform))
					{
						SourceDomains.Add(configuration.ExportDomain);
					}
					foreach (var nameValue in configuration.UserConfigurations.Where(o => (o.ExportName.IsValidEmail())))
					{
						SourceEmailAddresses.Add(nameValue.ExportName);
					}
					sourceAddressesLoaded = true;
				}
			}
		}

		/// <summary>
		/// Maps export name to import name case-insensitively. Users with no export name or of type
		/// TeamDrive are skipped, and for a duplicate export name the first entry wins.
		/// </summary>
		static Dictionary<string, string> UserClonePairs(Configuration configuration)
		{
			lock (syncRoot)
			{
				if (userClonePairs != null)
				{
					return userClonePairs;
				}
				try
				{
					userClonePairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var userConfiguration in configuration.UserConfigurations)
					{
						if (userConfiguration.ExportName != null && userConfiguration.ExportObjectType != UserType.TeamDrive && !userClonePairs.ContainsKey(userConfiguration.ExportName))
						{
							userClonePairs.Add(userConfiguration.ExportName, userConfiguration.ImportName);
						}
					}
					return userClonePairs;
				}
				catch (Exception ex)
				{
					throw new Exception((string.Format(StringDecoder.alt(-1720731831), ex.Message)));
				}
			}
		}
	}
}
