/*
 * Converts mail rules in both directions between the Exchange library's Rule type and the
 * migration's internal mail rule model, so that rules read from one mailbox can be rebuilt in
 * another. CreateInternalMailRule hands off to the three CreateInternalMailRule* helpers for
 * conditions, exceptions and actions, and CreateMailRule does the same in reverse with the
 * CreateMailRule* helpers. Every list of mailbox addresses passes through FormatMailboxesList.
 * That method can repair an invalid address from the user directory, and it rewrites domains
 * according to the configuration. Folder references pass through ConvertRuleFolderId, which uses
 * the shared folder dictionary to turn a source folder Id into a lower-case name, and a name back
 * into an Id. FoldersToDictionary builds a dictionary of that shape from a list of folders.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.ExchangeWS.MailRules
{
    /// <summary>
    /// Class MailRulesBuilder.
    /// This is used to convert the Exchange MailRules to internal definition
    /// This can then be used to migrate the mail rules cross platform (i.e. to Office 365 or Google etc).
    /// Implements the <see cref="mireza.Migration.ExchangeWS.MailRules.IMailRulesBuilder" />
    /// </summary>
    /// <seealso cref="mireza.Migration.ExchangeWS.MailRules.IMailRulesBuilder" />
    /// <remarks>Initializes a new instance of the <see cref="MailRulesBuilder"/> class.</remarks>
    public class MailRulesBuilder : IMailRulesBuilder
    {
        /// <summary>
        /// The utility configuration
        /// </summary>
        /// <summary>
        /// The owner identifier
        /// </summary>
        /// <summary>
        /// All mail folders
        /// </summary>
        /// <summary>
        /// All users
        /// </summary>
        private readonly Configuration _configuration;
        /// <summary>
        /// Owner of the rules being converted; it is only handed to each new InternalMailRule and
        /// written to the trace log.
        /// </summary>
        private readonly string _ownerId;
        /// <summary>
        /// Maps a folder Id to a lower-case folder name, the same shape FoldersToDictionary
        /// returns; ConvertRuleFolderId reads it in both directions. When it is null, every copy or
        /// move folder converts to an empty string and that action is dropped.
        /// </summary>
        private readonly Dictionary<string, string> _allMailFolders;
        /// <summary>
        /// User directory whose values are searched by display name to repair invalid addresses.
        /// When it is null, FormatMailboxesList returns an empty list, so all address conditions
        /// and all recipients are lost, even valid ones.
        /// </summary>
        private readonly IDictionary<string, UserGroupDetailed> _allUsers;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailRulesBuilder"/> class.
        /// </summary>
        public MailRulesBuilder()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailRulesBuilder"/> class.
        /// </summary>
        /// <param name="configuration">The utility configuration.</param>
        /// <param name="userId">The identifier.</param>
        /// <param name="allMailFolders">All mail folders.</param>
        /// <param name="allUsers">All users.</param>
        public MailRulesBuilder(Configuration configuration, string userId, Dictionary<string, string> allMailFolders, IDictionary<string, UserGroupDetailed> allUsers)
        {
            // Only the configuration is required. The other arguments may be null, and the methods
            // that read them then return empty results instead of throwing.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _ownerId = userId;
            _allMailFolders = allMailFolders;
            _allUsers = allUsers;
            _configuration = configuration;
        }
        /// <summary>
        /// One logger shared by all instances, used for trace, warning and error output.
        /// </summary>
        private static new NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates the internal mail rule.
        /// </summary>
        /// <param name="rule">The mail rule.</param>
        /// <returns><see cref="mireza.Migration.Core.InternalObjects.MailboxRules.InternalMailRule" />.</returns>
        public Core.InternalObjects.MailboxRules.InternalMailRule CreateInternalMailRule(Rule rule)
        {
            // Stays null if anything in the block below throws, so callers must check the result
            // for null.
            Core.InternalObjects.MailboxRules.InternalMailRule internalMailRule = null;

            try
            {
                // These locals exist only to feed the trace message; an exception from a null rule
                // is caught below.
                string ruleId = rule.Id;
                string displayName = rule.DisplayName;
                string ownerId = _ownerId;
                Logger.Trace("Converting Rule [RuleId: {0}][Name: {1}] to internal for User [{2}] ", ruleId, displayName, ownerId);

                // Conditions, exceptions and actions are converted inside the object initializer,
                // so an exception in any helper abandons the whole rule instead of returning a
                // partial one. An empty source name becomes "Internal Mail Rule", and the source
                // Id is carried across unchanged.
                internalMailRule = new Core.InternalObjects.MailboxRules.InternalMailRule(_configuration, _ownerId)
                {
                    Id = rule.Id,
                    DisplayName = string.IsNullOrEmpty(rule.DisplayName) ? "Internal Mail Rule" : rule.DisplayName,
                    Priority = rule.Priority,
                    IsEnabled = rule.IsEnabled,
                    IsNotSupported = rule.IsNotSupported,
                    IsInError = rule.IsInError,

                    Conditions = CreateInternalMailRuleConditions(rule.Conditions),
                    Exceptions = CreateInternalMailRuleExceptions(rule.Exceptions),
                    Actions = CreateInternalMailRuleActions(rule.Actions),
                    ExtraInfo = string.Empty
                };
            }
            catch (Exception ex)
            {
                // The error is logged with the current method and then swallowed; the null result
                // is the only sign of failure.
                Logger.Error(ex, Resources.ERROR_TRACE_TEMPLATE, System.Reflection.MethodBase.GetCurrentMethod());
            }

            // Either a fully built rule or null, never a half-filled one.
            return internalMailRule;
        }

        /// <summary>
        /// Creates the internal mail rule conditions.
        /// </summary>
        /// <param name="conditions">The mail rule conditions.</param>
        /// <returns><see cref="mireza.Migration.Core.InternalObjects.MailboxRules.MailRuleConditions" />.</returns>
        public Core.InternalObjects.MailboxRules.MailRuleConditions CreateInternalMailRuleConditions(RuleConditions conditions)
        {
            // A null input gives back an empty conditions object rather than null, so a converted
            // rule always has non-null Conditions.
            var InternalConditions = new Core.InternalObjects.MailboxRules.MailRuleConditions();
            if (conditions == null)
            {
                return InternalConditions;
            }

            // Each string list that is missing is replaced by an empty list. The reverse
            // conversion depends on this, because it enumerates most of these lists without
            // checking for null.
            InternalConditions.Categories = (conditions.Categories == null) ? new List<string>() : conditions.Categories;
            InternalConditions.ContainsBodyStrings = (conditions.ContainsBodyStrings == null) ? new List<string>() : conditions.ContainsBodyStrings;
            InternalConditions.ContainsHeaderStrings = (conditions.ContainsHeaderStrings == null) ? new List<string>() : conditions.ContainsHeaderStrings;
            InternalConditions.ContainsRecipientStrings = (conditions.ContainsRecipientStrings == null) ? new List<string>() : conditions.ContainsRecipientStrings;
            InternalConditions.ContainsSenderStrings = (conditions.ContainsSenderStrings == null) ? new List<string>() : conditions.ContainsSenderStrings;
            InternalConditions.ContainsSubjectOrBodyStrings = (conditions.ContainsSubjectOrBodyStrings == null) ? new List<string>() : conditions.ContainsSubjectOrBodyStrings;
            InternalConditions.ContainsSubjectStrings = (conditions.ContainsSubjectStrings == null) ? new List<string>() : conditions.ContainsSubjectStrings;
            // Casts between two enum types by their underlying number, so the internal enum must
            // keep the same numeric values as the library enum; the reverse methods cast back the
            // same way. The same rule applies to Importance and Sensitivity below.
            InternalConditions.FlaggedForAction = (global::mireza.Migration.Core.InternalObjects.MailboxRules.MailRuleFlaggedForAction)conditions.FlaggedForAction;
            // Address lists go through FormatMailboxesList, which can drop, repair or rewrite
            // entries, so the result may be shorter than the input. It always returns a non-null
            // list.
            InternalConditions.FromAddresses = FormatMailboxesList(conditions.FromAddresses);
            InternalConditions.FromConnectedAccounts = (conditions.FromConnectedAccounts == null) ? new List<string>() : conditions.FromConnectedAccounts;
            InternalConditions.HasAttachments = conditions.HasAttachments;
            InternalConditions.Importance = (global::mireza.Migration.Core.Importance)conditions.Importance;
            InternalConditions.IsApprovalRequest = conditions.IsApprovalRequest;
            InternalConditions.IsAutomaticForward = conditions.IsAutomaticForward;
            InternalConditions.IsAutomaticReply = conditions.IsAutomaticReply;
            InternalConditions.IsEncrypted = conditions.IsEncrypted;
            InternalConditions.IsMeetingRequest = conditions.IsMeetingRequest;
            InternalConditions.IsMeetingResponse = conditions.IsMeetingResponse;
            InternalConditions.IsNDR = conditions.IsNDR;
            InternalConditions.IsPermissionControlled = conditions.IsPermissionControlled;
            InternalConditions.IsReadReceipt = conditions.IsReadReceipt;
            InternalConditions.IsSigned = conditions.IsSigned;
            InternalConditions.IsVoiceMail = conditions.IsVoiceMail;
            InternalConditions.ItemClasses = (conditions.ItemClasses == null) ? new List<string>() : conditions.ItemClasses;
            InternalConditions.MessageClassifications = (conditions.MessageClassifications == null) ? new List<string>() : conditions.MessageClassifications;
            InternalConditions.NotSentToMe = conditions.NotSentToMe;
            InternalConditions.SentCcMe = conditions.SentCcMe;
            InternalConditions.SentOnlyToMe = conditions.SentOnlyToMe;
            InternalConditions.SentToAddresses = FormatMailboxesList(conditions.SentToAddresses);
            InternalConditions.SentToMe = conditions.SentToMe;
            InternalConditions.SentToOrCcMe = conditions.SentToOrCcMe;
            InternalConditions.Sensitivity = (global::mireza.Migration.Core.Sensitivity)conditions.Sensitivity;
            // A missing date range becomes a range built with its default constructor. The reverse
            // conversion treats a range whose start or end equals DateTimeUtility.EpochTime as
            // absent.
            InternalConditions.WithinDateRange = (conditions.WithinDateRange == null) ? new Core.InternalObjects.MailboxRules.MailRuleDateRange() : new Core.InternalObjects.MailboxRules.MailRuleDateRange(conditions.WithinDateRange.StartDate, conditions.WithinDateRange.EndDate);
            // A missing size range also becomes a default-constructed range. The reverse
            // conversion ignores a range whose minimum or maximum is int.MinValue.
            InternalConditions.WithinSizeRange = (conditions.WithinSizeRange == null) ? new Core.InternalObjects.MailboxRules.MailRuleSizeRange() : new Core.InternalObjects.MailboxRules.MailRuleSizeRange(conditions.WithinSizeRange.MinimumSize, conditions.WithinSizeRange.MaximumSize);

            return InternalConditions;
        }

        /// <summary>
        /// Creates the internal mail rule exceptions.
        /// </summary>
        /// <param name="exceptions">The exceptions.</param>
        /// <returns><see cref="mireza.Migration.Core.InternalObjects.MailboxRules.MailRuleExceptions" />.</returns>
        public Core.InternalObjects.MailboxRules.MailRuleExceptions CreateInternalMailRuleExceptions(RuleExceptions exceptions)
        {
            // Uses the same field-by-field mapping and null handling as
            // CreateInternalMailRuleConditions, applied to the exception predicates. A null input
            // gives an empty object, not null.
            var internalExceptions = new Core.InternalObjects.MailboxRules.MailRuleExceptions();

            if (exceptions == null)
            {
                return internalExceptions;
            }

            internalExceptions.Categories = (exceptions.Categories == null) ? new List<string>() : exceptions.Categories;
            internalExceptions.ContainsBodyStrings = (exceptions.ContainsBodyStrings == null) ? new List<string>() : exceptions.ContainsBodyStrings;
            internalExceptions.ContainsHeaderStrings = (exceptions.ContainsHeaderStrings == null) ? new List<string>() : exceptions.ContainsHeaderStrings;
            internalExceptions.ContainsRecipientStrings = (exceptions.ContainsRecipientStrings == null) ? new List<string>() : exceptions.ContainsRecipientStrings;
            internalExceptions.ContainsSenderStrings = (exceptions.ContainsSenderStrings == null) ? new List<string>() : exceptions.ContainsSenderStrings;
            internalExceptions.ContainsSubjectOrBodyStrings = (exceptions.ContainsSubjectOrBodyStrings == null) ? new List<string>() : exceptions.ContainsSubjectOrBodyStrings;
            internalExceptions.ContainsSubjectStrings = (exceptions.ContainsSubjectStrings == null) ? new List<string>() : exceptions.ContainsSubjectStrings;
            // Enum cast by number, so the two FlaggedForAction enums must keep the same values.
            internalExceptions.FlaggedForAction = (global::mireza.Migration.Core.InternalObjects.MailboxRules.MailRuleFlaggedForAction)exceptions.FlaggedForAction;
            // The same address pipeline as for conditions: invalid addresses may be resolved by
            // display name or dropped, and domains are rewritten.
            internalExceptions.FromAddresses = FormatMailboxesList(exceptions.FromAddresses);
            internalExceptions.FromConnectedAccounts = (exceptions.FromConnectedAccounts == null) ? new List<string>() : exceptions.FromConnectedAccounts;
            internalExceptions.HasAttachments = exceptions.HasAttachments;
            internalExceptions.Importance = (global::mireza.Migration.Core.Importance)exceptions.Importance;
            internalExceptions.IsApprovalRequest = exceptions.IsApprovalRequest;
            internalExceptions.IsAutomaticForward = exceptions.IsAutomaticForward;
            internalExceptions.IsAutomaticReply = exceptions.IsAutomaticReply;
            internalExceptions.IsEncrypted = exceptions.IsEncrypted;
            internalExceptions.IsMeetingRequest = exceptions.IsMeetingRequest;
            internalExceptions.IsMeetingResponse = exceptions.IsMeetingResponse;
            internalExceptions.IsNDR = exceptions.IsNDR;
            internalExceptions.IsPermissionControlled = exceptions.IsPermissionControlled;
            internalExceptions.IsReadReceipt = exceptions.IsReadReceipt;
            internalExceptions.IsSigned = exceptions.IsSigned;
            internalExceptions.IsVoiceMail = exceptions.IsVoiceMail;
            internalExceptions.ItemClasses = (exceptions.ItemClasses == null) ? new List<string>() : exceptions.ItemClasses;
            internalExceptions.MessageClassifications = (exceptions.MessageClassifications == null) ? new List<string>() : exceptions.MessageClassifications;
            internalExceptions.NotSentToMe = exceptions.NotSentToMe;
            internalExceptions.SentCcMe = exceptions.SentCcMe;
            internalExceptions.SentOnlyToMe = exceptions.SentOnlyToMe;
            internalExceptions.SentToAddresses = FormatMailboxesList(exceptions.SentToAddresses);
            internalExceptions.SentToMe = exceptions.SentToMe;
            internalExceptions.SentToOrCcMe = exceptions.SentToOrCcMe;
            internalExceptions.Sensitivity = (global::mireza.Migration.Core.Sensitivity)exceptions.Sensitivity;
            // The default-range rule from the conditions applies here too, and the reverse
            // conversion skips ranges that hold the sentinel values.
            internalExceptions.WithinDateRange = (exceptions.WithinDateRange == null) ? new Core.InternalObjects.MailboxRules.MailRuleDateRange() : new Core.InternalObjects.MailboxRules.MailRuleDateRange(exceptions.WithinDateRange.StartDate, exceptions.WithinDateRange.EndDate);
            internalExceptions.WithinSizeRange = (exceptions.WithinSizeRange == null) ? new Core.InternalObjects.MailboxRules.MailRuleSizeRange() : new Core.InternalObjects.MailboxRules.MailRuleSizeRange(exceptions.WithinSizeRange.MinimumSize, exceptions.WithinSizeRange.MaximumSize);

            return internalExceptions;
        }

        /// <summary>
        /// Creates the internal mail rule actions.
        /// </summary>
        /// <param name="actions">The mail rule actions.</param>
        /// <returns><see cref="mireza.Migration.Core.InternalObjects.MailboxRules.MailRuleActions" />.</returns>
        public Core.InternalObjects.MailboxRules.MailRuleActions CreateInternalMailRuleActions(RuleActions actions)
        {
            // A null input gives back an empty actions object, so a converted rule always has
            // non-null Actions.
            var internalActions = new Core.InternalObjects.MailboxRules.MailRuleActions();

            if (actions == null)
            {
                return internalActions;
            }

            internalActions.AssignCategories = (actions.AssignCategories == null) ? new List<string>() : actions.AssignCategories;
            // Only the folder Id is kept, translated into the lower-case source folder name. For
            // example, Id "id-7" mapped to "projects" stores "projects". An Id missing from the
            // dictionary stores an empty string, so the copy action disappears on the way back.
            internalActions.CopyToFolder = (actions.CopyToFolder == null) ? string.Empty : ConvertRuleFolderId(actions.CopyToFolder.Id, true);
            internalActions.Delete = actions.Delete;
            // Forwarding recipients go through the same address repair and domain rewriting as the
            // condition addresses.
            internalActions.ForwardAsAttachmentToRecipients = FormatMailboxesList(actions.ForwardAsAttachmentToRecipients);
            internalActions.ForwardToRecipients = FormatMailboxesList(actions.ForwardToRecipients); 
            // Enum cast by number; the reverse cast in CreateMailRuleActions relies on matching
            // values.
            internalActions.MarkImportance = (global::mireza.Migration.Core.Importance)actions.MarkImportance;
            internalActions.MarkAsRead = actions.MarkAsRead;
            // Stored as a folder name in the same way as CopyToFolder, so the target mailbox can
            // match it to its own folder Id.
            internalActions.MoveToFolder = (actions.MoveToFolder == null) ? string.Empty : ConvertRuleFolderId(actions.MoveToFolder.Id, true);
            internalActions.PermanentDelete = actions.PermanentDelete;
            internalActions.RedirectToRecipients = FormatMailboxesList(actions.RedirectToRecipients);
            internalActions.SendSMSAlertToRecipients = FormatMailboxesList(actions.SendSMSAlertToRecipients);
            // Keeps only the Id string of the reply template item; CreateMailRuleActions wraps it
            // back into an ItemId.
            internalActions.ServerReplyWithMessage = (actions.ServerReplyWithMessage == null) ? string.Empty : actions.ServerReplyWithMessage.Id;
            internalActions.StopProcessingRules = actions.StopProcessingRules;

            return internalActions;
        }

        /// <summary>
        /// Creates the mail rule.
        /// </summary>
        /// <param name="internalMailRule">The internal mail rule.</param>
        /// <returns><see cref="Independentsoft.Exchange.Rule" />.</returns>
        public Rule CreateMailRule(Core.InternalObjects.MailboxRules.InternalMailRule internalMailRule)
        {
            // Stays null if the conversion below throws.
            Rule rule = null;
            try
            {
                // A null internal rule throws here and leads to a null result through the catch
                // below.
                string ruleId = internalMailRule.Id;
                string displayName = internalMailRule.DisplayName;
                Logger.Trace("Converting InternalMailRule [RuleId: {0}][Name: {1}] to standard", ruleId, displayName);

                // The new rule is built without an Id. An empty internal name becomes "Internal
                // Mail Rule", the same default the forward conversion uses.
                rule = new Rule
                {
                    DisplayName = string.IsNullOrEmpty(internalMailRule.DisplayName) ? "Internal Mail Rule" : internalMailRule.DisplayName,
                    Priority = internalMailRule.Priority,
                    IsEnabled = internalMailRule.IsEnabled,
                    IsNotSupported = internalMailRule.IsNotSupported,
                    IsInError = internalMailRule.IsInError,

                    Conditions = CreateMailRuleConditions(internalMailRule.Conditions),
                    Exceptions = CreateMailRuleExceptions(internalMailRule.Exceptions),
                    Actions = CreateMailRuleActions(internalMailRule.Actions)
                };
            }
            catch (Exception ex)
            {
                // Logged and swallowed; callers see only the null return.
                Logger.Error(ex, Resources.ERROR_TRACE_TEMPLATE);
            }

            // Either a complete Rule or null.
            return rule;
        }

        /// <summary>
        /// Creates an EWS mail rule condition from an internal mail rule condition.
        /// </summary>
        /// <param name="internalConditions">The internal conditions.</param>
        /// <returns><see cref="Independentsoft.Exchange.RuleConditions" />.</returns>
        public RuleConditions CreateMailRuleConditions(Core.InternalObjects.MailboxRules.MailRuleConditions internalConditions)
        {
            // A null input gives back empty library conditions.
            var conditions = new RuleConditions();
            if (internalConditions == null)
            {
                return conditions;
            }

            // These loops enumerate without a null check, so they expect the non-null lists the
            // forward conversion produces. A null list throws NullReferenceException, and
            // CreateMailRule then returns null.
            foreach (string category in internalConditions.Categories)
            {
                conditions.Categories.Add(category);
            }

            foreach (string bodyString in internalConditions.ContainsBodyStrings)
            {
                conditions.ContainsBodyStrings.Add(bodyString);
            }

            foreach (string headerString in internalConditions.ContainsHeaderStrings)
            {
                conditions.ContainsHeaderStrings.Add(headerString);
            }

            foreach (string recipientString in internalConditions.ContainsRecipientStrings)
            {
                conditions.ContainsRecipientStrings.Add(recipientString);
            }

            foreach (string senderString in internalConditions.ContainsSenderStrings)
            {
                conditions.ContainsSenderStrings.Add(senderString);
            }

            foreach (string subjectOrBodyString in internalConditions.ContainsSubjectOrBodyStrings)
            {
                conditions.ContainsSubjectOrBodyStrings.Add(subjectOrBodyString);
            }

            foreach (string subjectString in internalConditions.ContainsSubjectStrings)
            {
                conditions.ContainsSubjectStrings.Add(subjectString);
            }

            // Casts back by number into the library enum, which mirrors the forward cast.
            conditions.FlaggedForAction = (global::Independentsoft.Exchange.FlaggedForAction)internalConditions.FlaggedForAction;

            // Each address string becomes a Mailbox with only EmailAddress set; display names are
            // not restored.
            foreach (string fromAddress in internalConditions.FromAddresses)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = fromAddress
                };
                conditions.FromAddresses.Add(mailbox);
            }

            // Of the condition lists, only connected accounts are guarded against null here.
            foreach (string connectedAccount in internalConditions.FromConnectedAccounts ?? new List<string>())
            {
                conditions.FromConnectedAccounts.Add(connectedAccount);
            }

            conditions.HasAttachments = internalConditions.HasAttachments;
            // Importance and Sensitivity below are cast back by number in the same way.
            conditions.Importance = (global::Independentsoft.Exchange.Importance)internalConditions.Importance;
            conditions.IsApprovalRequest = internalConditions.IsApprovalRequest;
            conditions.IsAutomaticForward = internalConditions.IsAutomaticForward;
            conditions.IsAutomaticReply = internalConditions.IsAutomaticReply;
            conditions.IsEncrypted = internalConditions.IsEncrypted;
            conditions.IsMeetingRequest = internalConditions.IsMeetingRequest;
            conditions.IsMeetingResponse = internalConditions.IsMeetingResponse;
            conditions.IsNDR = internalConditions.IsNDR;
            conditions.IsPermissionControlled = internalConditions.IsPermissionControlled;
            conditions.IsReadReceipt = internalConditions.IsReadReceipt;
            conditions.IsSigned = internalConditions.IsSigned;
            conditions.IsVoiceMail = internalConditions.IsVoiceMail;

            foreach (string itemClass in internalConditions.ItemClasses)
            {
                conditions.ItemClasses.Add(itemClass);
            }

            foreach (string classification in internalConditions.MessageClassifications)
            {
                conditions.MessageClassifications.Add(classification);
            }

            conditions.NotSentToMe = internalConditions.NotSentToMe;
            conditions.SentCcMe = internalConditions.SentCcMe;
            conditions.SentOnlyToMe = internalConditions.SentOnlyToMe;

            // Same Mailbox wrapping as for the from addresses.
            foreach (string sentToAddress in internalConditions.SentToAddresses)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = sentToAddress
                };
                conditions.SentToAddresses.Add(mailbox);
            }

            conditions.SentToMe = internalConditions.SentToMe;
            conditions.SentToOrCcMe = internalConditions.SentToOrCcMe;
            conditions.Sensitivity = (global::Independentsoft.Exchange.Sensitivity)internalConditions.Sensitivity;

            // The range is set only when both ends differ from DateTimeUtility.EpochTime. For
            // example, a range with a real start but an end equal to EpochTime leaves the
            // condition without a date range.
            if ((internalConditions.WithinDateRange != null) && (internalConditions.WithinDateRange.StartDate != DateTimeUtility.EpochTime && internalConditions.WithinDateRange.EndDate != DateTimeUtility.EpochTime))
            {
                conditions.WithinDateRange = new RulePredicateDateRange
                {
                    StartDate = internalConditions.WithinDateRange.StartDate,
                    EndDate = internalConditions.WithinDateRange.EndDate
                };
            }

            // The size range is set only when neither bound is int.MinValue, the sentinel for "no
            // size range".
            if ((internalConditions.WithinSizeRange != null) && (internalConditions.WithinSizeRange.MinimumSize != int.MinValue && internalConditions.WithinSizeRange.MaximumSize != int.MinValue))
            {
                conditions.WithinSizeRange = new RulePredicateSizeRange
                {
                    MinimumSize = internalConditions.WithinSizeRange.MinimumSize,
                    MaximumSize = internalConditions.WithinSizeRange.MaximumSize
                };
            }

            // Lists that were empty add nothing, and unset ranges are left at the library
            // defaults.
            return conditions;
        }

        /// <summary>
        /// Creates an EWS mail rule exception from an internal mail rule exception.
        /// </summary>
        /// <param name="internalExceptions">The internal exceptions.</param>
        /// <returns><see cref="Independentsoft.Exchange.RuleExceptions" />.</returns>
        public RuleExceptions CreateMailRuleExceptions(Core.InternalObjects.MailboxRules.MailRuleExceptions internalExceptions)
        {
            // Same mapping as CreateMailRuleConditions, applied to exceptions; a null input gives
            // back an empty object.
            var exceptions = new RuleExceptions();

            if (internalExceptions == null)
            {
                return exceptions;
            }

            // Expects non-null lists, as produced by CreateInternalMailRuleExceptions.
            foreach (string category in internalExceptions.Categories)
            {
                exceptions.Categories.Add(category);
            }

            foreach (string bodyString in internalExceptions.ContainsBodyStrings)
            {
                exceptions.ContainsBodyStrings.Add(bodyString);
            }

            foreach (string headerString in internalExceptions.ContainsHeaderStrings)
            {
                exceptions.ContainsHeaderStrings.Add(headerString);
            }

            foreach (string recipientString in internalExceptions.ContainsRecipientStrings)
            {
                exceptions.ContainsRecipientStrings.Add(recipientString);
            }

            foreach (string senderString in internalExceptions.ContainsSenderStrings)
            {
                exceptions.ContainsSenderStrings.Add(senderString);
            }

            foreach (string subjectOrBodyString in internalExceptions.ContainsSubjectOrBodyStrings)
            {
                exceptions.ContainsSubjectOrBodyStrings.Add(subjectOrBodyString);
            }

            foreach (string subjectString in internalExceptions.ContainsSubjectStrings)
            {
                exceptions.ContainsSubjectStrings.Add(subjectString);
            }

            // Enum cast by number.
            exceptions.FlaggedForAction = (global::Independentsoft.Exchange.FlaggedForAction)internalExceptions.FlaggedForAction;

            // Addresses become Mailbox objects that carry only the email address.
            foreach (string fromAddress in internalExceptions.FromAddresses)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = fromAddress
                };
                exceptions.FromAddresses.Add(mailbox);
            }

            // Only connected accounts are null-guarded among the exception lists.
            foreach (string connectedAccount in internalExceptions.FromConnectedAccounts ?? new List<string>())
            {
                exceptions.FromConnectedAccounts.Add(connectedAccount);
            }

            exceptions.HasAttachments = internalExceptions.HasAttachments;
            exceptions.Importance = (global::Independentsoft.Exchange.Importance)internalExceptions.Importance;
            exceptions.IsApprovalRequest = internalExceptions.IsApprovalRequest;
            exceptions.IsAutomaticForward = internalExceptions.IsAutomaticForward;
            exceptions.IsAutomaticReply = internalExceptions.IsAutomaticReply;
            exceptions.IsEncrypted = internalExceptions.IsEncrypted;
            exceptions.IsMeetingRequest = internalExceptions.IsMeetingRequest;
            exceptions.IsMeetingResponse = internalExceptions.IsMeetingResponse;
            exceptions.IsNDR = internalExceptions.IsNDR;
            exceptions.IsPermissionControlled = internalExceptions.IsPermissionControlled;
            exceptions.IsReadReceipt = internalExceptions.IsReadReceipt;
            exceptions.IsSigned = internalExceptions.IsSigned;
            exceptions.IsVoiceMail = internalExceptions.IsVoiceMail;

            foreach (string itemClass in internalExceptions.ItemClasses)
            {
                exceptions.ItemClasses.Add(itemClass);
            }

            foreach (string classification in internalExceptions.MessageClassifications)
            {
                exceptions.MessageClassifications.Add(classification);
            }

            exceptions.NotSentToMe = internalExceptions.NotSentToMe;
            exceptions.SentCcMe = internalExceptions.SentCcMe;
            exceptions.SentOnlyToMe = internalExceptions.SentOnlyToMe;

            foreach (string sentToAddress in internalExceptions.SentToAddresses)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = sentToAddress
                };
                exceptions.SentToAddresses.Add(mailbox);
            }

            exceptions.SentToMe = internalExceptions.SentToMe;
            exceptions.SentToOrCcMe = internalExceptions.SentToOrCcMe;
            exceptions.Sensitivity = (global::Independentsoft.Exchange.Sensitivity)internalExceptions.Sensitivity;

            // Skipped when either end equals the EpochTime sentinel.
            if ((internalExceptions.WithinDateRange != null) && (internalExceptions.WithinDateRange.StartDate != DateTimeUtility.EpochTime && internalExceptions.WithinDateRange.EndDate != DateTimeUtility.EpochTime))
            {
                exceptions.WithinDateRange = new RulePredicateDateRange
                {
                    StartDate = internalExceptions.WithinDateRange.StartDate,
                    EndDate = internalExceptions.WithinDateRange.EndDate
                };
            }

            // Skipped when either bound equals the int.MinValue sentinel.
            if ((internalExceptions.WithinSizeRange != null) && (internalExceptions.WithinSizeRange.MinimumSize != int.MinValue && internalExceptions.WithinSizeRange.MaximumSize != int.MinValue))
            {
                exceptions.WithinSizeRange = new RulePredicateSizeRange
                {
                    MinimumSize = internalExceptions.WithinSizeRange.MinimumSize,
                    MaximumSize = internalExceptions.WithinSizeRange.MaximumSize
                };
            }

            return exceptions;
        }

        /// <summary>
        /// Creates an EWS mail rule action from an internal mail rule action.
        /// </summary>
        /// <param name="internalActions">The internal actions.</param>
        /// <returns><see cref="Independentsoft.Exchange.RuleActions" />.</returns>
        public RuleActions CreateMailRuleActions(Core.InternalObjects.MailboxRules.MailRuleActions internalActions)
        {
            // A null input gives back empty library actions.
            var actions = new RuleActions();
            if (internalActions == null)
            {
                return actions;
            }

            // Expects a non-null list, as produced by the forward conversion.
            foreach (string category in internalActions.AssignCategories)
            {
                actions.AssignCategories.Add(category);
            }

            // The stored folder name is looked up by value in the folder dictionary. When nothing
            // matches, ConvertRuleFolderId returns an empty string and the copy action stays
            // unset.
            if (!string.IsNullOrEmpty(internalActions.CopyToFolder))
            {
                string copyToFolderId = ConvertRuleFolderId(internalActions.CopyToFolder, false);
                if (!string.IsNullOrEmpty(copyToFolderId))
                {
                    actions.CopyToFolder = new FolderId(copyToFolderId);
                }
            }

            actions.Delete = internalActions.Delete;
            // Each recipient string becomes a Mailbox with only EmailAddress set.
            foreach (string recipient in internalActions.ForwardAsAttachmentToRecipients)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = recipient
                };
                actions.ForwardAsAttachmentToRecipients.Add(mailbox);
            }

            foreach (string recipient in internalActions.ForwardToRecipients)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = recipient
                };
                actions.ForwardToRecipients.Add(mailbox);
            }

            // Cast back by number into the library Importance enum.
            actions.MarkImportance = (global::Independentsoft.Exchange.Importance)internalActions.MarkImportance;
            actions.MarkAsRead = internalActions.MarkAsRead;
            // Uses the same name-to-Id lookup as CopyToFolder; a name with no match leaves the
            // move action unset.
            if (!string.IsNullOrEmpty(internalActions.MoveToFolder))
            {
                string moveToFolderId = ConvertRuleFolderId(internalActions.MoveToFolder, false);
                if (!string.IsNullOrEmpty(moveToFolderId))
                {
                    actions.MoveToFolder = new FolderId(moveToFolderId);
                }
            }

            actions.PermanentDelete = internalActions.PermanentDelete;
            // Redirect and SMS alert recipients are wrapped the same way as the forward
            // recipients.
            foreach (string recipient in internalActions.RedirectToRecipients)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = recipient
                };
                actions.RedirectToRecipients.Add(mailbox);
            }

            foreach (string recipient in internalActions.SendSMSAlertToRecipients)
            {
                var mailbox = new Mailbox
                {
                    EmailAddress = recipient
                };
                actions.SendSMSAlertToRecipients.Add(mailbox);
            }

            // Set only when a reply template Id was kept by the forward conversion.
            if (!string.IsNullOrEmpty(internalActions.ServerReplyWithMessage))
            {
                actions.ServerReplyWithMessage = new ItemId(internalActions.ServerReplyWithMessage);
            }

            actions.StopProcessingRules = internalActions.StopProcessingRules;

            // Unmatched folders and empty lists leave the matching actions at their library
            // defaults.
            return actions;
        }

        /// <summary>
        /// Formats a list of mailboxes as email addresses.
        /// </summary>
        /// <param name="mailboxes">The mailboxes.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        private List<string> FormatMailboxesList(IList<Mailbox> mailboxes)
        {
            // Always returns this list, never null.
            var addresses = new List<string>();

            // Nothing to convert, or no directory available. Because of the directory check, valid
            // addresses are dropped as well when _allUsers is null.
            if (mailboxes == null || _allUsers == null || !mailboxes.Any())
            {
                return addresses;
            }

            foreach (Mailbox mailbox in mailboxes)
            {
                // The try is per mailbox, so a failure is logged and only that entry is skipped;
                // the rest of the list is kept.
                try
                {
                    string email = mailbox.EmailAddress;
                    var mailboxrName = mailbox.Name;

                    // Addresses that fail validation are not kept as they are. The method tries to
                    // resolve them through the mailbox's display name instead.
                    if (!StringUtil.IsValidEmail(email))
                    {
                        Logger.Trace("Invalid Email address:{0}, Name: {1} clippped off. Trying to resolve...", email, mailboxrName);
                        // Compares Mailbox.Name with each user's DisplayName, ignoring case under
                        // the invariant culture, and takes the first match. For example, "Sales
                        // Team" matches a user named "sales team", and that user's Email replaces
                        // the invalid address.
                        UserGroupDetailed member = _allUsers.Values.FirstOrDefault(x => string.Equals(mailbox.Name, x.DisplayName, System.StringComparison.InvariantCultureIgnoreCase));

                        if (member == null)
                        {
                            Logger.Warn(Resources.ACL_WARNING_INVALID_XEXAUTH_MEMBER, email);
                            // Unresolvable entries are logged as a warning and left out of the
                            // result.
                            continue;
                        }
                        else
                        {
                            // The directory's Email is used without being validated again.
                            email = member.Email;
                        }
                    }

                    // Keeps the address before replacement, for the trace message.
                    var original = email;
                    // Rewrites the address in place through the ref parameter, applying every
                    // domain replacement type from the configuration.
                    DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.All, _configuration, null);

                    Logger.Trace("Email:{0} replaced by {1}", original, email);

                    // Only addresses that are valid or resolved, and then domain-rewritten, reach
                    // the result.
                    addresses.Add(email);
                }
                catch(Exception ex)
                {
                    // The exception message is logged and the loop moves on to the next mailbox.
                    Logger.Error(ex, ex.Message);
                }
            }

            return addresses;
        }

        /// <summary>
        /// Converts the rule folder identifier.
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="isSourceId">if set to <c>true</c> [is source identifier].</param>
        /// <returns>System.String.</returns>
        private string ConvertRuleFolderId(string folderId, bool isSourceId)
        {
            // Stays empty when no match is found or when the lookup throws.
            var outputId = string.Empty;
            // With no folder map or no Id, every caller receives an empty string and drops the
            // folder action.
            if (_allMailFolders == null || string.IsNullOrEmpty(folderId))
            {
                return string.Empty;
            }

            try
            {
                // In the source direction the folder Id is a key and maps to the lower-case folder
                // name.
                if (isSourceId)
                {
                    // For example, "id-7" mapped to "projects" returns "projects". A missing key
                    // is only logged as a warning and yields an empty string.
                    if (_allMailFolders.ContainsKey(folderId))
                    {
                        outputId = _allMailFolders[folderId];
                    }
                    else
                    {
                        Logger.Warn(Resources.MAILRULE_FOLDER_NOT_FOUND, folderId);
                    }
                }
                else
                {
                    // In the target direction a folder name is matched against the dictionary
                    // values with a linear scan, ignoring case under the invariant culture.
                    foreach (KeyValuePair<string, string> item in _allMailFolders)
                    {
                        if (string.Equals(item.Value, folderId, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            outputId = item.Key;
                            // The first match in dictionary enumeration order wins, so two folders
                            // with the same name always resolve to one of the two Ids.
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged with the folder Id, and the empty result stands.
                Logger.Error(ex, Resources.MAILRULE_FOLDER_NOT_FOUND, folderId);
            }

            // Either the mapped name or Id, or an empty string.
            return outputId;
        }

        /// <summary>
        /// Folders to dictionary.
        /// </summary>
        /// <param name="mailFolders">The mail folders.</param>
        /// <returns>Dictionary&lt;System.String, System.String&gt;.</returns>
        public static Dictionary<string, string> FoldersToDictionary(List<ExchangeFolder> mailFolders)
        {
            // Always returned, never null.
            var folderIdTypes = new Dictionary<string, string>();
            // A null or empty list gives back an empty dictionary.
            if (mailFolders == null || !CollectionGuards.ListHasItems(mailFolders))
            {
                return folderIdTypes;
            }

            foreach (ExchangeFolder folder in mailFolders)
            {
                // Folders without an Id object are skipped, because they cannot be referenced by a
                // rule.
                if (folder.FolderId != null)
                {
                    var name = folder.Name;
                    if (string.IsNullOrEmpty(name))
                    {
                        // An unnamed folder falls back to its FolderType name, so well-known
                        // folders still get a value that can be matched.
                        name = folder.FolderType.ToString();
                    }
                    // Folders with an empty Id string are skipped as well.
                    if (!string.IsNullOrEmpty(folder.FolderId.Id))
                    {
                        // Names are lower-cased with the current culture, and ConvertRuleFolderId
                        // later compares them ignoring case. Add throws ArgumentException if two
                        // folders share an Id, and that exception is not caught here.
                        folderIdTypes.Add(folder.FolderId.Id, name.ToLower());
                    }
                }
            }

            // Maps Id to lower-case name, the shape the constructor expects for its allMailFolders
            // argument.
            return folderIdTypes;
        }
    }
}
