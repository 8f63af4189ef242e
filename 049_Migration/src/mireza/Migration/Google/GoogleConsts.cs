namespace mireza.Migration.Google
{
    /// <summary>
    /// Names the Google APIs and Google Vault exports use: Drive roles and scopes, the My Drive folder,
    /// the suffixes and extensions of the files in a Vault export, and keys of its metadata XML.
    /// </summary>
    public static class GoogleConsts
    {
        public const string MyDriveName = "My Drive";
        public const string ROLE_OWNER = "owner";
        public const string ROLE_WRITER = "writer";
        public const string ROLE_READER = "reader";
        public const string SCOPE_USER = "user";

        /// <summary>Domain name given to mail read from a Vault export archive.</summary>
        public const string MyVaultDomain = "vault";

        public const string VaultZipFileExtension = ".zip";
        public const string VaultCsvFileExtension = ".csv";
        public const string VaultMsgFileExtension = ".xml";

        /// <summary>Ends of the names of the CSV reports in a Vault export.</summary>
        public const string MsgCsvSuffixFile = "-results-count.csv";
        public const string MsgCsvLabelFile = "-labels.csv";
        public const string DriveCsvSuffixResultsFile = "-drive-results-count.csv";
        public const string DriveCsvSuffixErrorsFile = "-errors.csv";

        /// <summary>Element of one document in the export's metadata XML.</summary>
        public const string MetaDataDocumentElementKey = "Document";

        /// <summary>Key of an unknown XML element kept aside: {0} = element name, {1} = a new Guid.</summary>
        public const string GoogleVault_UnKnown_XmlElement = "{0}_{1}";

        /// <summary>Appended to a message id to key the message's attachments.</summary>
        public const string IdMessageAttachmentSuffix = "_attachments";
    }
}
