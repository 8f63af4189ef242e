namespace PoweredBy.Web.Models
{
    /// <summary>
    ///     Represents model for summarized Connection
    /// </summary>
    public class ConnectionSummaryModel
    {
        /// <summary>
        /// Takes both ends at once; the destination name parameter is stored in DestinationName
        /// last, after the platform fields.
        /// </summary>
        public ConnectionSummaryModel(
            int sourceConnectionId, 
            string sourceDomain,
            string sourceConnectionName, 
            int sourcePlatformId, 
            string sourcePlatformIconUrl,
            int destinationConnectionId, 
            string destinationDomain,            
            string destConnectionName,
            int destinationPlatformId, 
            string destinationPlatformIconUrl)
        {
            SourceConnectionId = sourceConnectionId;
            SourceDomain = sourceDomain;
            SourceName = sourceConnectionName;
            SourcePlatformId = sourcePlatformId;
            SourcePlatformImageUrl = sourcePlatformIconUrl;
            DestinationConnectionId = destinationConnectionId;
            DestinationDomain = destinationDomain;
            DestinationPlatformId = destinationPlatformId;
            DestinationPlatformImageUrl = destinationPlatformIconUrl;
            DestinationName = destConnectionName;
        }

        /// <summary>
        ///     Source connection id.
        /// </summary>
        public int SourceConnectionId { get; }

        /// <summary>
        ///     Source connection domain.
        /// </summary>
        public string SourceDomain { get; }

        /// <summary>
        ///     Source connection name.
        /// </summary>
        public string SourceName { get; }

        /// <summary>
        ///     Source platform id.
        /// </summary>
        public int SourcePlatformId { get; }

        /// <summary>
        /// Source platform icon url, passed in as sourcePlatformIconUrl.
        /// </summary>
        public string SourcePlatformImageUrl { get; }

        /// <summary>
        ///     Destination connection id.
        /// </summary>
        public int DestinationConnectionId { get; }

        /// <summary>
        ///     Destination connection domain.
        /// </summary>
        public string DestinationDomain { get; }
        
        /// <summary>
        ///     Destination connection name.
        /// </summary>
        public string DestinationName { get; }

        /// <summary>
        ///     Destination platform id.
        /// </summary>
        public int DestinationPlatformId { get; }

        /// <summary>
        ///     Destination platform icon url.
        /// </summary>
        public string DestinationPlatformImageUrl { get; }

        /// <summary>
        ///     Get source display name - connection name, or domain.
        /// </summary>
        public string SourceDisplayName
        {
            // Null falls back to the domain, but an empty name does not, since ?? checks only for
            // null.
            get { return SourceName ?? SourceDomain; }
        }

        /// <summary>
        ///     Get destination display name - connection name, or domain.
        /// </summary>
        public string DestinationDisplayName
        {
            // Same rule as the source side: only a null name falls back to the domain.
            get { return DestinationName ?? DestinationDomain; }
        }
    }
}
