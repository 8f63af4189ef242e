/*
 * Holds the stored metadata of one mail message: identity and source, subject, date, hash, size,
 * folder and label placement, status flags, addresses, an attachment flag and a reference to the
 * stored body. The MappedType attribute ties the class to InternalMailMessage and
 * ICloudStorageMailMetadata. Every property is a plain get/set over its own field with no checks,
 * so whatever a mapper or reader assigns is kept as is. Most string fields start empty, while the
 * user id, the blob reference and all four lists start null.
 */
using System;
using System.Collections.Generic;

using mireza.Common;

namespace mireza.Migration.Core
{
    [MappedType(typeof(InternalMailMessage), typeof(ICloudStorageMailMetadata))]
    public class CloudStorageMailMetadata : ICloudStorageMailMetadata
    {
        /// <summary>
        /// Starts at 3 for each new instance; the property over it is the only member marked
        /// NotPersistable.
        /// </summary>
        private int _metadataVersion = 3;
        private string _id = string.Empty;
        private string _messageId = string.Empty;
        private string _sourceId = string.Empty;
        private MigrationPlatformExport? _sourcePlatform;
        private string _internalSubject = string.Empty;
        private string _md5Hash = string.Empty;
        /// <summary>
        /// Left unset, this is default(DateTime), which is DateTime.MinValue, so an unassigned date
        /// reads as that value rather than as a missing one.
        /// </summary>
        private DateTime _internalDate;
        /// <summary>
        /// Unlike the other string fields, _userId and _blobReference have no initializer and stay
        /// null until set.
        /// </summary>
        private string _userId;
        private bool _isArchived;
        private bool _isInbox;
        private bool _isSent;
        private bool _isTrash;
        private bool _isDraft;
        private bool _isRead;
        private bool _isFlagged;
        private bool _isChat;
        private bool _isImportant;
        private bool _isSpam;
        private bool _isTask;
        private bool _isVault;
        private string _folderName = string.Empty;
        private int _messageSize;
        /// <summary>
        /// These lists are null until assigned, so code reading Labels or the address lists has to
        /// allow for null rather than an empty list.
        /// </summary>
        private List<string> _labels;
        private string _internalFromAddress = string.Empty;
        private List<string> _internalToAddresses;
        private List<string> _internalCcAddresses;
        private List<string> _internalBccAddresses;
        private bool _internalHasAttachment;
        private string _blobReference;

        public CloudStorageMailMetadata()
        {
        }

        [NotPersistable]
        public int MetadataVersion
        {
            get => this._metadataVersion;
            set => this._metadataVersion = value;
        }

        /// <summary>
        /// Id is the member marked PrimaryKey(true); its getter returns string.Empty, not null,
        /// until something assigns it.
        /// </summary>
        [PrimaryKey(true)]
        public string Id
        {
            get => this._id;
            set => this._id = value;
        }

        public string MessageId
        {
            get => this._messageId;
            set => this._messageId = value;
        }

        public string SourceId
        {
            get => this._sourceId;
            set => this._sourceId = value;
        }

        /// <summary>
        /// Nullable, so a record with no known source platform holds null instead of the enum's
        /// zero value.
        /// </summary>
        public MigrationPlatformExport? SourcePlatform
        {
            get => this._sourcePlatform;
            set => this._sourcePlatform = value;
        }

        public string InternalSubject
        {
            get => this._internalSubject;
            set => this._internalSubject = value;
        }

        public string Md5Hash
        {
            get => this._md5Hash;
            set => this._md5Hash = value;
        }

        public DateTime InternalDate
        {
            get => this._internalDate;
            set => this._internalDate = value;
        }

        public string UserId
        {
            get => this._userId;
            set => this._userId = value;
        }

        /// <summary>
        /// Backed by _isArchived; the property name and the field name differ, so search for both
        /// when renaming.
        /// </summary>
        public bool IsArchive
        {
            get => this._isArchived;
            set => this._isArchived = value;
        }

        public bool IsInbox
        {
            get => this._isInbox;
            set => this._isInbox = value;
        }

        public bool IsSent
        {
            get => this._isSent;
            set => this._isSent = value;
        }

        public bool IsTrash
        {
            get => this._isTrash;
            set => this._isTrash = value;
        }

        public bool IsDraft
        {
            get => this._isDraft;
            set => this._isDraft = value;
        }

        public bool IsRead
        {
            get => this._isRead;
            set => this._isRead = value;
        }

        public bool IsFlagged
        {
            get => this._isFlagged;
            set => this._isFlagged = value;
        }

        public bool IsChat
        {
            get => this._isChat;
            set => this._isChat = value;
        }

        public bool IsImportant
        {
            get => this._isImportant;
            set => this._isImportant = value;
        }

        public bool IsSpam
        {
            get => this._isSpam;
            set => this._isSpam = value;
        }

        public bool IsTask
        {
            get => this._isTask;
            set => this._isTask = value;
        }

        public bool IsVault
        {
            get => this._isVault;
            set => this._isVault = value;
        }

        public string FolderName
        {
            get => this._folderName;
            set => this._folderName = value;
        }

        /// <summary>
        /// An int holds at most 2,147,483,647, so a message larger than about 2 GiB cannot be
        /// represented here.
        /// </summary>
        public int MessageSize
        {
            get => this._messageSize;
            set => this._messageSize = value;
        }

        /// <summary>
        /// The setter keeps the caller's list by reference, so later changes to that list show
        /// through this property; the three address lists behave the same way.
        /// </summary>
        public List<string> Labels
        {
            get => this._labels;
            set => this._labels = value;
        }

        public string InternalFromAddress
        {
            get => this._internalFromAddress;
            set => this._internalFromAddress = value;
        }

        public List<string> InternalToAddresses
        {
            get => this._internalToAddresses;
            set => this._internalToAddresses = value;
        }

        public List<string> InternalCcAddresses
        {
            get => this._internalCcAddresses;
            set => this._internalCcAddresses = value;
        }

        public List<string> InternalBccAddresses
        {
            get => this._internalBccAddresses;
            set => this._internalBccAddresses = value;
        }

        public bool InternalHasAttachment
        {
            get => this._internalHasAttachment;
            set => this._internalHasAttachment = value;
        }

        public string BlobReference
        {
            get => this._blobReference;
            set => this._blobReference = value;
        }
    }
}
