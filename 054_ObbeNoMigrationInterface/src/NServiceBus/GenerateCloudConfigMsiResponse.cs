using ObbeNo.Common.Models;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    public class GenerateCloudConfigMsiResponse : ResponseContainer<GenerateCloudConfigMsiResult>
    {
    }
}
