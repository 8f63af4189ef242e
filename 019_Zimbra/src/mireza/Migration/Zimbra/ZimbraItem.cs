/*
 * Holds the fields of one migrated mailbox item as plain get/set properties with no checks or
 * logic: identifiers, read, flag and priority state, subject, date, body, tags and size. Two
 * groups of string constants name item kinds, one in a short form and one in a long form. Nothing
 * here parses or validates values, so whatever fills an instance decides what each field holds.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using NLog;
using DateTime = System.DateTime;

namespace mireza.Migration.Zimbra
{
    public class ZimbraItem
    {
        /// <summary>
        /// Short item-kind codes. ITEM_GROUP has no counterpart in the long-form group below.
        /// </summary>
        public const string ITEM_MESSAGE = "m";
        public const string ITEM_APPOINTMENT = "appt";
        public const string ITEM_CONTACT = "cn";

        public const string ITEM_GROUP = "group";
        public const string ITEM_TASK = "task";

        /// <summary>
        /// Long item-kind names. ITEM_TYPE_TASK has the same value as ITEM_TASK, so comparing
        /// against either constant gives the same result.
        /// </summary>
        public const string ITEM_TYPE_MESSAGE = "message";
        public const string ITEM_TYPE_APPOINTMENT = "appointment";
        public const string ITEM_TYPE_TASK = "task";
        public const string ITEM_TYPE_CONTACT = "contact";

        #region Properties

        private string _id;

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        private string _uid;

        public string Uid
        {
            get => _uid;
            set => _uid = value;
        }

        private bool _isRead;

        public bool IsRead
        {
            get => _isRead;
            set => _isRead = value;
        }

        private bool _isFlagged;

        public bool IsFlagged
        {
            get => _isFlagged;
            set => _isFlagged = value;
        }

        private bool _isHighPriority;

        public bool IsHighPriority
        {
            get => _isHighPriority;
            set => _isHighPriority = value;
        }

        private string _subject;

        public string Subject
        {
            get => _subject;
            set => _subject = value;
        }


        private DateTime _date;

        public DateTime Date
        {
            get => _date;
            set => _date = value;
        }


        private MessageType _messageType;

        public MessageType MessageType
        {
            get => _messageType;
            set => _messageType = value;
        }

        private string _content;

        public string Content
        {
            get => _content;
            set => _content = value;
        }


        /// <summary>
        /// Starts as null, not as an empty list, so a list must be assigned before tags can be
        /// added.
        /// </summary>
        private List<string> _tags;

        public List<string> Tags
        {
            get => _tags;
            set => _tags = value;
        }

        /// <summary>
        /// Held as a long, so sizes beyond the int range fit.
        /// </summary>
        private long _size;

        public long Size
        {
            get => _size;
            set => _size = value;
        }

        #endregion
    }
}
