namespace PoweredBy.Web.Models.Connections.Batches
{
    using System;

    /// <summary>
    /// Model for copying to a new batch requiring the ConfigurationId
    /// </summary>
    public class UpdateAvailableTagsModel : AvailableTagsModel
    {
        /// <summary>
        /// The id of the configuration batch
        /// </summary>
        public Guid ConfigurationId
        {
            // Identifies which batch's tags are updated; the tag data itself comes from
            // AvailableTagsModel.
            get; set;
        }
    }
}
