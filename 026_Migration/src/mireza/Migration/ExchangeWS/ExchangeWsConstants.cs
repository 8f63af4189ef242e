namespace mireza.Migration.ExchangeWS
{
    // Constant tables of the Exchange WS part whose source files were missing; written from the
    // callers. Values marked "chosen" are not known from the sources.

    /// <summary>Texts, keys and field names the Exchange WS importer/exporter use.</summary>
    public static class ConstantStrings
    {
        /// <summary>EWS URL used when autodiscover gives none (chosen: Office 365's endpoint).</summary>
        public const string EWsPlaceholder = "https://outlook.office365.com/EWS/Exchange.asmx";
        /// <summary>Column the stored rows of an import name are found by (InternalBase.UserId).</summary>
        public const string PathField = "UserId";
        /// <summary>Column marking the rows that AttachmentImportMessage stored for item attachments.</summary>
        public const string LatestField = "IsAttachment";
        public const string ERROR_RECORDED_CALENDAR_MIGRATION_CLEANUP = "Cleaning up the recorded calendar migration failed: {0}";
        public const string MailDelegateExportError = "Exporting mailbox delegates failed: ";
        public const char CommaChar = ',';
        public const string AtSign = "@";
        public const string SendOnBehalfNotExpectedFormat = "Send-on-behalf delegate {0} is not in the expected format; skipped";
        public const string ItemAlreadyHadBeenHandledKey = "Item {0} had already been handled";
    }

    /// <summary>Pieces of the EWS CreateItem SOAP request MailMessage/ExchangeItemUploader write
    /// around a message's base64 MIME content (see MailMessage.GetStartMessageFragment/
    /// GetEndMessageFragment), and the storage key of exported delegates.</summary>
    public static class BackendConstants
    {
        /// <summary>{0} RequestServerVersion, {1} impersonation header (or empty), {2} folder id,
        /// {3} folder change key. Ends inside the MimeContent element.</summary>
        public const string CreateMessage =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
            "xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\" " +
            "xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\">" +
            "<soap:Header><t:RequestServerVersion Version=\"{0}\" />{1}</soap:Header>" +
            "<soap:Body><m:CreateItem MessageDisposition=\"SaveOnly\">" +
            "<m:SavedItemFolderId><t:FolderId Id=\"{2}\" ChangeKey=\"{3}\" /></m:SavedItemFolderId>" +
            "<m:Items><t:Message><t:MimeContent CharacterSet=\"UTF-8\">";

        /// <summary>{0} SMTP address of the impersonated mailbox.</summary>
        public const string CreateMessageImpersonation =
            "<t:ExchangeImpersonation><t:ConnectingSID><t:PrimarySmtpAddress>{0}</t:PrimarySmtpAddress></t:ConnectingSID></t:ExchangeImpersonation>";

        /// <summary>{0} categories element (or empty), {1} importance, {2} extended properties.</summary>
        public const string CreateMessageEnd2 =
            "</t:MimeContent>{0}<t:Importance>{1}</t:Importance>{2}</t:Message></m:Items></m:CreateItem></soap:Body></soap:Envelope>";

        public const string CreateMessageCategoryStart = "<t:Categories>";
        public const string CreateMessageCategory = "<t:String>";
        public const string CreateMessageCategoryEnd = "</t:String>";
        public const string CreateMessageCategoriesEnd = "</t:Categories>";

        /// <summary>Prefix (plus the mailbox user id) of the stored delegate rows.</summary>
        public const string MailDelegatePropertyStorageKey = "MailDelegates_";
    }
}
