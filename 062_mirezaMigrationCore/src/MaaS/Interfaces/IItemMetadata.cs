namespace mireza.Migration.Core.MaaS.Interfaces
{
   /// <summary>
   /// Interface for object that represents information regarding a MaaS item to Metadata
   /// </summary>
   public interface IItemMetadata
   {
      /// <summary>
      /// Id is read-only, while the other members can be set after creation.
      /// </summary>
      string Id { get; }
      string Type { get; set; }
      object Data { get; set; }
      string UserId { get; set; }
      string Domain { get; set; }
   }
}
