using mireza.Migration.Core;
using NLog;
using System;


using ChilkatResponse = Chilkat.Xml;


namespace mireza.Migration.Pst
{
    /// <summary>
    /// Enum containing PST folder types
    /// </summary>
    public enum PstFolderType
    {
        PersonalMail = 0,
        PersonalMailSub = 1,
        InboxMail = 2,
        InboxMailSub = 3,
        SentItems = 4,
        SentItemsSub = 5,
        Root = 6,
        Unknown = 7,
        DeletedItems = 8,
        DeletedItemsSub = 9,
        Draft = 10,
        Junk = 11,
        Rss = 12
    }

    /// <summary>
    /// Enum containing special folder types to look for in the PST
    /// </summary>
    public enum PstSpecialFolderType
    {
        Inbox,
        Drafts,
        Sent,
        Deleted,
        Junk,
        Rss,
        Calendar,
        Contacts,
        Tasks,
        Notes
    }
}
