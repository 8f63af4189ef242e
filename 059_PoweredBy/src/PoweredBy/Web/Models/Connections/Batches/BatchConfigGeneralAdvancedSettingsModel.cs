/*
 * Pairs a configuration id with its general advanced migration settings model.
 */
using System;
using PoweredBy.Domain.ConfigurationModels;

namespace PoweredBy.Web.Models.Connections.Batches
{
    public class BatchConfigGeneralAdvancedSettingsModel
    {
        public Guid Id { get; set; }
        
        public BaseGeneralMigrationAdvancedModel Model { get; set; }
    }
}
