namespace mireza.Migration.Google
{
    /// <summary>
    /// Texts the older GData base matches in service replies.
    /// </summary>
    partial class GMailBase
    {
        /// <summary>Reply text of an insert whose entry is already there (not an error for ACL shares).</summary>
        protected const string AlreadyExistsText = "already exists";

        /// <summary>Reply text of a share to a scope the service reports as existing but unknown.</summary>
        protected const string NotFoundAlreadyExistsText = "Entity Exists";
    }

    /// <summary>Names in GData feeds and in the GData error XML.</summary>
    internal static class GDataParserSource
    {
        /// <summary>Relation of the link to a feed's next page.</summary>
        public const string Next = "next";

        /// <summary>Start of a GData error document.</summary>
        public const string ErrorOpen = "<errors";

        /// <summary>Element holding an error's code.</summary>
        public const string Error = "code";

        /// <summary>Element holding an error's internal reason.</summary>
        public const string Internalreason = "internalReason";
    }

    /// <summary>Texts of the older Gmail/GData services.</summary>
    internal static class Globalization
    {
        internal static class Gsm
        {
            /// <summary>Logger name of the GData base, and the separator between joined error parts.</summary>
            public const string REPLACE_IN_SOURCE = " | ";

            public const string ERROR_PROCESSING = "Error processing the batch entry";

            /// <summary>Part of a batch interrupt reason saying the service is not running for the domain.</summary>
            public const string SERVICE_RUNNING = "not running";

            public const string CHECK_GMAIL_API = " (check that the Gmail API is enabled for the domain)";
        }
    }
}
