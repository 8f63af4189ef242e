/*
 * Returns the folder name unchanged for every folder kind. The switch lists seven kinds, but each
 * case only breaks, so no kind alters the result.
 */
using System;

sealed class FolderNameMapper
{
    public static String MapFolderName(FolderKind folderKind, String folderName)
    {
        switch (folderKind)
        {
            case FolderKind.PersonalMail:
                break;
            case FolderKind.InboxMail:
                break;
            case FolderKind.CalendarMain:
                break;
            case FolderKind.Calendar:
                break;
            case FolderKind.Contacts:
                break;
            case FolderKind.SentItems:
                break;
            case FolderKind.DeletedItems:
                break;
        }

        return folderName;
    }
}
