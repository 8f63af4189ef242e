namespace mireza.Migration.Zimbra
{
    /// <summary>
    /// Names of the Zimbra SOAP elements, attributes, search types and flag letters that the
    /// exporters read (as the Zimbra SOAP API documents them).
    /// </summary>
    internal static class ZimbraConstants
    {
        /// <summary>Namespace of the admin responses that list accounts and calendar resources.</summary>
        public const string ZIMBRA_NS_ACCOUNT = "urn:zimbraAdmin";

        public const string ELEMENT_ACCOUNT = "account";
        public const string ELEMENT_CALENDAR_RESOURCE = "calresource";
        public const string ELEMENT_ATTRIBUTE = "a";
        public const string ELEMENT_MAIL_ITEM = "m";
        public const string ELEMENT_APPOINTMENT = "appt";
        public const string ELEMENT_CONTACT = "cn";
        public const string ELEMENT_TASK = "task";
        public const string ELEMENT_SUBJECT = "su";
        public const string ELEMENT_TAG = "tag";
        public const string ELEMENT_METADATA = "meta";
        /// <summary>The search response, whose "more" attribute tells whether another page follows.</summary>
        public const string ELEMENT_PAGINATION = "SearchResponse";
        /// <summary>The GetMsg response, whose first child is the message.</summary>
        public const string ELEMENT_MESSAGE = "GetMsgResponse";

        /// <summary>Name attribute of an "a" (attribute) element; account and tag elements name themselves with "name".</summary>
        public const string ATTR_NAME = "n";
        public const string ATTR_ID = "id";
        public const string ATTR_FLAGS = "f";
        public const string ATTR_TAGS = "t";
        public const string ATTR_SIZE = "s";
        public const string ATTR_PARENT_ID = "l";
        public const string ATTR_DATE = "d";
        /// <summary>The item UID of appointments, tasks and contacts in search results.</summary>
        public const string ATTR_MSG_ID = "uid";
        public const string ATTR_MORE = "more";

        public const string ITEM_TYPE_MESSAGE = "message";
        public const string ITEM_TYPE_APPOINTMENT = "appointment";
        public const string ITEM_TYPE_CONTACT = "contact";
        public const string ITEM_TYPE_TASK = "task";

        public const string FLAG_UNREAD = "u";
        public const string FLAG_FLAGED = "f";
        public const string FLAG_PRIORITY = "!";
    }
}
