using System;

namespace PoweredBy.Web.Models.Archive
{
    /// <summary>
    /// The delete archive parameters.
    /// </summary>
    public class DeleteArchiveParameters
    {
        /// <summary>
        /// Gets or sets the configuration Id
        /// </summary>
        [ConfigBinding(ColumnRole.Configuration)]
        public Guid ConfigurationId { get; set; }


        /// <summary>
        /// Gets or sets the archive process id
        /// </summary>
        [ConfigBinding(ColumnRole.Archive)]
        public int ArchiveId { get; set; }
    }
}
