namespace mireza.Migration.Core
{
    /// <summary>The texts of the Exchange Web Services classes (026).</summary>
    public static partial class Resources
    {
        public static string Api_ExchangeToken_Exception => "No access token could be obtained for Exchange Online";

        /// <summary>Format text: {0} the method that failed.</summary>
        public static string ERROR_TRACE_TEMPLATE => "Error in {0}";

        /// <summary>Format text: {0} the member address.</summary>
        public static string ACL_WARNING_INVALID_XEXAUTH_MEMBER => "Invalid member {0} in the permissions could not be resolved to a user and is skipped";

        /// <summary>Format text: {0} the folder id.</summary>
        public static string MAILRULE_FOLDER_NOT_FOUND => "The folder {0} named by a mail rule was not found";

        public static string ServiceExchangeActionRetrieveUsers => "Retrieving Exchange users";
    }
}
