/*
 * NServiceBus message carrying the GenerateCloudConfigMsiParameters for a cloud config MSI
 * request.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class GenerateCloudConfigMsiRequest : global::NServiceBus.IMessage
    {
        public GenerateCloudConfigMsiParameters Parameters { get; set; }
    }
}
