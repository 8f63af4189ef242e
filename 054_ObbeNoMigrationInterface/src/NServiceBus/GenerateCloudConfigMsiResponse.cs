/*
 * Wraps a GenerateCloudConfigMsiResult in the shared ResponseContainer for replies.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class GenerateCloudConfigMsiResponse : ResponseContainer<GenerateCloudConfigMsiResult>
    {
    }
}
