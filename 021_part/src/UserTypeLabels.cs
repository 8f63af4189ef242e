/*
 * Maps an account type to the singular noun the console shows for it, once for the import side and
 * once for the export side. A few types get different nouns on each side; for example,
 * GoogleGroups is a "Group" on import but a "Public Folder" on export. Types are matched by the
 * text of userType.ToString(), so any name that is not listed falls to "User". Only the group and
 * post-office types and BoxUsers depend on the platforms.
 */
using System;
using mireza.Migration.Core;

public static class UserTypeLabels
{
    public static string GetImportLabel(UserType userType, MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform)
    {
        // The console's own names of these account types: none is a UserType member of the engine,
        // so they are matched by name.
        switch (userType.ToString())
        {
            case "GroupWiseAccounts":
                return "User";
            case "UserGroups":
                return "Page";
            case "GroupWisePostOffices":
            case "GroupWisePublicFolders":
                // Only the GoogleApps import target gets "User Mailbox". Every other import target
                // gets "Mailbox".
                if (importPlatform.Equals(MigrationPlatformImport.GoogleApps)) return "User Mailbox";
                return "Mailbox";
            case "BoxUsers":
                // The Exchange WS test uses the import platform, but the SharePoint on-premise
                // test uses the export platform, so a SharePoint on-premise source also yields
                // "Mailbox".
                if (PlatformVersionHelper.IsExchangeWSImportPlatform(importPlatform) ||
                    Configuration.IsSharePointOnPremise(exportPlatform))
                    return "Mailbox";
                return "User";
            case "ExchangeEwsPostOffice":
                return "User Mailbox";
            case "GoogleGroups":
                return "Group";
            case "GoogleOus":
                return "Organisational Unit";
            case "ExchangePublicFolders":
                return "Public Folder";
            case "ExchangeMailboxToPersonalArchive":
                return "User Mailbox/Personal Archive";
            default:
                return "User";
        }
    }

    /// <summary>
    /// Takes no import platform. Here only BoxUsers depends on a platform, and both of its tests
    /// use the export platform.
    /// </summary>
    public static string GetExportLabel(UserType userType, MigrationPlatformExport exportPlatform)
    {
        // The console's own names of these account types: none is a UserType member of the engine,
        // so they are matched by name.
        switch (userType.ToString())
        {
            case "GroupWiseAccounts":
                return "User";
            case "UserGroups":
                return "Page";
            case "GoogleGroups":
            // Unlike the import side, GroupWisePostOffices maps to "Public Folder" here, and
            // GroupWisePublicFolders maps to "Mailbox" whatever the platform.
            case "GroupWisePostOffices":
            case "ExchangePublicFolders":
                return "Public Folder";
            case "GoogleOus":
                return "Organisational Unit";
            case "GroupWisePublicFolders":
                return "Mailbox";
            case "ExchangeEwsPostOffice":
                return "User Mailbox";
            case "BoxUsers":
                if (PlatformVersionHelper.IsExchangeWSExportPlatform(exportPlatform) ||
                    Configuration.IsSharePointOnPremise(exportPlatform))
                    return "Mailbox";
                return "User";
            case "ExchangeMailboxToPersonalArchive":
                return "User Mailbox/Personal Archive";
            default:
                return "User";
        }
    }
}
