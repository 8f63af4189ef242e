/*
 * Builds a connection test for consumer mail sources. The title comes from the export platform
 * given to the constructor. The single login check instead uses the platform stored in the
 * configuration passed to GetActions. Gmail goes through the Google exporter's IMAP check, while
 * IMAP and Outlook share the IMAP exporter's check.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Google;
using mireza.Migration.Imap;

namespace PoweredBy.TestConnectionService.TestConnection
{
    public class ConsumerPlatformTestConnection : BaseTestConnection
    {
        private readonly MigrationPlatformExport _exportPlatform;

        public ConsumerPlatformTestConnection(ITestConnectionDependencies dependencies, MigrationPlatformExport exportPlatform)
            : base(dependencies)
        {
            _exportPlatform = exportPlatform;
        }

        protected override string Title
        {
            get
            {
                switch (_exportPlatform)
                {
                    case MigrationPlatformExport.ConsumerGmail:
                        return GetLocalizationResource("ConsumerPlatformTestConnection_GMailConnectionTitle");
                    case MigrationPlatformExport.Imap:
                        return GetLocalizationResource("ConsumerPlatformTestConnection_IMAPConnectionTitle");
                    case MigrationPlatformExport.ConsumerOutlook:
                        return GetLocalizationResource("ConsumerPlatformTestConnection_OutlookConnectionTitle");
                    // A platform without its own title, such as an unlisted enum value, falls back
                    // to the Gmail title.
                    default:
                        return GetLocalizationResource("ConsumerPlatformTestConnection_GMailConnectionTitle");
                }
            }
        }

        protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
        {
            return new List<TestAction> { CreateAction("ConsumerPlatformTestConnection_MailLoginTest", () =>
                {
                    var migrationPlatform = configuration.MigrationPlatform;

                    // This switch reads configuration.MigrationPlatform rather than
                    // _exportPlatform, so the check chosen here and the title above depend on
                    // separate values.
                    switch (migrationPlatform)
                    {
                        case MigrationPlatformExport.ConsumerGmail:
                            new GoogleUserExporter(configuration).TestConsumerImapConnection();
                            break;
                        case MigrationPlatformExport.Imap:
                        // Outlook has no exporter of its own here and is tested as a plain IMAP
                        // connection.
                        case MigrationPlatformExport.ConsumerOutlook:
                            new ImapUserExporter(configuration).TestConnection();
                            break;
                        default:
                            // For any other platform the action returns without trying a
                            // connection.
                            return;
                    }
                }, false) };
        }
    }
}
