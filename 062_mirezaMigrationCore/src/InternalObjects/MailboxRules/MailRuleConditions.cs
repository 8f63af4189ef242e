/*
 * Holds the conditions a mailbox rule tests, such as text matches, sender and recipient lists,
 * message-type flags, importance, sensitivity, and date and size ranges. ToString renders them to
 * a canonical text for the rule hash in InternalMailRule. It writes most lists and the flags in a
 * fixed order, then appends named sections for the remaining lists and ranges only when they hold
 * something. Each list is sorted case-insensitively first, so the order of entries does not affect
 * the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mireza.Migration.Core.InternalObjects.MailboxRules
{
	public class MailRuleConditions
	{
		/// <summary>
		/// All lists start empty. ToString reads Count on some lists and sorts the others directly,
		/// so assigning null to any of them makes ToString throw.
		/// </summary>
		IList<string> _Categories = new List<string>();
		IList<string> _ContainsBodyStrings = new List<string>();
		IList<string> _ContainsHeaderStrings = new List<string>();
		IList<string> _ContainsRecipientStrings = new List<string>();
		IList<string> _ContainsSenderStrings = new List<string>();
		IList<string> _ContainsSubjectOrBodyStrings = new List<string>();
		IList<string> _ContainsSubjectStrings = new List<string>();
		/// <summary>
		/// Enum fields default to None, and ToString writes that member's name into the text.
		/// </summary>
		MailRuleFlaggedForAction _FlaggedForAction = MailRuleFlaggedForAction.None;
		IList<string> _FromAddresses = new List<string>();
		IList<string> _FromConnectedAccounts = new List<string>();
		bool _HasAttachments;
		Importance _Importance = mireza.Migration.Core.Importance.None;
		bool _IsApprovalRequest;
		bool _IsAutomaticForward;
		bool _IsAutomaticReply;
		bool _IsEncrypted;
		bool _IsMeetingRequest;
		bool _IsMeetingResponse;
		bool _IsNDR;
		bool _IsPermissionControlled;
		bool _IsReadReceipt;
		bool _IsSigned;
		bool _IsVoiceMail;
		IList<string> _ItemClasses = new List<string>();
		IList<string> _MessageClassifications = new List<string>();
		bool _NotSentToMe;
		bool _SentCcMe;
		bool _SentOnlyToMe;
		IList<string> _SentToAddresses = new List<string>();
		bool _SentToMe;
		bool _SentToOrCcMe;
		Sensitivity _Sensitivity = mireza.Migration.Core.Sensitivity.None;
		/// <summary>
		/// Both ranges start null and are left out of the text until they are set.
		/// </summary>
		MailRuleDateRange _WithinDateRange;
		MailRuleSizeRange _WithinSizeRange;

		public MailRuleConditions()
		{
		}

		public IList<string> Categories { get => _Categories; set => _Categories = value; }
		public IList<string> ContainsBodyStrings { get => _ContainsBodyStrings; set => _ContainsBodyStrings = value; }
		public IList<string> ContainsHeaderStrings { get => _ContainsHeaderStrings; set => _ContainsHeaderStrings = value; }
		public IList<string> ContainsRecipientStrings { get => _ContainsRecipientStrings; set => _ContainsRecipientStrings = value; }
		public IList<string> ContainsSenderStrings { get => _ContainsSenderStrings; set => _ContainsSenderStrings = value; }
		public IList<string> ContainsSubjectOrBodyStrings { get => _ContainsSubjectOrBodyStrings; set => _ContainsSubjectOrBodyStrings = value; }
		public IList<string> ContainsSubjectStrings { get => _ContainsSubjectStrings; set => _ContainsSubjectStrings = value; }
		public MailRuleFlaggedForAction FlaggedForAction { get => _FlaggedForAction; set => _FlaggedForAction = value; }
		public IList<string> FromAddresses { get => _FromAddresses; set => _FromAddresses = value; }
		public IList<string> FromConnectedAccounts { get => _FromConnectedAccounts; set => _FromConnectedAccounts = value; }
		public bool HasAttachments { get => _HasAttachments; set => _HasAttachments = value; }
		public Importance Importance { get => _Importance; set => _Importance = value; }
		public bool IsApprovalRequest { get => _IsApprovalRequest; set => _IsApprovalRequest = value; }
		public bool IsAutomaticForward { get => _IsAutomaticForward; set => _IsAutomaticForward = value; }
		public bool IsAutomaticReply { get => _IsAutomaticReply; set => _IsAutomaticReply = value; }
		public bool IsEncrypted { get => _IsEncrypted; set => _IsEncrypted = value; }
		public bool IsMeetingRequest { get => _IsMeetingRequest; set => _IsMeetingRequest = value; }
		public bool IsMeetingResponse { get => _IsMeetingResponse; set => _IsMeetingResponse = value; }
		public bool IsNDR { get => _IsNDR; set => _IsNDR = value; }
		public bool IsPermissionControlled { get => _IsPermissionControlled; set => _IsPermissionControlled = value; }
		public bool IsReadReceipt { get => _IsReadReceipt; set => _IsReadReceipt = value; }
		public bool IsSigned { get => _IsSigned; set => _IsSigned = value; }
		public bool IsVoiceMail { get => _IsVoiceMail; set => _IsVoiceMail = value; }
		public IList<string> ItemClasses { get => _ItemClasses; set => _ItemClasses = value; }
		public IList<string> MessageClassifications { get => _MessageClassifications; set => _MessageClassifications = value; }
		public bool NotSentToMe { get => _NotSentToMe; set => _NotSentToMe = value; }
		public bool SentCcMe { get => _SentCcMe; set => _SentCcMe = value; }
		public bool SentOnlyToMe { get => _SentOnlyToMe; set => _SentOnlyToMe = value; }
		public IList<string> SentToAddresses { get => _SentToAddresses; set => _SentToAddresses = value; }
		public bool SentToMe { get => _SentToMe; set => _SentToMe = value; }
		public bool SentToOrCcMe { get => _SentToOrCcMe; set => _SentToOrCcMe = value; }
		public Sensitivity Sensitivity { get => _Sensitivity; set => _Sensitivity = value; }
		public MailRuleDateRange WithinDateRange { get => _WithinDateRange; set => _WithinDateRange = value; }
		public MailRuleSizeRange WithinSizeRange { get => _WithinSizeRange; set => _WithinSizeRange = value; }


		/// <summary>
		/// The first seven lists are joined one after another with no marker between them. For
		/// example, Categories [Work] followed by ContainsBodyStrings [urgent] gives Workurgent.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			// Sorting with OrdinalIgnoreCase before joining means [b, A] and [A, b] both give A;b,
			// and the case of each entry is kept.
			sb.Append(string.Join(";", Categories.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			sb.Append(string.Join(";", ContainsBodyStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			sb.Append(string.Join(";", ContainsHeaderStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			// ContainsRecipientStrings, ContainsSenderStrings, FromAddresses, FromConnectedAccounts
			// and SentToAddresses are written at the end, and only when non-empty, so rules that do
			// not use them keep the same text.
			sb.Append(string.Join(";", ContainsSubjectOrBodyStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			sb.Append(string.Join(";", ContainsSubjectStrings.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			sb.Append(string.Join(";", ItemClasses.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			sb.Append(string.Join(";", MessageClassifications.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			// Booleans print as True or False and enums print by name, so an unchanged rule gives
			// the same text each time. These fields must stay in this order, or every stored hash
			// would change.
			sb.AppendFormat("{0};{1};{2};{3};{4};{5};{6}", FlaggedForAction, HasAttachments, Importance, IsApprovalRequest, IsAutomaticForward, IsAutomaticReply, IsEncrypted);
			sb.AppendFormat("{0};{1};{2};{3};{4};{5};{6}", IsMeetingRequest, IsMeetingResponse, IsNDR, IsPermissionControlled, IsReadReceipt, IsSigned, IsVoiceMail);
			// WithinDateRange and WithinSizeRange are written at the end with their bounds when
			// present, so a change to a range changes the text.
			sb.AppendFormat("{0};{1};{2};{3};{4};{5}", NotSentToMe, SentCcMe, SentOnlyToMe, SentToMe, SentToOrCcMe, Sensitivity);
			// The name prefix keeps these lists apart, so moving an address from FromAddresses to
			// SentToAddresses changes the text even though the address is the same.
			AppendIfAny(sb, "ContainsRecipientStrings", ContainsRecipientStrings);
			AppendIfAny(sb, "ContainsSenderStrings", ContainsSenderStrings);
			AppendIfAny(sb, "FromAddresses", FromAddresses);
			AppendIfAny(sb, "FromConnectedAccounts", FromConnectedAccounts);
			AppendIfAny(sb, "SentToAddresses", SentToAddresses);
			if (WithinDateRange != null)
				sb.AppendFormat(";WithinDateRange:{0:yyyyMMddHHmmss};{1:yyyyMMddHHmmss}", WithinDateRange.StartDate, WithinDateRange.EndDate);
			if (WithinSizeRange != null)
				sb.AppendFormat(";WithinSizeRange:{0};{1}", WithinSizeRange.MinimumSize, WithinSizeRange.MaximumSize);
			return sb.ToString();
		}

		/// <summary>
		/// Writes nothing for an empty list. Otherwise it writes a semicolon, the name and a colon,
		/// then the sorted entries. For example, FromAddresses [z@x, a@x] gives
		/// ;FromAddresses:a@x;z@x.
		/// </summary>
		private static void AppendIfAny(StringBuilder sb, string name, IList<string> values)
		{
			if (values.Count > 0)
				sb.Append(";" + name + ":").Append(string.Join(";", values.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
		}
	}
}
