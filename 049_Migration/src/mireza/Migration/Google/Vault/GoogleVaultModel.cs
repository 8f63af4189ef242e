/*
 * XML and CSV models for files in a Vault export. Document, File and ExternalFile map the export's
 * metadata XML, where a Document holds Tags, Files and a DocID. Errors and its parts map the
 * errors XML, and ErrorsBase carries a dictionary the serializer never touches. DriveCSVError with
 * DriveErrorMap maps rows of the Drive error CSV through CsvHelper, and DriveCSVResult holds an
 * account and its count. Element and attribute names come from the serializer attributes or, where
 * none is given, from property names. Renaming a property without an attribute therefore changes
 * what the serializer reads.
 */
using CsvHelper.Configuration;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace mireza.Migration.Google.Vault
{
    #region Document

    /// <summary>
    /// AnonymousType keeps the type out of the schema as a named type. Namespace "" means the
    /// Document root is read with no XML namespace.
    /// </summary>
    [XmlType(AnonymousType = true), XmlRoot(Namespace = "", IsNullable = false, ElementName = "Document")]
    public class Document
    {
        private Tag[] _tags;
        private File[] _files;
        private string _driveDocumentId;

        /// <summary>
        /// Each item inside the Tags element is read and written as a Tag element. IsNullable =
        /// false means null entries are not written as nil elements.
        /// </summary>
        [XmlArrayItem("Tag", IsNullable = false)]
        public Tag[] Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        /// <summary>
        /// With no attribute, the serializer takes the element name from the property, so the XML
        /// must use "Files".
        /// </summary>
        public File[] Files
        {
            get { return _files; }
            set { _files = value; }
        }

        /// <summary>
        /// Read from the DocID attribute of Document and stored in _driveDocumentId.
        /// </summary>
        [XmlAttribute()]
        public string DocID
        {
            get { return _driveDocumentId; }
            set { _driveDocumentId = value; }
        }
    }

    #endregion Document

    #region error models

    /// <summary>
    /// Each section maps to a child element of the same name. A section missing from the XML leaves
    /// its property null, so readers must check before use.
    /// </summary>
    [XmlRoot(ElementName = "Errors")]
    public class Errors
    {
        private Summary _summary;
        private AccountErrors _accountErrors;
        private PartialAccountErrors _partialAccountErrors;
        private MessageErrors _messageErrors;
        private ChatErrors _chatErrors;

        [XmlElement(ElementName = "Summary")]
        public Summary Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        [XmlElement(ElementName = "AccountErrors")]
        public AccountErrors AccountErrors
        {
            get { return _accountErrors; }
            set { _accountErrors = value; }
        }

        [XmlElement(ElementName = "PartialAccountErrors")]
        public PartialAccountErrors PartialAccountErrors
        {
            get { return _partialAccountErrors; }
            set { _partialAccountErrors = value; }
        }

        [XmlElement(ElementName = "MessageErrors")]
        public MessageErrors MessageErrors
        {
            get { return _messageErrors; }
            set { _messageErrors = value; }
        }

        [XmlElement(ElementName = "ChatErrors")]
        public ChatErrors ChatErrors
        {
            get { return _chatErrors; }
            set { _chatErrors = value; }
        }
    }

    [XmlRoot(ElementName = "ChatErrorsSummary")]
    public class ChatErrorsSummary
    {
        private int _chatErrorsCount;

        [XmlElement(ElementName = "ChatErrorsCount")]
        public int ChatErrorsCount
        {
            get { return _chatErrorsCount; }
            set { _chatErrorsCount = value; }
        }
    }

    /// <summary>
    /// AccountErrors and ChatErrors add nothing to ErrorsBase. They exist so each maps to its own
    /// XmlRoot element name.
    /// </summary>
    [XmlRoot(ElementName = "AccountErrors")]
    public class AccountErrors : ErrorsBase
    {
    }

    public class ErrorsBase
    {
        /// <summary>
        /// XmlIgnore keeps the serializer from reading or writing this. After deserialization it
        /// stays null unless code assigns it.
        /// </summary>
        private Dictionary<string, string> _elementsDictionary;

        [XmlIgnore]
        public Dictionary<string, string> ElementsDictionary
        {
            get { return _elementsDictionary; }
            set { _elementsDictionary = value; }
        }
    }

    [XmlRoot(ElementName = "ChatErrors")]
    public class ChatErrors : ErrorsBase
    {
    }

    #endregion error models

    #region File

    /// <summary>
    /// File elements carry a FileType attribute and an ExternalFile child.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class File
    {
        private ExternalFile _externalFile;
        private string _fileType;

        public ExternalFile ExternalFile
        {
            get { return _externalFile; }
            set { _externalFile = value; }
        }

        [XmlAttribute()]
        public string FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }
    }

    [XmlType(AnonymousType = true)]
    public class ExternalFile
    {
        private string _fileName;
        /// <summary>
        /// If the FileSize attribute is absent, the value stays at 0, so a missing size cannot be
        /// told apart from an empty file.
        /// </summary>
        private long _fileSize;
        private string _hash;

        [XmlAttribute()]
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        [XmlAttribute()]
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        [XmlAttribute()]
        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }
    }

    #endregion File

    #region error.csv

    /// <summary>
    /// A row of the Drive error CSV. DriveErrorMap below supplies the header names, so property
    /// names alone do not decide the mapping.
    /// </summary>
    public class DriveCSVError
    {
        private string _documentId;
        private string _documentType;
        private string _fileType;
        private string _errordescription;
        private string _rfc822MessageId;
        private string _driveDocumentId;

        public string DocumentId
        {
            get { return _documentId; }
            set { _documentId = value; }
        }

        public string DocumentType
        {
            get { return _documentType; }
            set { _documentType = value; }
        }

        public string FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }

        public string ErrorDescription
        {
            get { return _errordescription; }
            set { _errordescription = value; }
        }

        public string RFC822MessageId
        {
            get { return _rfc822MessageId; }
            set { _rfc822MessageId = value; }
        }

        public string DriveDocumentId
        {
            get { return _driveDocumentId; }
            set { _driveDocumentId = value; }
        }

        public override string ToString()
        {
            return $"<DriveCSVError DocumentId='{ DocumentId }'  DocumentType='{ DocumentType }' FileType='{ FileType } RFC822MessageId='{ RFC822MessageId } DriveDocumentId='{ DriveDocumentId }' ErrorDescription='{ ErrorDescription }";
        }
    }

    #region Mapping

    /// <summary>
    /// Header names must match the CSV exactly, spaces included. DocumentId maps to "DocId" and
    /// DriveDocumentId maps to "Doc ID", which are two different columns. Optional lets files
    /// without the RFC822 or "Doc ID" columns load, and those properties then stay null. The four
    /// required columns have no Optional, so a file lacking any of them fails to read under
    /// CsvHelper's header validation.
    /// </summary>
    public sealed class DriveErrorMap : ClassMap<DriveCSVError>
    {
        public DriveErrorMap()
        {
            Map(m => m.DocumentId).Name("DocId");
            Map(m => m.DocumentType).Name("Doc Type");
            Map(m => m.FileType).Name("File Type");
            Map(m => m.ErrorDescription).Name("Error Description");
            Map(m => m.RFC822MessageId).Name("RFC822 Message ID").Optional();
            Map(m => m.DriveDocumentId).Name("Doc ID").Optional();
        }
    }

    #endregion Mapping

    #endregion error.csv

    #region MailResult

    /// <summary>
    /// Holds an account and an integer count. It has no ClassMap here, so any CSV binding goes by
    /// the property names Account and Count.
    /// </summary>
    public class DriveCSVResult
    {
        private string _account;
        private int _count;

        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
    }

    #endregion MailResult
}
