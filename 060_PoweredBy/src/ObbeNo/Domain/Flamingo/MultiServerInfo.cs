/*
 * Describes one server in a multi-server setup: its role, host names, version and two Windows
 * settings.
 */
namespace PoweredBy.Domain.Flamingo
{
    public class MultiServerInfo
    {
        public bool IsPrimary { get; set; }
        
        /// <summary>
        /// Gives the primary's host name, which lets a secondary locate it.
        /// </summary>
        public string PrimaryHostName { get; set; }

        public string HostName { get; set; }

        public string Version { get; set; }

        public bool WindowsUpdateDisabled { get; set; }

        public bool WindowsDefenderInstalled { get; set; }
    }
}
