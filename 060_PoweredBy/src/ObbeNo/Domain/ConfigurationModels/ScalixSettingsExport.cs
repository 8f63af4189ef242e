using System.Web;

namespace PoweredBy.Domain.ConfigurationModels
{
    using mireza.Migration.Core;

    using PoweredBy.Domain.Attributes;

    using ConnectionProtocol = mireza.Migration.Core.ConnectionProtocol;

    /// <summary>
    /// The scalix settings export settings.
    /// </summary>
    public class ScalixSettingsExport
    {
        /// <summary>
        /// The scalix server address.
        /// </summary>
        [ConfigurationMap("ScalixServerAddress")]
        public string ServerAddress { get; set; }


        /// <summary>
        /// The scalix server names filter. Multiple names may be comma separated
        /// </summary>
        [ConfigurationMap("ScalixServerNames")]
        public string ServerNames { get; set; }

        /// <summary>
        /// The scalix username.
        /// </summary>
        [ConfigurationMap("ScalixUsername")]
        public string Username { get; set; }

        /// <summary>
        /// The scalix password.
        /// </summary>
        [ConfigurationMap("ScalixPassword")]
        public string Password { get; set; }

        /// <summary>
        /// The scalix test username.
        /// </summary>
        [ConfigurationMap("ScalixTestUsername")]
        public string TestUserName { get; set; }

        /// <summary>
        /// The scalix server port.
        /// </summary>
        [ConfigurationMap("ScalixServerPort")]
        public int ServerPort { get; set; }

        /// <summary>
        /// The connection protocol.
        /// </summary>
        [ConfigurationMap("ScalixConnectionProtocol")]
        public ConnectionProtocol ConnectionProtocol { get; set; }
    }

    /// <summary>
    /// Advanced Scalix export flags, each mapped to its own configuration key. All three flags are
    /// false unless set.
    /// </summary>
    public class ScalixSettingsExportAdvanced
    {
        /// <summary>
        /// Gets or sets a value indicating whether export all group members.
        /// </summary>
        [ConfigurationMap("ScalixExportAllGroupMembers")]
        public bool ExportAllGroupMembers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether shared folders.
        /// </summary>
        [ConfigurationMap("ScalixSharedFolders")]
        public bool SharedFolders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether trace scalix folder requests.
        /// </summary>
        [ConfigurationMap("TraceScalixFolderRequests")]
        public bool TraceScalixFolderRequests { get; set; }
    }
}
