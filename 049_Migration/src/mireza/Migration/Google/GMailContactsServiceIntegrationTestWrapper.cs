using mireza.Common;
using mireza.Common.Services.Google;
using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    /// <summary>
    /// A wrapper for methods we only want to expose in integration testing
    /// </summary>
    public class GMailContactsServiceIntegrationTestWrapper
    {
        /// <summary>
        /// Exposes the contacts client only through the shared service interface.
        /// </summary>
        private readonly IGMailService service;

        public GMailContactsServiceIntegrationTestWrapper(Configuration configuration, string email,
            bool export)
        {
            // The export flag is passed straight to the client, which picks the side whose
            // credentials are used.
            var contactsClient = new ContactsClient(configuration, email, export);
            this.service = contactsClient;
        }

        public IGMailService GoogleContactsService => this.service;
    }
}
