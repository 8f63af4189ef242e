/*
 * Builds one CloudStorageItemExporter per source item from the given configuration, user,
 * statistics, item id and type, so callers obtain exporters only through the factory interface.
 */
namespace mireza.Migration.Core.Storage
{
	public class CloudStorageItemExporterFactory : ICloudStorageItemExporterFactory
	{
		public CloudStorageItemExporterFactory() { }

		#region ICloudStorageItemExporterFactory Members

		public ICloudStorageItemExporter BuildCloudStorageItemExporter(Configuration configuration,
			UserConfiguration userConfiguration, IUserStatistics userStatistics, string id,
			MessageType messageType)
		{
			return new CloudStorageItemExporter(configuration, userConfiguration, userStatistics, id, messageType);
		}

		#endregion ICloudStorageItemExporterFactory Members
	}
}
