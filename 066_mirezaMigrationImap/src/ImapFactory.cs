using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Imap
{
    /// <summary>
    /// Creates the IMAP exporter for a configuration, as the test-connection service asks for it.
    /// </summary>
    public class ImapFactory
    {
        public ImapUserExporter CreateUserExporter(Configuration configuration)
        {
            return new ImapUserExporter(configuration);
        }

        /// <summary>
        /// Logs in with the configured test (or admin) account and returns the folders the server
        /// lists; throws when the server cannot be reached or the login fails.
        /// </summary>
        public List<string> TestConnection(Configuration configuration)
        {
            return CreateUserExporter(configuration).TestConnection();
        }
    }
}
