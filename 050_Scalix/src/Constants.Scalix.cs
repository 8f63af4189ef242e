namespace mireza.Migration.Core
{
    /// <summary>
    /// The Scalix exporters' part of Constants: request pieces of the Scalix web API (as the older
    /// 017 exporters spell them), item classes, and log message templates.
    /// </summary>
    public static partial class Constants
    {
        public const string HTTPMETHOD_GET = "GET";
        public const string URL_SEPARATE_CHAR = "/";
        /// <summary>Listing paging: "&amp;start=1&amp;limit=10" appended to the folder URL.</summary>
        public const string PARAMETER_ENTRY_RANGE = "&start=";
        public const string RANGE_SEPARATOR = "&limit=";
        /// <summary>Element of one entry in a folder listing.</summary>
        public const string ELEMENT = "item";
        /// <summary>Command appended to a message URL to mark it read.</summary>
        public const string URL_MAIL_SET_READ = "read";
        /// <summary>Command appended to a message URL to fetch it as RFC 822 (MIME).</summary>
        public const string PARAMETER_COMMAND_RFC822 = "raw";
        /// <summary>Command appended to an appointment URL to fetch it as iCalendar.</summary>
        public const string URL_CALENDAR_ITEM = "ical";
        public const string INBOX = "Inbox";
        /// <summary>Listing status of a message that has been read.</summary>
        public const string READ_FLAG = "Success";
        public const string ITEM_TYPE_APPOINTMENT = "IPM.Appointment";
        public const string ITEM_TYPE_EMAIL = "IPM.Note";
        public const string ITEM_TYPE_RECEIVED_ITEM = "IPM.Note.Rules.OofTemplate.Microsoft";
        public const string ITEM_TYPE_ANNOTATED_ITEM = "Default Message View";
        public const string ITEM_TYPE_NOTE = "Draft IPM.Note Message View";

        public const string ALREADY_MIGRATED_ITEM = "Scalix: item {0} was migrated before, skipped";
        public const string EXPORT_PROPS_EXCEPTION = "Scalix: could not export the properties of item {0}";
        public const string GET_LISTING_EXCEPTION = "Scalix: could not get the listing {0}: {1}";
        public const string GET_LISTING_EXCEPTION_BATCH = "Scalix: could not get the listing batch {0}: {1}";
        public const string LOG_ERROR_GET_ICAL = "Scalix: could not get the iCalendar of {0}: {1}";
        public const string LOG_ERROR_GET_ICAL_WITH_RETRY = "Scalix: could not get the iCalendar of {0}, retrying: {1}";
        public const string LOG_ERROR_GET_MIME = "Scalix: could not get the content of message {0}";
        public const string LOG_ERROR_PARSING_MESSAGE = "Scalix: could not parse a message entry: {0}";
        public const string LOG_ERROR_PARSING_TASK = "Scalix: could not parse a task entry: {0}";
        public const string LOG_ERROR_SETICAL = "Scalix: could not read the iCalendar of {0}: {1}";
        public const string LOG_ERROR_SETMIME = "Scalix: could not read the content of message {0}: {1}";
        public const string LOG_MAIL_ITEM_URL = "Scalix: retrieving message {0} from {1}";
        public const string LOG_PARSE_MESSAGE_ENTRY = "Scalix: parsing entry {0} of class {1}";
        public const string LOG_PROCESSING_APPT_ENTRY_START = "Scalix: processing appointment {0}";
        public const string LOG_PROCESSING_MESSAGE_ENTRY_START = "Scalix: processing message {0}";
        public const string LOG_SET_READ_FLAG = "Scalix: marking message {0} as read";
        public const string MESSAGE_CONTENT_RETURNED_NULL = "Scalix: no content returned for {0}";
        public const string SCALIX_LIST_EXPORT_URL = "Scalix: listing {0}";
        public const string TRACE_SCALIX_FOLDER_REQUEST_RESULT = "Scalix: folder listing result {0}";
    }
}
