namespace PoweredBy.Web.Models.Connections.Batches
{
    using System;

    /// <summary>
    ///     Model for requesting from the server to generate a preview of filtered users found in a specified
    ///     input file (Excel, CSV, or Text).
    ///     NOTE: This should be a validated filename selected from the server GetInputFilesForUserAndEnvironment()
    /// </summary>
    public class PreviewFilteredUsersFromFileModel
    {
        /// <summary>
        ///     Get or set the filename that we will preview.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        ///     Get or set the ConfigurationId used to look up the config and subsequently the filter.
        /// </summary>
        public Guid ConfigurationId { get; set; }

        /// <summary>
        ///     Get or set the number of records to display.
        /// </summary>
        public int Count { get; set; } = 20;
    }
}
