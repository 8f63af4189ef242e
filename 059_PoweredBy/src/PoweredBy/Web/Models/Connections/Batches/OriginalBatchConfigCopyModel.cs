namespace PoweredBy.Web.Models.Connections.Batches
{
    using mireza.Migration.Core;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    ///     Model to return when performing a CopyToNewBatch.  This matches with the data bound knockout js binding that allows
    ///     us to match against the migration platform we are copying from and the migration platform we are copying to.
    ///     The source and destination properties may be null.
    /// </summary>
    public class OriginalBatchConfigCopyModel
    {
        /// <summary>
        ///     Get or set the source migration platform we are copying from.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MigrationPlatformExport Source { get; set; }

        /// <summary>
        ///     Get or set the destination migration platform we are copying to.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MigrationPlatformImport Destination { get; set; }

        /// <summary>
        ///     Get or set the Source platform icon
        /// </summary>
        public string SourcePlatformIcon { get; set; }

        /// <summary>
        ///     Get or set the destination platform icon
        /// </summary>

        public string DestinationPlatformIcon { get; set; }

        /// <summary>
        /// List of all the existing batch tags.
        /// </summary>
        public List<string> ExistingTags { get; set; }
    }
}
