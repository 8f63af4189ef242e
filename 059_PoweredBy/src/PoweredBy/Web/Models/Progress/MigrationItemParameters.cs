/*
 * Locates one migration item by configuration and string id, with its parallel migration type;
 * restart parameters extend it.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Web;

namespace PoweredBy.Web.Models.Progress
{
    public class MigrationItemParameters
    {
        [ConfigBinding(ColumnRole.Binary)]
        public Guid ConfigurationId { get; set; }

        public string Id { get; set; }

        public ParallelMigrationType ParallelMigrationType { get; set; }
    }
}
