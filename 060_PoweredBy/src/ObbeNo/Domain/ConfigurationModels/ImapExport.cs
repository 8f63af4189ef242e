/*
 * Holds the IMAP server address, port and administrator credentials for export, each read under an
 * Imap-prefixed ConfigurationMap key. The port is 0 until set.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ImapExport
    {
        [ConfigurationMap("ImapServerAddress")]
        public string ServerAddress { get; set; }

        [ConfigurationMap("ImapServerPort")]
        public int Port { get; set; }

        [ConfigurationMap("ImapAdminName")]
        public string AdminName { get; set; }

        [ConfigurationMap("ImapAdminPassword")]
        public string AdminPassword { get; set; }
    }
}
