/*
 * HAL representation with an upgrade success flag, a failure reason and a TotalConfigsUpgrades
 * count.
 */
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Projects
{
    public class ProjectMigrationStatusModel:Representation
    {
        public bool UpgradeSuccessful { get; set; }
        public string UpgradeFailureReason { get; set; }
        public int TotalConfigsUpgrades { get; set; }
        
    }
}
