/*
 * Holds the actions of a mailbox rule as flags, folder names, an importance level and recipient or
 * category lists. ToString renders them to a canonical text that InternalMailRule folds into its
 * hash. Lists are sorted case-insensitively before joining, so the same entries in a different
 * order give the same text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mireza.Migration.Core.InternalObjects.MailboxRules
{
	public class MailRuleActions
	{
		/// <summary>
		/// Lists start empty rather than null. ToString sorts AssignCategories directly, so that
		/// list needs to be non-null, while the four recipient lists go through JoinList and may be
		/// null.
		/// </summary>
		IList<string> _AssignCategories = new List<string>();
		string _CopyToFolder;
		bool _Delete = false;
		IList<string> _ForwardAsAttachmentToRecipients = new List<string>();
		IList<string> _ForwardToRecipients = new List<string>();
		Importance _MarkImportance = Importance.None;
		bool _MarkAsRead = false;
		string _MoveToFolder;
		bool _PermanentDelete = false;
		IList<string> _RedirectToRecipients = new List<string>();
		IList<string> _SendSMSAlertToRecipients = new List<string>();
		string _ServerReplyWithMessage;
		bool _StopProcessingRules = false;

		public MailRuleActions()
		{
		}

		public IList<string> AssignCategories { get => _AssignCategories; set => _AssignCategories = value; }
		public string CopyToFolder { get => _CopyToFolder; set => _CopyToFolder = value; }
		public bool Delete { get => _Delete; set => _Delete = value; }
		public IList<string> ForwardAsAttachmentToRecipients { get => _ForwardAsAttachmentToRecipients; set => _ForwardAsAttachmentToRecipients = value; }
		public IList<string> ForwardToRecipients { get => _ForwardToRecipients; set => _ForwardToRecipients = value; }
		public Importance MarkImportance { get => _MarkImportance; set => _MarkImportance = value; }
		public bool MarkAsRead { get => _MarkAsRead; set => _MarkAsRead = value; }
		public string MoveToFolder { get => _MoveToFolder; set => _MoveToFolder = value; }
		public bool PermanentDelete { get => _PermanentDelete; set => _PermanentDelete = value; }
		public IList<string> RedirectToRecipients { get => _RedirectToRecipients; set => _RedirectToRecipients = value; }
		public IList<string> SendSMSAlertToRecipients { get => _SendSMSAlertToRecipients; set => _SendSMSAlertToRecipients = value; }
		public string ServerReplyWithMessage { get => _ServerReplyWithMessage; set => _ServerReplyWithMessage = value; }
		public bool StopProcessingRules { get => _StopProcessingRules; set => _StopProcessingRules = value; }

		/// <summary>
		/// All actions feed the text used for hashing, so changing any action changes the rule's hash.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(string.Join(";", AssignCategories.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)));
			// The field order here is fixed. Moving a field changes the text, and with it every
			// stored hash, even when nothing in the rule changed.
			sb.AppendFormat("{0};{1};{2};{3};{4}", Delete, MarkImportance, PermanentDelete, ServerReplyWithMessage, StopProcessingRules);
			sb.AppendFormat(";{0};{1};{2};{3};{4};{5};{6}", MarkAsRead, CopyToFolder, MoveToFolder,
				JoinList(ForwardToRecipients), JoinList(ForwardAsAttachmentToRecipients),
				JoinList(RedirectToRecipients), JoinList(SendSMSAlertToRecipients));
			return sb.ToString();
		}

		/// <summary>
		/// Brackets keep an empty list, written as [], apart from a null one, which adds nothing.
		/// For example, b@x and A@x give [A@x,b@x] in either input order.
		/// </summary>
		private static string JoinList(IList<string> list)
		{
			if (list == null)
				return string.Empty;
			return "[" + string.Join(",", list.OrderBy(o => o, StringComparer.OrdinalIgnoreCase)) + "]";
		}
	}
}
