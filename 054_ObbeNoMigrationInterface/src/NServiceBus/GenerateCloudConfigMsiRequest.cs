using ObbeNo.Common.Models;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    public class GenerateCloudConfigMsiRequest : global::NServiceBus.IMessage
    {
        public GenerateCloudConfigMsiParameters Parameters { get; set; }
    }
}
