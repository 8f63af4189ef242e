/*
 * Decides whether a SharePoint list is treated as a default library during export by comparing its
 * title, ignoring case, with a set of library names chosen from the export object type. Archive
 * sites, groups and Teams get the two-name set unless the user-and-v1 condition holds, user
 * exports get the one-name set, and every other type returns false. Before that, lists that pass
 * the managed metadata check return true with no title test. The configured export default library
 * name is added to whichever set was picked.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    public class DefaultOneDriveLibraryHelper
    {
        private static readonly Logger Log = LogManager.GetLogger("DefaultOneDriveLibraryHelper");
        /// <summary>
        /// These name sets are shared by every call and never modified; SetDefaultLibrary copies
        /// one before adding to it.
        /// </summary>
        private static readonly List<string> ListWireFrameDefaultOneDriveLibraryNamesV1 = new List<string> { "Documents" };
        private static readonly List<string> ListWireFrameDefaultOneDriveLibraryNamesV2 = new List<string> { "Documents", "MigrationFilesStore" };


        /// <summary>
        /// Defines if the library is default in OneDrive
        /// </summary>
        public static bool SetDefaultLibrary(InternalSharePointList list, Configuration configuration, UserConfiguration userConfiguration)
        {
            List<string> listDefaultOneDriveLibrayNames;
            var foundMatch = false;
            listDefaultOneDriveLibrayNames = null;

            // Archive sites, groups and Teams always receive a name set here, so they never reach
            // the managed metadata shortcut in the else branch.
            if (userConfiguration.ExportObjectType == mireza.Migration.Core.UserType.ArchiveSite
                || userConfiguration.ExportObjectType == mireza.Migration.Core.UserType.Group
                || userConfiguration.ExportObjectType == mireza.Migration.Core.UserType.MicrosoftTeam)
            {
                Log.Debug("Is Teams/Group Document Library: '{0}'", list.Title);

                if (userConfiguration.ObjectType == UserType.User
                    && configuration.MigrationPlatformImport.ToString() == "v1" /* the OneDrive v1 platform: no member of the engine's enum, so never set */)
                {
                    Log.Debug("OneDrive user with migration platform v1: '{0}'", list.Title);
                    listDefaultOneDriveLibrayNames = ListWireFrameDefaultOneDriveLibraryNamesV1;
                }
                else
                {
                    listDefaultOneDriveLibrayNames = ListWireFrameDefaultOneDriveLibraryNamesV2;
                }
            }
            else
            {
                // When all three conditions in UseManagedMetadataDefaultKeyForExport hold, true is
                // returned for any title, so such a list counts as default even if its name is in
                // no set.
                if (UseManagedMetadataDefaultKeyForExport(list, configuration, userConfiguration))
                {
                    Log.Debug("UseManagedMetadataDefaultKeyForExport: '{0}'", list.Title);
                    return true;
                }

                if (userConfiguration.ExportObjectType == UserType.User)
                {
                    Log.Debug("Is OneDrive User document Library: '{0}'", list.Title);
                    listDefaultOneDriveLibrayNames = ListWireFrameDefaultOneDriveLibraryNamesV1;
                }
                else
                {
                    Log.Debug("Document library in other site type: '{0}'", list.Title);
                }
            }

            // Other site types picked no set, so even a list whose title equals the configured
            // export library name is not treated as default.
            if (listDefaultOneDriveLibrayNames == null)
            {
                return false;
            }

            // The configured export library name is appended to a copy of the shared static list, so
            // it applies to this call only.
            listDefaultOneDriveLibrayNames = new List<string>(listDefaultOneDriveLibrayNames);
            if (!listDefaultOneDriveLibrayNames.Contains(configuration.SharePointDefaultDocumentLibraryNameExport))
            {
                listDefaultOneDriveLibrayNames.Add(configuration.SharePointDefaultDocumentLibraryNameExport);
            }
            foreach (var defaultLibrayName in listDefaultOneDriveLibrayNames)
            {
                Log.Debug("Is Wireframe Document Listary '{0}' == '{1}' and spot '{2}'", defaultLibrayName, list.Title, foundMatch);
                // Example: a list titled "documents" in a user export matches "Documents" from the
                // one-name set and yields true. The foundMatch test only keeps a second match from
                // logging again; the result stays true.
                if (defaultLibrayName.Equals(list.Title, StringComparison.InvariantCultureIgnoreCase) && !foundMatch)
                {
                    Log.Debug("Found default library setting: '{0}' ('{1}')", defaultLibrayName, list.Title);
                    foundMatch = true;
                }
            }

            return foundMatch;
        }


        /// <summary>
        /// Use default document library export key for this case:
        /// 1. Import migration platform is v1
        /// 2. Object type is a user
        /// 3. List base template is 700
        /// </summary>
        private static bool UseManagedMetadataDefaultKeyForExport(InternalSharePointList list, Configuration configuration, UserConfiguration userConfiguration)

        {
            // This makes the same platform check as the branch in SetDefaultLibrary, so both
            // depend on MigrationPlatformImport printing as "v1".
            return configuration.MigrationPlatformImport.ToString() == "v1" /* the OneDrive v1 platform: no member of the engine's enum, so never set */ &&
                   userConfiguration.ObjectType == UserType.User &&
                   list.BaseTemplate == 700;
        }

    }
}
