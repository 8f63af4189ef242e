using System;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;

namespace PoweredBy.Web.Models.Common
{
    /// <summary>
    ///     Migration result details table paremeters.
    /// </summary>
    public class MigrationDetailsDataTableParameters : BaseDataTableParameters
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
        ///     Results only for specified user id.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        ///     Filtering by slave id if not null
        /// </summary>
        public string SlaveId { get; set; }

        /// <summary>
        ///     Results only for specified result type.
        /// </summary>
        public MigrationResultType MigrationResultType { get; set; }


        /// <summary>        
        ///     Migration details type
        /// </summary>
        public mireza.Migration.Core.Enums.MigrationType MigrationType { get; set; }

        /// <summary>        
        ///     Is parallel migration mode on
        /// </summary>

        public bool ParallelMigrationMode{ get; set; }

        /// <summary>
        ///     Parallel Migration type
        /// </summary>
        public ParallelMigrationType ParallelMigrationType { get; set; }
    }
}
