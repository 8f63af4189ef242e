/*
 * Wraps a queue service client, handing out queue wrappers by queue name.
 */
namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface ICloudQueueClientWrapper
    {
        ICloudQueueWrapper GetQueueReference(string queueName);
    }
}
