/*
 * Lists item kinds numbered by position, from Mail at 0 to DocumentFolder at 27; inserting a
 * member shifts the number of every member after it.
 */
namespace mireza.Migration.Core
{
    public enum MessageType
    {
        /// <summary>
        /// Mail is the default value 0, and it is also the default resultType of SaveHistoryResult.
        /// </summary>
        Mail,
        Appointment,
        Contact,
        Group,
        Other,
        Folder,
        Task,
        Document,
        Note,
        GroupMember,
        ChatMessage,
        TeamPlan,
        MailRule,
        ChannelTab,
        PrivateChatRehydrationMessage,
        SiteMetadata,
        GoogleSpace,
        None,
        All,
        Aliases,
        Exported,
        LinksParser,
        ListField,
        OfficeGroupConversation,
        SpaceMembership,
        TeamDriveAcl,
        TeamDriveMember,
        // Document folders counted apart from mail folders in the statistics (059 domain statistics).
        DocumentFolder
    }
}
