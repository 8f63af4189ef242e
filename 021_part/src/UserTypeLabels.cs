using System;
using mireza.Migration.Core;

public static class UserTypeLabels
{
    /// <summary>
    /// Maps each account type to the text shown for the import side; any type not listed falls back
    /// to "User".
    /// </summary>
    public static string GetImportLabel(UserType userType, MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform)
    {
        switch (userType)
        {
            case UserType.GroupWiseAccounts:
                return "User";
            case UserType.UserGroups:
                return "Page";
            case UserType.GroupWisePostOffices:
            case UserType.GroupWisePublicFolders:
                // Gmail is the only import platform that gets the longer "User Mailbox" text for
                // these two types.
                if (importPlatform.Equals(MigrationPlatformImport.Gmail)) return "User Mailbox";
                return "Mailbox";
            case UserType.BoxUsers:
                // Either an Exchange web services import target or an on-premise SharePoint export
                // source makes box users show as mailboxes.
                if (PlatformVersionHelper.IsExchangeWSImportPlatform(importPlatform) ||
                    Configuration.IsSharePointOnPremise(exportPlatform))
                    return "Mailbox";
                return "User";
            case UserType.ExchangeEwsPostOffice:
                return "User Mailbox";
            case UserType.GoogleGroups:
                return "Group";
            case UserType.GoogleOus:
                return "Organisational Unit";
            case UserType.ExchangePublicFolders:
                return "Public Folder";
            case UserType.ExchangeMailboxToPersonalArchive:
                return "User Mailbox/Personal Archive";
            default:
                return "User";
        }
    }

    /// <summary>
    /// Export labels differ from import labels for several types; for example GoogleGroups is
    /// "Group" on import but "Public Folder" here.
    /// </summary>
    public static string GetExportLabel(UserType userType, MigrationPlatformExport exportPlatform)
    {
        switch (userType)
        {
            case UserType.GroupWiseAccounts:
                return "User";
            case UserType.UserGroups:
                return "Page";
            // Google groups, GroupWise post offices and Exchange public folders all share one
            // label on the export side.
            case UserType.GoogleGroups:
            case UserType.GroupWisePostOffices:
            case UserType.ExchangePublicFolders:
                return "Public Folder";
            case UserType.GoogleOus:
                return "Organisational Unit";
            case UserType.GroupWisePublicFolders:
                return "Mailbox";
            case UserType.ExchangeEwsPostOffice:
                return "User Mailbox";
            case UserType.BoxUsers:
                if (PlatformVersionHelper.IsExchangeWSExportPlatform(exportPlatform) ||
                    Configuration.IsSharePointOnPremise(exportPlatform))
                    return "Mailbox";
                return "User";
            case UserType.ExchangeMailboxToPersonalArchive:
                return "User Mailbox/Personal Archive";
            default:
                return "User";
        }
    }
}
