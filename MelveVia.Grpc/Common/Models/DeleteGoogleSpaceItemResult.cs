namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The outcome of deleting the space mappings of one requested id.
    /// </summary>
    public class DeleteGoogleSpaceItemResult
    {
        public string ItemId { get; set; }

        public bool Success { get; set; }

        /// <summary>Why the id failed; null on success.</summary>
        public string ExceptionMessage { get; set; }
    }
}
