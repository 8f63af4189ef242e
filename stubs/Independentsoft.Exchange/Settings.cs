// Stand-in for Independentsoft.Exchange (EWS client): mailbox settings kept beside the mailbox's
// folders: out-of-office, delegates, user configurations, inbox rules, time zones, rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Independentsoft.Exchange
{
    public enum OutOfOfficeState { Disabled, Enabled, Scheduled }
    public enum ExternalAudience { None, Known, All }

    public class TimeDuration
    {
        public TimeDuration() { }
        public TimeDuration(DateTime startTime, DateTime endTime) { StartTime = startTime; EndTime = endTime; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class ReplyBody
    {
        public ReplyBody() { }
        public ReplyBody(string message) { Message = message; }
        public ReplyBody(string message, string language) { Message = message; Language = language; }
        public string Message { get; set; }
        public string Language { get; set; }
    }

    public class OutOfOffice
    {
        public OutOfOfficeState State { get; set; }
        public ExternalAudience ExternalAudience { get; set; } = ExternalAudience.None;
        public TimeDuration Duration { get; set; }
        public ReplyBody InternalReply { get; set; } = new ReplyBody();
        public ReplyBody ExternalReply { get; set; } = new ReplyBody();
    }

    public enum DelegateFolderPermissionLevel { None, Editor, Reviewer, Author, Custom }
    public enum MeetingRequestsDeliveryScope { DelegatesOnly, DelegatesAndMe, DelegatesAndSendInformationToMe, NoForward }

    public class DelegatePermissions
    {
        public DelegateFolderPermissionLevel CalendarFolderPermissionLevel { get; set; }
        public DelegateFolderPermissionLevel TasksFolderPermissionLevel { get; set; }
        public DelegateFolderPermissionLevel InboxFolderPermissionLevel { get; set; }
        public DelegateFolderPermissionLevel ContactsFolderPermissionLevel { get; set; }
        public DelegateFolderPermissionLevel NotesFolderPermissionLevel { get; set; }
        public DelegateFolderPermissionLevel JournalFolderPermissionLevel { get; set; }
    }

    public class DelegateUser
    {
        public DelegateUser() { }
        public DelegateUser(UserId userId) { UserId = userId; }
        public DelegateUser(string primarySmtpAddress) { UserId = new UserId(primarySmtpAddress); }
        public UserId UserId { get; set; }
        public DelegatePermissions Permissions { get; set; } = new DelegatePermissions();
        public bool ReceiveCopiesOfMeetingMessages { get; set; }
        public bool ViewPrivateItems { get; set; }
    }

    public enum UserConfigurationProperty { Id, Dictionary, XmlData, BinaryData, All }
    public enum UserConfigurationDictionaryObjectType { DateTime, Boolean, Byte, String, Integer32, UnsignedInteger32, Integer64, UnsignedInteger64, StringArray, ByteArray }

    public class UserConfigurationName
    {
        public UserConfigurationName() { }
        public UserConfigurationName(string name, FolderId folderId) { Name = name; FolderId = folderId; }
        public UserConfigurationName(string name, StandardFolder folder) { Name = name; FolderId = new StandardFolderId(folder); }
        public string Name { get; set; }
        public FolderId FolderId { get; set; }
    }

    public class UserConfigurationDictionaryObject
    {
        public UserConfigurationDictionaryObject() { }
        public UserConfigurationDictionaryObject(UserConfigurationDictionaryObjectType type, IList<string> values) { Type = type; Values = new List<string>(values ?? new List<string>()); }
        public UserConfigurationDictionaryObjectType Type { get; set; }
        public UserConfigurationDictionaryObjectType ObjectType { get => Type; set => Type = value; }
        public IList<string> Values { get; set; } = new List<string>();
    }

    public class UserConfigurationDictionaryKey : UserConfigurationDictionaryObject
    {
        public UserConfigurationDictionaryKey() { }
        public UserConfigurationDictionaryKey(UserConfigurationDictionaryObjectType type, IList<string> values) : base(type, values) { }
    }

    public class UserConfigurationDictionaryValue : UserConfigurationDictionaryObject
    {
        public UserConfigurationDictionaryValue() { }
        public UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType type, IList<string> values) : base(type, values) { }
    }

    public class UserConfigurationDictionaryEntry
    {
        public UserConfigurationDictionaryEntry() { }
        public UserConfigurationDictionaryEntry(UserConfigurationDictionaryKey key, UserConfigurationDictionaryValue value) { Key = key; Value = value; }
        public UserConfigurationDictionaryKey Key { get; set; }
        public UserConfigurationDictionaryValue Value { get; set; }
    }

    public class UserConfiguration
    {
        public UserConfiguration() { }
        public UserConfiguration(UserConfigurationName name) { Name = name; }
        public UserConfigurationName Name { get; set; }
        public ItemId ItemId { get; set; }
        public IList<UserConfigurationDictionaryEntry> Entries { get; set; } = new List<UserConfigurationDictionaryEntry>();
        public IList<UserConfigurationDictionaryEntry> Dictionary { get => Entries; set => Entries = value; }
        /// <summary>The XML data, base64-encoded.</summary>
        public string XmlData { get; set; }
        public byte[] BinaryData { get; set; }
    }

    public class RulePredicateDateRange
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class RulePredicateSizeRange
    {
        public int MinimumSize { get; set; }
        public int MaximumSize { get; set; }
    }

    public enum FlaggedForAction { Any, Call, DoNotForward, FollowUp, ForYourInformation, Forward, NoResponseNecessary, Read, Reply, ReplyToAll, Review }

    public class RulePredicates
    {
        public IList<string> Categories { get; set; } = new List<string>();
        public IList<string> ContainsBodyStrings { get; set; } = new List<string>();
        public IList<string> ContainsHeaderStrings { get; set; } = new List<string>();
        public IList<string> ContainsRecipientStrings { get; set; } = new List<string>();
        public IList<string> ContainsSenderStrings { get; set; } = new List<string>();
        public IList<string> ContainsSubjectOrBodyStrings { get; set; } = new List<string>();
        public IList<string> ContainsSubjectStrings { get; set; } = new List<string>();
        public FlaggedForAction FlaggedForAction { get; set; }
        public IList<Mailbox> FromAddresses { get; set; } = new List<Mailbox>();
        public IList<string> FromConnectedAccounts { get; set; } = new List<string>();
        public bool HasAttachments { get; set; }
        public Importance Importance { get; set; }
        public bool IsApprovalRequest { get; set; }
        public bool IsAutomaticForward { get; set; }
        public bool IsAutomaticReply { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsMeetingRequest { get; set; }
        public bool IsMeetingResponse { get; set; }
        public bool IsNDR { get; set; }
        public bool IsPermissionControlled { get; set; }
        public bool IsReadReceipt { get; set; }
        public bool IsSigned { get; set; }
        public bool IsVoiceMail { get; set; }
        public IList<string> ItemClasses { get; set; } = new List<string>();
        public IList<string> MessageClassifications { get; set; } = new List<string>();
        public bool NotSentToMe { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public bool SentCcMe { get; set; }
        public bool SentOnlyToMe { get; set; }
        public IList<Mailbox> SentToAddresses { get; set; } = new List<Mailbox>();
        public bool SentToMe { get; set; }
        public bool SentToOrCcMe { get; set; }
        public RulePredicateDateRange WithinDateRange { get; set; }
        public RulePredicateSizeRange WithinSizeRange { get; set; }
    }

    public class RuleConditions : RulePredicates { }
    public class RuleExceptions : RulePredicates { }

    public class RuleActions
    {
        public IList<string> AssignCategories { get; set; } = new List<string>();
        public FolderId CopyToFolder { get; set; }
        public bool Delete { get; set; }
        public IList<Mailbox> ForwardAsAttachmentToRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> ForwardToRecipients { get; set; } = new List<Mailbox>();
        public Importance MarkImportance { get; set; }
        public bool MarkAsRead { get; set; }
        public FolderId MoveToFolder { get; set; }
        public bool PermanentDelete { get; set; }
        public IList<Mailbox> RedirectToRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> SendSMSAlertToRecipients { get; set; } = new List<Mailbox>();
        public ItemId ServerReplyWithMessage { get; set; }
        public bool StopProcessingRules { get; set; }
    }

    public class Rule
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public int Priority { get; set; } = 1;
        public bool IsEnabled { get; set; } = true;
        public bool IsNotSupported { get; set; }
        public bool IsInError { get; set; }
        public RuleConditions Conditions { get; set; } = new RuleConditions();
        public RuleExceptions Exceptions { get; set; } = new RuleExceptions();
        public RuleActions Actions { get; set; } = new RuleActions();

        /// <summary>A hash of the rule's content, the same for two rules that do the same.</summary>
        public string GenerateHash()
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { DisplayName, Priority, IsEnabled, Conditions, Exceptions, Actions });
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(json))).Replace("-", "");
        }
    }

    /// <summary>A time zone named for Exchange 2007 requests.</summary>
    public class TimeZone
    {
        public TimeZone() { }
        /// <summary>Named by a standard zone of any enum that lists them by name.</summary>
        public TimeZone(Enum standardTimeZone) { Name = standardTimeZone?.ToString(); }
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    /// <summary>A time zone as the server describes it; built from the machine's zones.</summary>
    public class TimeZoneDefinition
    {
        public TimeZoneDefinition() { }
        public TimeZoneDefinition(string id, string name) { Id = id; Name = name; }
        public string Id { get; set; }
        public string Name { get; set; }
        public override string ToString() => Name ?? Id;
    }

    public enum RequestServerVersion
    {
        Exchange2007, Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010SP1, Exchange2010_SP2, Exchange2010SP2,
        Exchange2013, Exchange2013_SP1, Exchange2016, Exchange2019
    }

    public enum ConflictResolution { NeverOverwrite, AutoResolve, AlwaysOverwrite }
    public enum DeleteType { HardDelete, SoftDelete, MoveToDeletedItems }
    public enum SendMeetingInvitations { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendMeetingOption { SendToNone, SendOnlyToAll, SendOnlyToChanged, SendToAllAndSaveCopy, SendToChangedAndSaveCopy }
    public enum MessageDisposition { SaveOnly, SendOnly, SendAndSaveCopy }
    public enum ResolveNamesSearchScope { ActiveDirectory, ActiveDirectoryContacts, Contacts, ContactsActiveDirectory }

    /// <summary>Names of the HTTP headers a caller may set on requests.</summary>
    public static class Prefer
    {
        public const string XAnchorMailbox = "X-AnchorMailbox";
        public const string XPreferServerAffinity = "X-PreferServerAffinity";
    }
}
