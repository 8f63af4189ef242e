namespace mireza.Migration.Google
{
    /// <summary>
    /// Start of the item ids that the Drive export writes into the results and the history.
    /// </summary>
    public static class MigrationPrefix
    {
        /// <summary>Shared drive member: TeamDriveAcl_{drive user}{separator}{member}.</summary>
        public const string TeamDriveAcl = "TeamDriveAcl_";

        /// <summary>Result text of a shared drive member: followed by the member's role.</summary>
        public const string ApiProcessedMembership = "Shared drive membership with role ";
    }

    /// <summary>
    /// End of the result texts that the Drive export writes.
    /// </summary>
    public static class MigrationSuffix
    {
        public const string MembershipProcessed = " processed";
    }

    /// <summary>
    /// Keys of the additional attributes that the Drive export hands to the import monitor.
    /// </summary>
    public static class MigrationAttributes
    {
        /// <summary>bool: the default organizers of the shared drives were removed.</summary>
        public const string RemovedMemberExists = "RemovedMemberExists";
    }

    /// <summary>
    /// Separators inside the item keys of the Gmail export.
    /// </summary>
    public static class Delimiters
    {
        /// <summary>Between the Message-ID and the import name in the key of a message.</summary>
        public const string IdValidationDelimiter = "|";
    }

    /// <summary>
    /// Result texts of the Drive import.
    /// </summary>
    public static class DefaultMessages
    {
        public const string ImportProcessSucessfulMessage = "Imported successfully";
    }
}
