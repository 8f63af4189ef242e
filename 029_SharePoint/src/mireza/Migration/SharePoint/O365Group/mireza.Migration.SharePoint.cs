/*
 * Looks up users in a dictionary of detailed user records in three ways: from a unique id to the
 * dictionary key, and from an email address to a unique id or to a display name. Each lookup
 * returns an empty string for a null or empty input, and throws SharePointExporterException when
 * the dictionary is null. The email lookups match either the Email or the UserPrincipalName field,
 * ignoring case. They can first rewrite the address's domain using the team domain replacement
 * from the configuration, so a source address can find a user stored under a target domain.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace mireza.Migration.SharePoint.O365Group
{
    public static class TeamsUserResolver
    {
        private static readonly Logger _logger = LogManager.GetLogger(StringTable.GetString(-1728311248));
        /// <summary>
        /// Returns the key of the first entry, in the dictionary's enumeration order, whose
        /// UniqueId equals id ignoring case. Entries with no Email are skipped even when their id
        /// matches, and when nothing matches the result is an empty string.
        /// </summary>
        public static string ResolveUserEmailByUniqueId(string id, IDictionary<string, UserGroupDetailed> allUsers)
        {
            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }

            if (allUsers == null)
            {
                throw new SharePointExporterException(StringTable.GetString(-1728257821));
            }

            string email = string.Empty;

            KeyValuePair<string, UserGroupDetailed> resultUser = allUsers.FirstOrDefault(u => !string.IsNullOrEmpty(u.Value.Email) && u.Value.UniqueId.Equals(id, StringComparison.InvariantCultureIgnoreCase));
            // When nothing matches, FirstOrDefault yields the default pair with a null key and a
            // null value, and this comparison detects that pair.
            if (!resultUser.Equals(default(KeyValuePair<string, UserGroupDetailed>)))
            {
                email = resultUser.Key;
            }

            return email;
        }

        public static string ResolveUserIdByEmail(Configuration configuration, string email, IDictionary<string, UserGroupDetailed> allUsers, bool replaceDomains)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            if (allUsers == null)
            {
                throw new SharePointExporterException(StringTable.GetString(-1728257821));
            }

            string uniqueId = string.Empty;

            string searchemail = email;
            // Only the local copy is rewritten, so the original email is still available for the
            // trace message below.
            if (replaceDomains)
            {
                DomainReplacer.ReplaceDomainAddreses(ref searchemail, DomainReplacementType.Team, configuration);
            }

            // Either field can match, so a user can be found by mail address or by sign-in name.
            // When several entries match, the first one in enumeration order wins.
            KeyValuePair<string, UserGroupDetailed> resultUser = allUsers.FirstOrDefault(u => (!string.IsNullOrEmpty(u.Value.Email) && u.Value.Email.Equals(searchemail, StringComparison.InvariantCultureIgnoreCase))
                                                                                || (!string.IsNullOrEmpty(u.Value.UserPrincipalName) && u.Value.UserPrincipalName.Equals(searchemail, StringComparison.InvariantCultureIgnoreCase)));
            if (!resultUser.Equals(default(KeyValuePair<string, string>)))
            {
                // With no match the pair's Value is null, so this check leaves uniqueId empty.
                if (!(resultUser.Value is null))
                    uniqueId = resultUser.Value.UniqueId;
            }
            _logger.Trace(string.Format(StringTable.GetString(-1728310824), uniqueId, email, replaceDomains, searchemail));
            return uniqueId;
        }

        /// <summary>
        /// Runs the same lookup as ResolveUserIdByEmail but returns DisplayName, and writes no
        /// trace message.
        /// </summary>
        public static string ResolveUserNameByEmail(Configuration configuration, string email, IDictionary<string, UserGroupDetailed> allUsers, bool replaceDomains)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            if (allUsers == null)
            {
                throw new SharePointExporterException(StringTable.GetString(-1728257821));
            }

            string Name = string.Empty;

            string searchemail = email;
            if (replaceDomains)
            {
                DomainReplacer.ReplaceDomainAddreses(ref searchemail, DomainReplacementType.Team, configuration);
            }

            KeyValuePair<string, UserGroupDetailed> resultUser = allUsers.FirstOrDefault(u => (!string.IsNullOrEmpty(u.Value.Email) && u.Value.Email.Equals(searchemail, StringComparison.InvariantCultureIgnoreCase))
                                                                                          || (!string.IsNullOrEmpty(u.Value.UserPrincipalName) && u.Value.UserPrincipalName.Equals(searchemail, StringComparison.InvariantCultureIgnoreCase)));
            if (!resultUser.Equals(default(KeyValuePair<string, string>)))
            {
                if (!(resultUser.Value is null))
                    Name = resultUser.Value.DisplayName;
            }
            return Name;
        }
    }
}
