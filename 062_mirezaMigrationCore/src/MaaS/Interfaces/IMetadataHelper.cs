using System.Threading.Tasks;
using mireza.Migration.Core.MaaS.Models;

namespace mireza.Migration.Core.MaaS.Interfaces
{
   /// <summary>
   /// Interface for a object that support the helper method for getting and composing Metadata
   /// </summary>
   public interface IMetadataHelper
   {
      /// <summary>
      /// Gets the metadata statistics details asynchronous.
      /// </summary>
      /// <param name="domain">The domain.</param>
      /// <param name="id">The identifier.</param>
      /// <returns></returns>
      Task<MetadataStatisticsDetails> GetStatisticsDetailsAsync(string domain, string id);

      /// <summary>
      /// trackingData and defaultPublisher are optional and default to null.
      /// </summary>
      Task<JobCompletedMetadata> GetMetadataAttributesAsync(
         string id,
         MigrationCompletedTrackingMetadata trackingData = null,
         string defaultPublisher = null);

      /// <summary>
      /// The synchronous counterpart that returns common attributes, the same type the publish
      /// methods take.
      /// </summary>
      CommonAttributesMetadata GetMetadataAttributes();
   }

   /// <summary>
   /// Interface for object responsible to publish migration data the metadata.
   /// </summary>
   public interface IMetadataPublisher
   {
      /// <summary>
      /// Publishes the migration completed asynchronous.
      /// </summary>
      /// <param name="migrationMetadata">The migration metadata.</param>
      /// <param name="attributesMetadata">The attributes metadata.</param>
      /// <returns></returns>
      Task PublishMigrationCompletedAsync(
         IMigrationCompletedMetadata migrationMetadata,
         CommonAttributesMetadata attributesMetadata);

      /// <summary>
      /// Publishes the individual migration completed to export bucket asynchronous.
      /// </summary>
      /// <param name="itemMetadata">The item metadata.</param>
      /// <param name="attributesMetadata">The attributes metadata.</param>
      /// <returns></returns>
      Task PublishMigrationItemCompletedAsync(
         IItemMetadata itemMetadata,
         CommonAttributesMetadata attributesMetadata);

      void Reinit();
   }

   /// <summary>
   /// Interface for an object responsible to publish migration completed Metadata.
   /// </summary>
   public interface IMigrationCompletedEventPublisher
   {
      /// <summary>
      /// Migrations the item completed.
      /// </summary>
      /// <param name="configuration">The configuration.</param>
      /// <param name="userId">The user identifier.</param>
      /// <param name="item">The item.</param>
      /// <param name="importedId">The imported identifier.</param>
      /// <param name="messageType">Type of the message.</param>
      /// <param name="sourceUserType">Type of the source user.</param>
      void MigrationItemCompleted(
         Configuration configuration,
         string userId,
         object item,
         string importedId,
         MessageType messageType,
         UserType sourceUserType);

      /// <summary>
      /// Migrations the wave completed.
      /// </summary>
      /// <param name="domain">The domain.</param>
      /// <param name="migrationMetadata">The migration metadata.</param>
      /// <param name="trackingData">The tracking data.</param>
      /// <param name="defaultPublisher">The default publisher.</param>
      void MigrationCompleted(
         string domain,
         IMigrationCompletedMetadata migrationMetadata,
         MigrationCompletedTrackingMetadata trackingData = null,
         string defaultPublisher = null);
   }

   /// <summary>
   /// Id, State, StateDetails, FailureReason, CompletedOnDateTimeUtc and PubSubTopicSettings are
   /// read-only. Details, JobType and IsTeamDrive can be set after creation.
   /// </summary>
   public interface IMigrationCompletedMetadata
   {
      /// <summary>
      /// Gets the identifier.
      /// </summary>
      string Id { get; }

      /// <summary>
      /// Gets the state.
      /// </summary>
      MigrationState State { get; }

      /// <summary>
      /// Gets the state details.
      /// </summary>
      string StateDetails { get; }

      /// <summary>
      /// Gets the failure reason.
      /// </summary>
      MigrationFailureReason FailureReason { get; }

      /// <summary>
      /// Gets the completed on date time UTC.
      /// </summary>
      System.DateTime CompletedOnDateTimeUtc { get; }

      /// <summary>
      /// Gets or sets the details.
      /// </summary>
      MetadataStatisticsDetails Details { get; set; }

      /// <summary>
      /// Gets or sets the type of the job.
      /// </summary>
      MigrationJobType JobType { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this instance is team drive.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is team drive; otherwise, <c>false</c>.
      /// </value>
      bool IsTeamDrive { get; set; }

      /// <summary>
      /// Converts to json.
      /// </summary>
      /// <returns></returns>
      string ToJson();

      (string TopicId, string TopicName) PubSubTopicSettings { get; }
   }
}
