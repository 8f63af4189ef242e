/*
 * Holds one mailbox item as read from a Zimbra SOAP response, plus string constants naming item
 * elements and item types.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Zimbra
{
    public class ZimbraItem
    {
        /// <summary>
        /// Element-name constants come first, then type-string constants; task is spelled the same
        /// in both sets.
        /// </summary>
        public const string ITEM_MESSAGE = "m";
        public const string ITEM_APPOINTMENT = "appt";
        public const string ITEM_CONTACT = "cn";
        public const string ITEM_GROUP = "group";
        public const string ITEM_TASK = "task";
        public const string ITEM_TYPE_MESSAGE = "message";
        public const string ITEM_TYPE_APPOINTMENT = "appointment";
        public const string ITEM_TYPE_TASK = "task";
        public const string ITEM_TYPE_CONTACT = "contact";
        private string _id;
        private string _uid;
        private bool _isRead;
        private bool _isFlagged;
        private bool _isHighPriority;
        private string _subject;
        private DateTime _date;
        private MessageType _messageType;
        private string _content;
        private List<string> _tags;
        private long _size;
        private string _parentId;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Set from nested metadata text for mail items and from the message id attribute for other
        /// kinds; it is null when a mail item has no metadata.
        /// </summary>
        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        public bool IsFlagged
        {
            get { return _isFlagged; }
            set { _isFlagged = value; }
        }

        public bool IsHighPriority
        {
            get { return _isHighPriority; }
            set { _isHighPriority = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        /// <summary>
        /// ZimbraFolder sets this by adding the date attribute, in milliseconds, to the
        /// DateTimeUtility epoch.
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public MessageType MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }

        /// <summary>
        /// Holds the item's whole element serialised as XML text.
        /// </summary>
        public string Content {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// Category names resolved from tag ids. It is null when categories are off in the
        /// configuration or the item carries no tags.
        /// </summary>
        public List<string> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        /// <summary>
        /// Byte size taken from the size attribute, or the UTF-8 length of the element's XML text
        /// when that attribute does not parse.
        /// </summary>
        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public string ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }
    }
}
