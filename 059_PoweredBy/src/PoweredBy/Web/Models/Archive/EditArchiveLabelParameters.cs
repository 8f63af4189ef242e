using System;

namespace PoweredBy.Web.Models.Archive
{
    /// <summary>
    /// The edit archive label parameters.
    /// </summary>
    public class EditArchiveLabelParameters
    {
        /// <summary>
        /// Gets or sets the configuration ID
        /// </summary>
        [ConfigBinding(ColumnRole.Configuration)]
        public Guid ConfigurationId { get; set; }


        /// <summary>
        /// Gets or sets the archive process id
        /// </summary>
        [ConfigBinding(ColumnRole.Archive)]
        public int ArchiveId { get; set; }

        /// <summary>
        /// Gets or sets the label for the archive
        /// </summary>
        public string LabelValue { get; set; }
    }
}
