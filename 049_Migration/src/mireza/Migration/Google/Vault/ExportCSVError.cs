/*
 * Holds one row of an export error CSV as five string properties. ExportCSVErrorMap tells
 * CsvHelper which column header fills each property when the file is read.
 */
using CsvHelper.Configuration;

namespace mireza.Migration.Google.Vault
{
    public class ExportCSVError
    {
        private string _documentId;
        private string _documentType;
        private string _fileType;
        private string _description;
        private string _rfc822MessageId;

        public ExportCSVError()
        {
            
        }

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
            get { return _description; }
            set { _description = value; }
        }

        public string RFC822MessageId
        {
            get { return _rfc822MessageId; }
            set { _rfc822MessageId = value; }
        }

        /// <summary>
        /// Produces one tab-separated line for logging. Null properties show as empty text after
        /// their labels, and the description comes last with no label.
        /// </summary>
        public override string ToString()
        {
            return $"ID: {DocumentId}\tType: {this.DocumentType}\tFileType: {FileType}\tMsgId: {RFC822MessageId}\t{ErrorDescription}";
        }

    }


    /// <summary>
    /// The header names here are matched against the CSV column headers, so they must follow the
    /// export's spelling, spaces included. Renaming a property needs no change, because the lambdas
    /// follow it.
    /// </summary>
    public sealed class ExportCSVErrorMap : ClassMap<ExportCSVError>
    {
        public ExportCSVErrorMap()
        {
            Map(mm => mm.DocumentId).Name("Document Id");
            Map(mm => mm.DocumentType).Name("Document Type");
            Map(mm => mm.FileType).Name("File Type");
            Map(mm => mm.ErrorDescription).Name("Error Description");
            Map(mm => mm.RFC822MessageId).Name("RFC822 Message Id");
        }
    }
}
