/*
 * Ties a configuration id to an export platform and its untyped, object-held advanced settings.
 */
using System;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.Connections.Batches
{
    public class BatchConfigSourceAdvancedSettingsModel
    {
        public Guid Id { get; set; }

        public MigrationPlatformExport Platform { get; set; }
        
        public Object Model { get; set; }
    }
}
