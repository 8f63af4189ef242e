/*
 * Ties a configuration id to an import platform and its untyped, object-held advanced settings.
 */
using System;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.Connections.Batches
{
    public class BatchConfigDestinationAdvancedSettingsModel
    {
        public Guid Id { get; set; }

        public MigrationPlatformImport Platform { get; set; }
        
        public Object Model { get; set; }
    }
}
