using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Imports the migration items of a project from its source.
    /// </summary>
    public class ImportMigrationItemsFromSourceRequest : BaseToolsRequest
    {
        public bool Overwrite { get; set; }
    }
}
