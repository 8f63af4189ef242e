/*
 * Picks the ITestConnection implementation for a platform: source testers by export platform and
 * destination testers by import platform. Each method tries explicit cases first, then the
 * Exchange web-services helper, then further cases, and throws NotSupportedException when nothing
 * matches. Every call builds a new tester on the same shared dependencies, and only some testers
 * receive the connection id or the email-send flag.
 */
using mireza.Migration.Core;

namespace PoweredBy.TestConnectionService.TestConnection;

public class TestConnectionFactory
{
    /// <summary>
    /// Handed unchanged to every tester this factory creates.
    /// </summary>
    private readonly ITestConnectionDependencies dependencies;

    public TestConnectionFactory(ITestConnectionDependencies dependencies)
    {
        this.dependencies = dependencies;
    }

    public ITestConnection GetSourceTestingConnection(MigrationPlatformExport platform, int platformConnectionId)
    {
        switch (platform)
        {
            case MigrationPlatformExport.GoogleAppsMigration:
                return new GoogleExportTestConnection(this.dependencies);

            case MigrationPlatformExport.Zimbra:
                return new ZimbraTestConnection(dependencies);

            case MigrationPlatformExport.Imap:
                return new GenericImapTestConnection(dependencies);
        }

        // Runs only after the first switch, so GoogleAppsMigration, Zimbra and Imap keep their own
        // testers whatever the helper would answer for them.
        if (PlatformVersionHelper.IsExchangeWSExportPlatform(platform))
        {
            return new OfficeExportTestConnection(this.dependencies);
        }

        switch (platform)
        {
            case MigrationPlatformExport.Dropbox:
                // Dropbox and Box are the only source testers given platformConnectionId; for
                // every other export platform the argument is ignored.
                return new DropboxExportTestConnection(this.dependencies, platformConnectionId);

            case MigrationPlatformExport.Box:
                return new BoxTestConnection(this.dependencies, platformConnectionId);

            // All three SharePoint versions share one tester.
            case MigrationPlatformExport.SharePoint2013:
            case MigrationPlatformExport.SharePoint2010:
            case MigrationPlatformExport.SharePoint2016:
                return new SharePointTestConnection(this.dependencies);

            case MigrationPlatformExport.AzureStorage:
                return new AzureStorageExportTestConnection(this.dependencies);

            case MigrationPlatformExport.AmazonStorage:
                return new AmazonStorageExportTestConnection(this.dependencies);

            case MigrationPlatformExport.GoogleCloudStorage:
                return new GoogleCloudStorageExportTestConnection(this.dependencies);

            case MigrationPlatformExport.GoogleVault:
                return new GoogleVaultExportTestConnection(this.dependencies);

            case MigrationPlatformExport.GoogleTakeout:
                return new GoogleTakeoutExportTestConnection(this.dependencies);
        }

        // Reached by any export value that neither switch nor the Exchange helper matches, for
        // example an enum member with no case here.
        throw new NotSupportedException();
    }

    public ITestConnection GetDestinationTestingConnection(MigrationPlatformImport platform, int platformConnectionId, bool emailSendTestConnnection = false)
    {
        switch (platform)
        {
            case MigrationPlatformImport.GoogleApps:
                // The second argument is false for GoogleApps and true for GoogleVault; that flag is the
                // only difference between the two.
                return new GoogleImportTestConnection(this.dependencies, false, emailSendTestConnnection);

            case MigrationPlatformImport.GoogleVault:
                return new GoogleImportTestConnection(this.dependencies, true, emailSendTestConnnection);
        }

        // As on the export side, the two Google cases above are checked before this helper.
        if (PlatformVersionHelper.IsExchangeWSImportPlatform(platform))
        {
            // The only destination tester given platformConnectionId; the storage testers below
            // receive neither the id nor the email-send flag.
            return new OfficeImportTestConnection(this.dependencies, platformConnectionId, emailSendTestConnnection);
        }

        switch (platform)
        {
            case MigrationPlatformImport.AzureStorage:
                return new AzureStorageImportTestConnection(this.dependencies);

            case MigrationPlatformImport.AmazonStorage:
                return new AmazonStorageImportTestConnection(this.dependencies);

            case MigrationPlatformImport.GoogleCloudStorage:
                return new GoogleCloudStorageImportTestConnection(this.dependencies);
        }

        throw new NotSupportedException();
    }
}
