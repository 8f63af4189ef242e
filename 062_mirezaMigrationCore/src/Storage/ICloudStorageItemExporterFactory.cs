/*
 * Builds an ICloudStorageItemExporter for a user and message type, given the configuration,
 * statistics and an id.
 */
namespace mireza.Migration.Core.Storage
{
    public interface ICloudStorageItemExporterFactory
    {
        ICloudStorageItemExporter BuildCloudStorageItemExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, string id, MessageType messageType);
    }
}
