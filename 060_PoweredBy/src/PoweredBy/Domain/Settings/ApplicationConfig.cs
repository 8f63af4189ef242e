namespace PoweredBy.Domain.Settings
{
    /// <summary>
    /// Application-level settings; the portal statistics URL defaults to empty.
    /// </summary>
    public class ApplicationConfig
    {
        public ApplicationConfig()
        {

        }

        /// <summary>
        /// Gets or sets the URL for accessing statistical information about the portal.
        /// </summary>
        private string _portalStatisticInfoUrl = string.Empty;
        public string PortalStatisticInfoUrl { get => _portalStatisticInfoUrl; set => _portalStatisticInfoUrl = value; }
    }
}
