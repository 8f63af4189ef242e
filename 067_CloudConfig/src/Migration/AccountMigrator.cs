/*
 * Static helpers used around a profile migration. They pick the migrator class for the installed
 * Outlook version, read the default account and the profile display names, and choose a profile
 * name that does not collide with existing ones. Profile data is read through the ProfMan Profiles
 * collection from ProfManLoader, and the default address through an RDO session from
 * RedemptionLoader.
 */
using System;
using System.Collections.Generic;

namespace CloudConfig.Migration
{
    using System.Linq;
    using CloudConfig.Common;
    using CloudConfig.Loaders;
    using CloudConfig.Loggers;

    public class AccountMigrator
    {
        private const int PR_DISPLAY_NAME = 0x3001001E;
        private const int OUTLOOK_2016_VERSION = 16;

        private static readonly CloudConfigLogger _logger = new CloudConfigLogger("AccountMigrator");

        public static event EventHandler OnUpdateStatus;

        /// <summary>
        /// Version 16 gets Outlook2016ProfileMigrator. Any other value, older or newer, gets
        /// OutlookProfileMigrator.
        /// </summary>
        public static IOutlookProfileMigrator GetProfileMigrator()
        {
            var version = CheckVersion.GetOutlookVersion();
            _logger.Debug("Outlook Version: " + version);
            return version != OUTLOOK_2016_VERSION
                ? (IOutlookProfileMigrator)new OutlookProfileMigrator(version)
                : new Outlook2016ProfileMigrator(version);
        }

        /// <summary>
        /// Opens a session just to read the current user's address, then logs off before returning
        /// it.
        /// </summary>
        public static string GetDefaultEmailAccount()
        {
            var session = RedemptionLoader.new_RDOSession();
            session.Logon();
            var result = session.CurrentUser.Address;
            session.Logoff();
            return result;
        }

        public static IList<string> GetListOfAccountsAndDefaultAccount(out string defaultAccount)
        {
            defaultAccount = string.Empty;

            var result = new List<string>();

            // Version 12 and below skip profile enumeration. The list then holds only the default
            // account address, which is also returned through the out parameter.
            if (CheckVersion.GetOutlookVersion() <= 12)
            {
                defaultAccount = GetDefaultEmailAccount();
                return new List<string>() { defaultAccount };
            }

            var profiles = ProfManLoader.new_Profiles();

            // The default profile's display name is read from its global section. If the value is
            // missing, defaultAccount stays empty.
            var value = profiles.DefaultProfile.GlobalProfSect[PR_DISPLAY_NAME];

            if (value != null)
            {
                defaultAccount = value.ToString();
                _logger.Debug("Default profile: " + defaultAccount);
            }

            // Profiles are indexed from 1 to Count. Profiles without a display name are left out
            // of the list.
            for (var i = 1; i <= profiles.Count; i++)
            {
                var displayName = profiles[i].GlobalProfSect[PR_DISPLAY_NAME];

                if (displayName == null) continue;

                var name = displayName.ToString();
                result.Add(name);
                _logger.Debug(i + " profile: " + name);
            }

            return result;
        }

        /// <summary>
        /// A number is appended only if the given name is already taken, using the smallest number
        /// from 1 upward that makes the name unique. For example, with profiles Outlook and
        /// Outlook1, the name Outlook becomes Outlook2. A name that is free comes back unchanged.
        /// </summary>
        public static string GetNewProfileName(string profileName)
        {
            var newProfileName = profileName;

            var profs = ProfManLoader.new_Profiles();

            var existingNames = new List<string>();

            var exist = false;

            for (var i = 1; i <= profs.Count; i++)
            {
                existingNames.Add(profs[i].Name);
                if (profs[i].Name == newProfileName)
                {
                    exist = true;
                }
            }

            var j = 1;
            while (exist)
            {
                var newName = newProfileName + j.ToString();
                if (existingNames.Contains(newName))
                {
                    j++;
                }
                else
                {
                    newProfileName = newName;
                    exist = false;
                }
            }

            return newProfileName;
        }
    }
}
