/*
 * Source configuration id, new name, an import-items copy flag and tags as one string.
 */
using System;

namespace PoweredBy.Web.Models.Connections.Batches
{
    public class BatchConfigCopyModel
    {
        public Guid OriginalConfigurationId { get; set; }
        public string Name { get; set; }
        public bool CopyImportItems { get; set; }
        public string Tags { get; set; }
    }
}
