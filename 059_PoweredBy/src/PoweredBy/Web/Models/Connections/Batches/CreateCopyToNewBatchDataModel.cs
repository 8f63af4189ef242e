namespace PoweredBy.Web.Models.Connections.Batches
{
    using PoweredBy.Web.Helpers;
    using System.Collections.Generic;

    /// <summary>
    ///     The model for returning data for API GET /Connections/EditConfig to display pre-populated data.
    /// </summary>
    public class CreateCopyToNewBatchDataModel
    {
        /// <summary>
        /// With a null or empty tag string ExistingTags stays null rather than an empty list.
        /// </summary>
        public CreateCopyToNewBatchDataModel(string delimitedTags, char delimiter = ',')
        {
            if (!string.IsNullOrEmpty(delimitedTags))
            {
                ExistingTags = BatchConfigTagsUtil.ProcessDelimitedTags(delimitedTags, delimiter);
            }
        }

        /// <summary>
        ///     The name of the destination batch.
        /// </summary>
        public string DestinationName { get; set; }

        /// <summary>
        ///     The name of the source batch.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        ///     List of all the existing batch tags.
        /// </summary>
        public List<string> ExistingTags { get; set; }

        /// <summary>
        /// Returns null, not an empty string, when there are no tags, mirroring the constructor so
        /// a round trip keeps "no tags" as null.
        /// </summary>
        public string DelimitedTags(char delimiter = ',')
        {
            if (this.ExistingTags == null || this.ExistingTags.Count == 0)
            {
                return null;
            }

            return string.Join(delimiter.ToString(), this.ExistingTags);
        }
    }
}
