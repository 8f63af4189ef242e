/*
 * Holds advanced IMAP export options: security and authentication mode, test account credentials,
 * special folder names, message ID generation, folder prefix removal, replacement pairs, and
 * connect and read timeouts. Each is bound by an Imap-prefixed ConfigurationMap key.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ImapExportAdvanced
    {
        /// <summary>
        /// The key is ImapSSL while the property is named StartTls. Configuration lookups go by the
        /// key.
        /// </summary>
        [ConfigurationMap("ImapSSL")]
        public bool StartTls { get; set; }

        [ConfigurationMap("ImapAuthentication")]
        public ImapAuthentication AuthenticationType { get; set; }

        [ConfigurationMap("ImapTestName")]
        public string TestName { get; set; }

        [ConfigurationMap("ImapTestPassword")]
        public string TestPassword { get; set; }

        [ConfigurationMap("ImapSpecialFolderNames")]
        public List<string> SpecialFolderNames { get; set; }

        [ConfigurationMap("ImapAutoMessageIds")]
        public bool AutoMessageIDs { get; set; }

        [ConfigurationMap("ImapRemovePrefix")]
        public string RemoveLabelPrefix { get; set; }

        /// <summary>
        /// A list of NameValueStringPair entries that stays null until assigned.
        /// </summary>
        [ConfigurationMap("ImapReplacementStrings")]
        public List<NameValueStringPair> ReplaceFolderStrings { get; set; }

        /// <summary>
        /// Both timeouts are ints that start at 0, and no unit is given here.
        /// </summary>
        [ConfigurationMap("ImapServerConnectTimeout")]
        public int ServerConnectTimeout { get; set; }

        [ConfigurationMap("ImapServerReadTimeout")]
        public int ServerReadTimeout { get; set; }
    }
}
