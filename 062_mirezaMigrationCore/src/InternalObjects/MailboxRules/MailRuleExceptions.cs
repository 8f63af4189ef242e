/*
 * Holds the exception conditions of a mailbox rule as plain settable values: seventeen boolean
 * flags, twelve string lists, three values that start at None, and two optional ranges (date and
 * size). A new object has every flag false, every list empty, both ranges null and the three None
 * values at None, which describes a rule with no exceptions set. Each property reads or writes its
 * backing field directly, with no validation or copying. ToString reads every property in a fixed
 * order and folds them into one delimited line. It sorts each list case-insensitively first, so
 * two objects whose lists hold the same items in a different order give the same text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mireza.Migration.Core.InternalObjects.MailboxRules
{
    /// <summary>
    /// Equals is not overridden here, so two instances compare by reference. The text from ToString
    /// is the only value-based view of the settings this type offers.
    /// </summary>
    public class MailRuleExceptions
    {
        /// <summary>
        /// Every flag defaults to false. ToString writes an untouched flag as False, so it still
        /// takes its place in the text.
        /// </summary>
        private bool hasAttachmentsValue = false;

        private bool isApprovalRequestValue = false;

        private bool isAutomaticForwardValue = false;

        private bool isAutomaticReplyValue = false;

        private bool isEncryptedValue = false;

        private bool isMeetingRequestValue = false;

        private bool isMeetingResponseValue = false;

        private bool isNDRValue = false;

        private bool isPermissionControlledValue = false;

        private bool isReadReceiptValue = false;

        private bool isSignedValue = false;

        private bool isVoiceMailValue = false;

        private bool notSentToMeValue = false;

        private bool sentCcMeValue = false;

        private bool sentOnlyToMeValue = false;

        private bool sentToMeValue = false;

        private bool sentToOrCcMeValue = false;

        /// <summary>
        /// Null means no date range. ToString writes empty ticks for it rather than failing, and
        /// the size range below is handled the same way.
        /// </summary>
        private MailRuleDateRange withinDateRangeValue = null;

        private MailRuleSizeRange withinSizeRangeValue = null;

        /// <summary>
        /// Each list starts as an empty List, so ToString can sort and join it without a null
        /// check. If a setter is given null, ToString throws, because OrderBy rejects a null
        /// source.
        /// </summary>
        private IList<string> categoriesValue = new List<string>();

        private IList<string> containsBodyStringsValue = new List<string>();

        private IList<string> containsHeaderStringsValue = new List<string>();

        private IList<string> containsRecipientStringsValue = new List<string>();

        private IList<string> containsSenderStringsValue = new List<string>();

        private IList<string> containsSubjectOrBodyStringsValue = new List<string>();

        private IList<string> containsSubjectStringsValue = new List<string>();

        /// <summary>
        /// FlaggedForAction, Importance and Sensitivity all start at None. ToString formats each
        /// through its own ToString, so each one's text depends on the value held.
        /// </summary>
        private MailRuleFlaggedForAction flaggedForActionValue = MailRuleFlaggedForAction.None;

        private IList<string> fromAddressesValue = new List<string>();

        private IList<string> fromConnectedAccountsValue = new List<string>();

        private Importance importanceValue = mireza.Migration.Core.Importance.None;

        private IList<string> itemClassesValue = new List<string>();

        private IList<string> messageClassificationsValue = new List<string>();

        private IList<string> sentToAddressesValue = new List<string>();

        private Sensitivity sensitivityValue = mireza.Migration.Core.Sensitivity.None;

        /// <summary>
        /// Nothing is set up beyond the field initializers above.
        /// </summary>
        public MailRuleExceptions()
        {
        }

        /// <summary>
        /// Like every list property here, the getter hands out the stored list itself, so adding to
        /// the returned list changes this object. The setter keeps the caller's list instance
        /// instead of copying it, so later changes to that list show through here too.
        /// </summary>
        public IList<string> Categories
        {
            get
            {
                return this.categoriesValue;
            }
            set
            {
                this.categoriesValue = value;
            }
        }

        public IList<string> ContainsBodyStrings
        {
            get
            {
                return this.containsBodyStringsValue;
            }
            set
            {
                this.containsBodyStringsValue = value;
            }
        }

        public IList<string> ContainsHeaderStrings
        {
            get
            {
                return this.containsHeaderStringsValue;
            }
            set
            {
                this.containsHeaderStringsValue = value;
            }
        }

        public IList<string> ContainsRecipientStrings
        {
            get
            {
                return this.containsRecipientStringsValue;
            }
            set
            {
                this.containsRecipientStringsValue = value;
            }
        }

        public IList<string> ContainsSenderStrings
        {
            get
            {
                return this.containsSenderStringsValue;
            }
            set
            {
                this.containsSenderStringsValue = value;
            }
        }

        public IList<string> ContainsSubjectOrBodyStrings
        {
            get
            {
                return this.containsSubjectOrBodyStringsValue;
            }
            set
            {
                this.containsSubjectOrBodyStringsValue = value;
            }
        }

        public IList<string> ContainsSubjectStrings
        {
            get
            {
                return this.containsSubjectStringsValue;
            }
            set
            {
                this.containsSubjectStringsValue = value;
            }
        }

        public MailRuleFlaggedForAction FlaggedForAction
        {
            get
            {
                return this.flaggedForActionValue;
            }
            set
            {
                this.flaggedForActionValue = value;
            }
        }

        public IList<string> FromAddresses
        {
            get
            {
                return this.fromAddressesValue;
            }
            set
            {
                this.fromAddressesValue = value;
            }
        }

        public IList<string> FromConnectedAccounts
        {
            get
            {
                return this.fromConnectedAccountsValue;
            }
            set
            {
                this.fromConnectedAccountsValue = value;
            }
        }

        public bool HasAttachments
        {
            get
            {
                return this.hasAttachmentsValue;
            }
            set
            {
                this.hasAttachmentsValue = value;
            }
        }

        /// <summary>
        /// Importance and Sensitivity default to the None member of their own types, set with fully
        /// qualified names in the field initializers.
        /// </summary>
        public Importance Importance
        {
            get
            {
                return this.importanceValue;
            }
            set
            {
                this.importanceValue = value;
            }
        }

        public bool IsApprovalRequest
        {
            get
            {
                return this.isApprovalRequestValue;
            }
            set
            {
                this.isApprovalRequestValue = value;
            }
        }

        public bool IsAutomaticForward
        {
            get
            {
                return this.isAutomaticForwardValue;
            }
            set
            {
                this.isAutomaticForwardValue = value;
            }
        }

        public bool IsAutomaticReply
        {
            get
            {
                return this.isAutomaticReplyValue;
            }
            set
            {
                this.isAutomaticReplyValue = value;
            }
        }

        public bool IsEncrypted
        {
            get
            {
                return this.isEncryptedValue;
            }
            set
            {
                this.isEncryptedValue = value;
            }
        }

        public bool IsMeetingRequest
        {
            get
            {
                return this.isMeetingRequestValue;
            }
            set
            {
                this.isMeetingRequestValue = value;
            }
        }

        public bool IsMeetingResponse
        {
            get
            {
                return this.isMeetingResponseValue;
            }
            set
            {
                this.isMeetingResponseValue = value;
            }
        }

        public bool IsNDR
        {
            get
            {
                return this.isNDRValue;
            }
            set
            {
                this.isNDRValue = value;
            }
        }

        public bool IsPermissionControlled
        {
            get
            {
                return this.isPermissionControlledValue;
            }
            set
            {
                this.isPermissionControlledValue = value;
            }
        }

        public bool IsReadReceipt
        {
            get
            {
                return this.isReadReceiptValue;
            }
            set
            {
                this.isReadReceiptValue = value;
            }
        }

        public bool IsSigned
        {
            get
            {
                return this.isSignedValue;
            }
            set
            {
                this.isSignedValue = value;
            }
        }

        public bool IsVoiceMail
        {
            get
            {
                return this.isVoiceMailValue;
            }
            set
            {
                this.isVoiceMailValue = value;
            }
        }

        public IList<string> ItemClasses
        {
            get
            {
                return this.itemClassesValue;
            }
            set
            {
                this.itemClassesValue = value;
            }
        }

        public IList<string> MessageClassifications
        {
            get
            {
                return this.messageClassificationsValue;
            }
            set
            {
                this.messageClassificationsValue = value;
            }
        }

        public bool NotSentToMe
        {
            get
            {
                return this.notSentToMeValue;
            }
            set
            {
                this.notSentToMeValue = value;
            }
        }

        public bool SentCcMe
        {
            get
            {
                return this.sentCcMeValue;
            }
            set
            {
                this.sentCcMeValue = value;
            }
        }

        public bool SentOnlyToMe
        {
            get
            {
                return this.sentOnlyToMeValue;
            }
            set
            {
                this.sentOnlyToMeValue = value;
            }
        }

        public IList<string> SentToAddresses
        {
            get
            {
                return this.sentToAddressesValue;
            }
            set
            {
                this.sentToAddressesValue = value;
            }
        }

        public bool SentToMe
        {
            get
            {
                return this.sentToMeValue;
            }
            set
            {
                this.sentToMeValue = value;
            }
        }

        public bool SentToOrCcMe
        {
            get
            {
                return this.sentToOrCcMeValue;
            }
            set
            {
                this.sentToOrCcMeValue = value;
            }
        }

        public Sensitivity Sensitivity
        {
            get
            {
                return this.sensitivityValue;
            }
            set
            {
                this.sensitivityValue = value;
            }
        }

        /// <summary>
        /// Can be null. ToString's null-conditional access turns a missing range into empty text
        /// rather than an exception.
        /// </summary>
        public MailRuleDateRange WithinDateRange
        {
            get
            {
                return this.withinDateRangeValue;
            }
            set
            {
                this.withinDateRangeValue = value;
            }
        }

        /// <summary>
        /// A size range made with its parameterless constructor keeps int.MinValue for both bounds,
        /// and ToString writes them as "-2147483648--2147483648|".
        /// </summary>
        public MailRuleSizeRange WithinSizeRange
        {
            get
            {
                return this.withinSizeRangeValue;
            }
            set
            {
                this.withinSizeRangeValue = value;
            }
        }

        /// <summary>
        /// Builds one line in three parts: twelve list segments, each ended by "|"; the two ranges
        /// as "start-end|min-max|"; then the flags and the None-defaulted values, separated by ";".
        /// For a fresh object the text starts with twelve "|" characters, then "-|-|" for the
        /// absent ranges, then the remaining values with every flag written as False.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Lists are joined with ";" and each list ends with "|", so strings ending one list
            // and starting the next stay apart. For example, Categories ["a"] with
            // ContainsBodyStrings ["b"] gives "a|b|", not the same as Categories ["ab"] with
            // empty body strings.
            sb.Append(string.Join(";", this.Categories.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            // ContainsRecipientStrings, ContainsSenderStrings, FromAddresses,
            // FromConnectedAccounts, SentToAddresses and both ranges also appear in this text, so
            // rules that differ only in those give different text.
            sb.Append(string.Join(";", this.ContainsBodyStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            // Sorting uses OrdinalIgnoreCase, so ["b","A"] becomes "A;b". Items that differ only
            // in case keep their input order, because OrderBy is stable, so ["X","x"] and
            // ["x","X"] give different text.
            sb.Append(string.Join(";", this.ContainsHeaderStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            sb.Append(string.Join(";", this.ContainsSubjectOrBodyStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            sb.Append(string.Join(";", this.ContainsSubjectStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            // Sorting does not remove duplicates, so ["a","a"] gives "a;a", which differs from the
            // "a" produced by ["a"].
            sb.Append(string.Join(";", this.ItemClasses.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            sb.Append(string.Join(";", this.MessageClassifications.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            // The recipient, sender and address lists come after the content lists. Each list's
            // position in the output is fixed by the order of these lines, so moving a line
            // changes the text produced for the same settings.
            sb.Append(string.Join(";", this.ContainsRecipientStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            sb.Append(string.Join(";", this.ContainsSenderStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            sb.Append(string.Join(";", this.FromAddresses.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            sb.Append(string.Join(";", this.FromConnectedAccounts.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            sb.Append(string.Join(";", this.SentToAddresses.OrderBy(o => o, StringComparer.OrdinalIgnoreCase))).Append('|');
            // When a range is missing, the ?. operator makes each of its arguments null, and
            // string.Format writes null as nothing, so no date range gives "-|". A size range of 0
            // to 1024 gives "0-1024|". Dates appear as raw Ticks counts rather than formatted
            // dates, so no date format setting affects them.
            sb.Append(string.Format("{0}-{1}|{2}-{3}|", this.WithinDateRange?.StartDate.Ticks, this.WithinDateRange?.EndDate.Ticks, this.WithinSizeRange?.MinimumSize, this.WithinSizeRange?.MaximumSize));
            // Booleans print as True or False. The order of arguments here is the order of values
            // in the text, with FlaggedForAction first and Importance third.
            sb.Append(string.Format("{0};{1};{2};{3};{4};{5};{6};", this.FlaggedForAction, this.HasAttachments, this.Importance, this.IsApprovalRequest, this.IsAutomaticForward, this.IsAutomaticReply, this.IsEncrypted));
            sb.Append(string.Format("{0};{1};{2};{3};{4};{5};{6};", this.IsMeetingRequest, this.IsMeetingResponse, this.IsNDR, this.IsPermissionControlled, this.IsReadReceipt, this.IsSigned, this.IsVoiceMail));
            // The final group has no trailing ";", so the text ends with the Sensitivity value.
            sb.Append(string.Format("{0};{1};{2};{3};{4};{5}", this.NotSentToMe, this.SentCcMe, this.SentOnlyToMe, this.SentToMe, this.SentToOrCcMe, this.Sensitivity));
            return sb.ToString();
        }
    }
}
