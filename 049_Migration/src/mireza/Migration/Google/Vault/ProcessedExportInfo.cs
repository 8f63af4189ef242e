using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using mireza.Common;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Cloud.Storage.V1;
using Google.Apis.Vault.v1.Data;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Represents the result of a processed vault export. This class is only loaded and used if a given email export was successfully downloaded and processed.
    /// </summary>
    public partial class ProcessedExportInfo
    {
        private string _name;
        /// <summary>
        /// Result collections start empty rather than null, so the checks below can enumerate them
        /// unless a caller assigns null.
        /// </summary>
        private List<VaultArchiveFileModel> _archiveFiles = new List<VaultArchiveFileModel>();
        private string _tempExportFolderPath;
        private bool _hasItemMetaData;
        private List<DriveCSVResult> _driveCSVResults = new List<DriveCSVResult>();
        private List<DriveCSVError> _driveErrors = new List<DriveCSVError>();
        private List<MessageCSVResult> _messageCSVResults = new List<MessageCSVResult>();
        /// <summary>
        /// Left null until errors are loaded; ErrorCount treats a null tree as zero errors.
        /// </summary>
        private Errors _messageErrors;

        /// <summary>
        /// Name of the user account being exported.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Files containing user data being exported from Vault.
        /// </summary>
        public List<VaultArchiveFileModel> ArchiveFiles
        {
            get { return _archiveFiles; }
            set { _archiveFiles = value; }
        }
        /// <summary>
        /// Temp folder name where the content has been downloaded and processed locally.
        /// </summary>
        public string TempExportFolderPath
        {
            get { return _tempExportFolderPath; }
            set { _tempExportFolderPath = value; }
        }
        /// <summary>
        /// True, if exported item contains a correct metadata.xml file.
        /// </summary>
        public bool HasItemMetaData
        {
            get { return _hasItemMetaData; }
            set { _hasItemMetaData = value; }
        }
        /// <summary>
        /// Drive processing results.
        /// </summary>
        public List<DriveCSVResult> DriveCSVResults
        {
            get { return _driveCSVResults; }
            set { _driveCSVResults = value; }
        }
        /// <summary>
        /// Drive processing errors.
        /// </summary>
        public List<DriveCSVError> DriveErrors
        {
            get { return _driveErrors; }
            set { _driveErrors = value; }
        }
        /// <summary>
        /// Administration and Message processing results.
        /// </summary>
        public List<MessageCSVResult> MessageCSVResults
        {
            get { return _messageCSVResults; }
            set { _messageCSVResults = value; }
        }
        /// <summary>
        /// Administration and Message processing errors.
        /// </summary>
        public Errors MessageErrors
        {
            get { return _messageErrors; }
            set { _messageErrors = value; }
        }

        /// <summary>
        /// Returns true if the export has content (Chat, E-Mail, Metadata) that can be uploaded.
        /// </summary>
        /// <param name="accountName">Name of the account being processed.</param>
        /// <returns>True if the account has content that should be uploaded.</returns>
        public bool HasContent(string accountName)
        {
            ThrowIf.Argument.IsNull(accountName, nameof(accountName));

            // Chat is checked first and short-circuits, so the Drive check runs only when no chat
            // content is found.
            return HasChatContent(accountName) || HasDriveContent();
        }

        /// <summary>
        /// Returns count of succesfully uploaded items.
        /// </summary>
        /// <param name="accountName">Name of the account being processed.</param>
        /// <returns>Count of succesfully uploaded items.</returns>
        public int SuccessCount(string accountName)
        {
            ThrowIf.Argument.IsNull(accountName, nameof(accountName));
            // Drive uploads are not filtered by account, so the account name only affects the chat
            // part of the sum.
            return GetChatUploadCount(accountName) + GetDriveUploadCount();
        }
        /// <summary>
        /// Returns count of message, chat and Drive errors.
        /// </summary>
        /// <returns>Total error count.</returns>
        public int ErrorCount()
        {
            // Each missing level of the error tree counts as zero, so a null MessageErrors gives
            // just the Drive error count. Example: 3 message errors, no chat summary and 2 Drive
            // errors give 5.
            return (
                MessageErrors?.Summary?.MessageErrorsSummary?.MessageErrorsCount ?? 0)
                +
                (MessageErrors?.Summary?.ChatErrorsSummary?.ChatErrorsCount ?? 0)
                +
                (DriveErrors?.Count() ?? 0);
        }

        private int GetChatUploadCount(string accountName)
        {
            // Matches the account case-insensitively and takes only the first matching row, so a
            // second row for the same account adds nothing to the count. No row, or a null result
            // list, gives zero.
            var stats = MessageCSVResults?.FirstOrDefault(id => id.Email?.Equals(accountName, StringComparison.OrdinalIgnoreCase) ?? false);
            if (stats == null)
            {
                return 0;
            }
            return stats.SuccessCount;
        }

        private bool HasChatContent(string accountName)
        {
            // Unlike the upload count, this dereferences MessageCSVResults and each row's Email
            // directly, so a null list or a row without an email throws here rather than counting
            // as no content.
            return (MessageCSVResults.Any(id => id.Email.Equals(accountName, StringComparison.OrdinalIgnoreCase) && id.SuccessCount > 0) ||
                CollectionHelpers.HasListElements(ArchiveFiles)) && HasItemMetaData;
        }

        private bool HasDriveContent()
        {
            // Same shape as the chat check: any positive Drive row or any archive file qualifies,
            // gated on HasItemMetaData. Because both checks share the ArchiveFiles term, one
            // archive file plus metadata makes HasContent true even with no result rows.
            return (DriveCSVResults.Any(id => id.Count > 0) || CollectionHelpers.HasListElements(ArchiveFiles)) && HasItemMetaData;
        }
    }

    /// <summary>
    /// Represents the summary of errors encountered during an export operation.
    /// </summary>
    [XmlRoot(ElementName = "Summary")]
    public class Summary
    {
        /// <summary>
        /// Counts default to zero when the element is absent from the XML.
        /// </summary>
        private int _accountErrorsCount;
        private int _partialAccountErrorsCount;
        private MessageErrorsSummary _messageErrorsSummary;
        private ChatErrorsSummary _chatErrorSummary;

        /// <summary>
        /// Total count of account export and download initialization errors.
        /// </summary>
        [XmlElement(ElementName = "AccountErrorsCount")]
        public int AccountErrorsCount
        {
            get { return _accountErrorsCount; }
            set { _accountErrorsCount = value; }
        }

        /// <summary>
        /// Total count of partial account export downloads errors.
        /// </summary>
        [XmlElement(ElementName = "PartialAccountErrorsCount")]
        public int PartialAccountErrorsCount
        {
            get { return _partialAccountErrorsCount; }
            set { _partialAccountErrorsCount = value; }
        }

        /// <summary>
        /// Summary for Mail and Calendar error during export.
        /// </summary>
        [XmlElement(ElementName = "MessageErrorsSummary")]
        public MessageErrorsSummary MessageErrorsSummary
        {
            get { return _messageErrorsSummary; }
            set { _messageErrorsSummary = value; }
        }

        [XmlElement(ElementName = "ChatErrorsSummary")]
        public ChatErrorsSummary ChatErrorsSummary
        {
            get { return _chatErrorSummary; }
            set { _chatErrorSummary = value; }
        }
    }

    /// <summary>
    /// Represents a tag element in the errors file. The tag element provides extra information of error processed.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class Tag
    {
        private string _tagName;
        private string _tagDataType;
        private string _tagValue;

        /// <summary>
        /// Name of the tag.
        /// </summary>
        [XmlAttribute]
        public string TagName
        {
            get { return _tagName; }
            set { _tagName = value; }
        }

        /// <summary>
        /// Tag data type.
        /// </summary>
        [XmlAttribute]
        public string TagDataType
        {
            get { return _tagDataType; }
            set { _tagDataType = value; }
        }

        /// <summary>
        /// Tag value contained in this element.
        /// </summary>
        [XmlAttribute]
        public string TagValue
        {
            get { return _tagValue; }
            set { _tagValue = value; }
        }
    }
}
