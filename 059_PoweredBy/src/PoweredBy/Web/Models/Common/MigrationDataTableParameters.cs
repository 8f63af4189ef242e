using System;

namespace PoweredBy.Web.Models.Common
{
    /// <summary>
    ///     Migration results table paremeters.
    /// </summary>
    public class MigrationDataTableParameters : BaseDataTableParameters
    {
        /// <summary>
        ///     Specific configuration id to be queryed.
        /// </summary>
        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }

        /// <summary>
        ///     Specific archive id to be queryed 
        /// </summary>
        [ConfigBinding(ColumnRole.ArchiveId)]
        public int ArchiveId { get; set; }

        /// <summary>
        ///     Query only waiting migration items if true.
        /// </summary>
        public bool Waiting { get; set; }

        /// <summary>
        ///     Query only in progress migration items if true.
        /// </summary>
        public bool InProgress { get; set; }

        /// <summary>
        ///     Query only completed migration items if true.
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        ///     Query only failed migration items if true.
        /// </summary>
        public bool Failed { get; set; }
    }
}
