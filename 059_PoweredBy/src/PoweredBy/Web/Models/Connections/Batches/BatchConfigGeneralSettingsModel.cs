/*
 * Pairs a configuration id with its batch general migration settings model.
 */
using System;
using PoweredBy.Domain.ConfigurationModels;

namespace PoweredBy.Web.Models.Connections.Batches
{
    public class BatchConfigGeneralSettingsModel
    {
        public Guid Id { get; set; }
        
        public BatchGeneralMigrationModel Model { get; set; }
    }
}
