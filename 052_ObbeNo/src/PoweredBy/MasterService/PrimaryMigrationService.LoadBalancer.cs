namespace PoweredBy.MasterService
{
    using System;
    using System.Linq;

    /// <summary>
    /// The portal's "load balancer" commands: a configuration with a schedule is no longer
    /// balanced when it is queued but started by its schedule, and cancelling a schedule gives the
    /// project's configurations back to the balancer. The portal stores and deletes the schedule
    /// entries; the primary takes them up here.
    /// </summary>
    public partial class PrimaryMigrationService
    {
        /// <inheritdoc />
        public void StopLoadBalancer(Guid customerId, Guid projectId, Guid configurationId)
        {
            Logger.Info($"StopLoadBalancer called for customer {customerId}, project {projectId}, configurationId: {configurationId}");
            this.dependencies.ScheduleMigrationManager.Reload(configurationId);
        }

        /// <inheritdoc />
        public void StartLoadBalancer(Guid customerId, Guid projectId)
        {
            Logger.Info($"StartLoadBalancer called for customer {customerId}, project {projectId}");
            var configurationIds = this.dependencies.ConfigurationRepository.GetConfigurationsByProjectId(projectId)
                .Select(c => c.Id)
                .ToList();
            foreach (var configurationId in configurationIds)
            {
                this.dependencies.ScheduleMigrationManager.Reload(configurationId);
            }
        }
    }
}
