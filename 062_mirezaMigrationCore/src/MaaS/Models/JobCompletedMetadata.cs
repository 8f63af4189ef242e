/*
 * Common event attributes extended with the migration job type.
 */
namespace mireza.Migration.Core.MaaS.Models
{
    public class JobCompletedMetadata : CommonAttributesMetadata
    {
        public MigrationJobType JobType { get; set; }
    }
}
