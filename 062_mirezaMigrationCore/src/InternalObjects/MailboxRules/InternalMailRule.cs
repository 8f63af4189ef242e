/*
 * Holds one mailbox rule for a user and stores it through the base class's data access, with a
 * content hash stamped on it first. GenerateHash joins the display name, three status flags and
 * the text forms of the conditions, exceptions and actions, then passes that text to a shared MD5
 * helper. Save calls GenerateHash, so each stored record carries the hash of its current content.
 */
using Newtonsoft.Json;
using NLog;
using System.Security.Cryptography;
using System.Text;

namespace mireza.Migration.Core.InternalObjects.MailboxRules
{
	public class InternalMailRule : InternalValueBase, IBasicInternalItem
	{
		private static readonly Logger _Logger = LogManager.GetLogger("StashFactory.CS.InternalObjects.InternalMailRule");

		string _DisplayName;
		int _Priority;
		bool _IsEnabled;
		bool _IsNotSupported;
		bool _IsInError;
		MailRuleConditions _Conditions;
		MailRuleExceptions _Exceptions;
		MailRuleActions _Actions;
		string _MD5Hash = string.Empty;
		string _ExtraInfo;

		public InternalMailRule() : base(null, null)
		{
		}

		public InternalMailRule(Configuration configuration, string userId) : base(configuration, userId)
		{
		}

		public string DisplayName
		{
			get { return _DisplayName; }
			set { _DisplayName = value; }
		}
		public int Priority
		{
			get { return _Priority; }
			set { _Priority = value; }
		}
		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { _IsEnabled = value; }
		}
		public bool IsNotSupported
		{
			get { return _IsNotSupported; }
			set { _IsNotSupported = value; }
		}
		public bool IsInError
		{
			get { return _IsInError; }
			set { _IsInError = value; }
		}

		public MailRuleConditions Conditions
		{
			get { return _Conditions; }
			set { _Conditions = value; }
		}
		public MailRuleExceptions Exceptions
		{
			get { return _Exceptions; }
			set { _Exceptions = value; }
		}
		public MailRuleActions Actions
		{
			get { return _Actions; }
			set { _Actions = value; }
		}
		public string MD5Hash
		{
			get { return _MD5Hash; }
			set { _MD5Hash = value; }
		}
		public string ExtraInfo
		{
			get { return _ExtraInfo; }
			set { _ExtraInfo = value; }
		}


		/// <summary>
		/// The hash is recomputed before the trace log serializes this object, so the logged JSON
		/// and the saved record both carry the hash of the present content. allowUpdate is passed
		/// through unchanged.
		/// </summary>
		public override bool Save(bool allowUpdate)
		{
			MD5Hash = GenerateHash();

			if (_Logger.IsTraceEnabled) _Logger.Trace("MailRule:{0}", JsonConvert.SerializeObject(this));

			return _dbAccess.Save(this, allowUpdate, null);
		}

		/// <summary>
		/// Priority and ExtraInfo are not part of the text, so reordering rules leaves the hash
		/// unchanged. Booleans append as True or False: name Junk, enabled, supported and not in
		/// error gives JunkTrueFalseFalse before any part texts. A null part adds nothing.
		/// </summary>
		public string GenerateHash()
		{
			var sb = new StringBuilder();
			sb.Append(DisplayName);
			sb.Append(IsEnabled);
			sb.Append(IsNotSupported);
			sb.Append(IsInError);

			if (Conditions != null)
				sb.Append(Conditions.ToString());

			if (Exceptions != null)
				sb.Append(Exceptions.ToString());

			if (Actions != null)
				sb.Append(Actions.ToString());

			return mireza.Common.StringUtil.MD5(sb.ToString(), true);
		}
	}
}
