/*
 * Represents an automatic-reply setting record: audience, state, internal and external reply texts
 * in plain and HTML form, start and end times as strings, reply languages and a subject. Each
 * instance gets a new GUID as its Id at construction. All text fields start as empty strings
 * rather than null.
 */
using System;

namespace mireza.Migration.Core
{
    public class InternalOutOfOffice : InternalValueBase
    {
        public InternalOutOfOffice(Configuration configuration) : base(configuration, null)
        {
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Always reads as empty and throws NotSupportedException on assignment, so no caller may
        /// set it.
        /// </summary>
        [mireza.Common.NotPersistable]
        public String ExtraInfo { get => string.Empty; set => throw new NotSupportedException(); }

        public ExternalAudience Audience { get => _externalAudience; set => _externalAudience = value; }
        public OutOfOfficeState State { get => _state; set => _state = value; }
        [mireza.Common.LongText(true)]
        public string InternalReply { get => _internalReply; set => _internalReply = value; }
        [mireza.Common.LongText(true)]
        public string InternalReplyHtml { get => _internalReplyHtml; set => _internalReplyHtml = value; }
        [mireza.Common.LongText(true)]
        public string ExternalReply { get => _externalReply; set => _externalReply = value; }
        [mireza.Common.LongText(true)]
        public string ExternalReplyHtml { get => _externalReplyHtml; set => _externalReplyHtml = value; }
        public string StartTime { get => _startTime; set => _startTime = value; }
        public string EndTime { get => _endTime; set => _endTime = value; }
        public string InternalReplyLanguage { get => _internalReplyLanguage; set => _internalReplyLanguage = value; }
        public string ExternalReplyLanguage { get => _externalReplyLanguage; set => _externalReplyLanguage = value; }


		public string Subject { get => _subject; set => _subject = value; }

		/// <summary>
		/// Enum members take the implicit values 0, 1 and 2 in declaration order, so inserting or
		/// reordering members changes those numbers.
		/// </summary>
		public enum ExternalAudience
        {
            None,
            Known,
            All
        }

        public enum OutOfOfficeState
        {
            Disabled,
            Enabled,
            Scheduled
        }

        /// <summary>
        /// A new instance defaults to audience All and state Enabled, not to the first members None
        /// and Disabled.
        /// </summary>
        ExternalAudience _externalAudience = ExternalAudience.All;
        OutOfOfficeState _state = OutOfOfficeState.Enabled;
        string _internalReply = String.Empty,
            _internalReplyHtml = String.Empty,
            _externalReply = String.Empty,
            _externalReplyHtml = String.Empty,
            _startTime = String.Empty,
            _endTime = String.Empty,
            _internalReplyLanguage = String.Empty,
            _externalReplyLanguage = String.Empty,
			_subject = String.Empty;
	}
}
