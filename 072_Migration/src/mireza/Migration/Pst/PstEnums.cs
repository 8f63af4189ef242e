namespace mireza.Migration.Pst
{
    /// <summary>
    ///   PST folder Types for possible pagination naming. 
    /// </summary>
    public enum PstFolderType
    {
        /// <summary>
        ///   Personal mail folder
        /// </summary>
        PersonalMail = 0,

        /// <summary>
        ///   Nested Personal mail folder
        /// </summary>
        PersonalMailSub,

        /// <summary>
        ///   Inbox folder
        /// </summary>
        InboxMail,

        /// <summary>
        ///   Nested Inbox folder
        /// </summary>
        InboxMailSub,

        /// <summary>
        ///   Sent folder
        /// </summary>
        SentItems,

        /// <summary>
        ///   Nested Sent folder
        /// </summary>
        SentItemsSub,

        /// <summary>
        ///   Root folder
        /// </summary>
        Root,

        /// <summary>
        ///   Unknown type folder
        /// </summary>
        Unknown,

        /// <summary>
        ///   Deleted Items folder folder
        /// </summary>
        DeletedItems,

        /// <summary>
        ///   Nested Deleted Items folder
        /// </summary>
        DeletedItemsSub,

        /// <summary>
        ///   Draft folder
        /// </summary>
        Draft,

        /// <summary>
        ///   Junk folder
        /// </summary>
        Junk,

        /// <summary>
        ///   RSS folder
        /// </summary>
        Rss
    }

    /// <summary>
    ///   Folder types for special folder name mapping.
    /// </summary>
    public enum PstSpecialFolderType
    {
        /// <summary>
        /// Represents the Inbox folder.
        /// </summary>
        Inbox = 0,

        /// <summary>
        /// Represents the Drafts folder.
        /// </summary>
        Drafts = 1,

        /// <summary>
        /// Represents the Sent folder.
        /// </summary>
        Sent = 2,

        /// <summary>
        /// Represents the Deleted Items folder.
        /// </summary>
        Deleted = 3,

        /// <summary>
        /// Represents the Junk folder.
        /// </summary>
        Junk = 4,

        /// <summary>
        /// Represents the RSS folder.
        /// </summary>
        Rss = 5,

        /// <summary>
        /// Represents the Calendar folder.
        /// </summary>
        Calendar = 6,

        /// <summary>
        /// Represents the Contacts folder.
        /// </summary>
        Contacts = 7,

        /// <summary>
        /// Represents the Tasks folder.
        /// </summary>
        Tasks = 8,
        
        /// <summary>
        /// Represents the Notes folder.
        /// </summary>
        Notes = 9
    }
}
