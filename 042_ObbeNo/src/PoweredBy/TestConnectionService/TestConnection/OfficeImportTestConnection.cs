/*
 * Builds the connection-test actions for an import into Office 365 through Exchange Web Services.
 * Leftover test log files and mapped keys for the application are removed first. The first action
 * then creates an ExchangeWsUserImporter in a captured local that later delegates reuse, so it
 * must run before them. SharePoint checks, a delegated Graph token and scope check, an Office 365
 * group test and an application-permission check are appended depending on the constructor flags
 * and the configuration.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.ExchangeWS;
using mireza.Migration.SharePoint.Common.Authentication;
using mireza.Migration.SharePoint.Common;
using System;
using System.Collections.Generic;
using static NLog.Logger;

namespace PoweredBy.TestConnectionService.TestConnection
{
    public class OfficeImportTestConnection : BaseTestConnection
    {
        protected override string Title => GetLocalizationResource("TestConnection_O365Import_Title");

        /// <summary>
        /// Written into configuration.DestinationConnectionId just before the delegated Graph token
        /// is requested.
        /// </summary>
        private readonly int platformConnectionId;
        /// <summary>
        /// When true, the two SharePoint actions are left out even if the SharePoint test would
        /// otherwise run.
        /// </summary>
        private readonly bool emailSendTestConnection;

        public OfficeImportTestConnection(
            ITestConnectionDependencies dependencies,
            int platformConnectionId,
            bool emailSendTestConnection = false
        ) : base(dependencies)
        {
            this.emailSendTestConnection = emailSendTestConnection;
            this.platformConnectionId = platformConnectionId;
        }
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(OfficeImportTestConnection));
        protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
        {
            try
            {
                // Removes files in the application's data folder whose names match the prefix
                // TestConnection_ followed by the test user name and an underscore. Any failure
                // here or while removing mapped keys is only logged, and the actions are still
                // built.
                FileUtils.DeleteFilesWithPattern(configuration.StorageContext.GetDataFolder(configuration.ApplicationName), "TestConnection_" + configuration.ExchangeWsTestUserName + "_");
                DbAccessFactory.RemoveMappedKeysByApplicationName(configuration.ApplicationName);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to delete test connection logs file user {UserName}", configuration.ExchangeWsTestUserNameExport);
            }

            ExchangeWsUserImporter exchangeConnector = null;
            // Computed once and used twice: it gates the SharePoint actions and is passed to the
            // Office 365 group test.
            var runSharepointTest = _dependencies.MigrationUtil.CheckIsSharePointTestShouldRun(configurationId, configuration, false);

            // This delegate creates the Exchange importer, with the test user's address built from
            // that user name and the domain, and stores it in exchangeConnector. Each later
            // delegate that calls exchangeConnector depends on this one having run first.
            Action validateSharePointAdminUrl = () => exchangeConnector = new ExchangeWsUserImporter(configuration, "TestUser", configuration.ExchangeWsAdminName, configuration.ExchangeWsAdminPassword, AsUserEmailHelper.ImportExportAsEmailAddress(configuration.ExchangeWsTestUserName, configuration.ExchangeWsDomainName, false), configuration.ExchangeWsAdminPassword, null, null);

            Action testSharePointOnlineConnection = () => exchangeConnector.TestConnectionsSharePoint(configuration.ExchangeWsTestUserName);
            Action validateSharePointAdminUrlSharePoint = () => OneDriveHelper.GetCheckSharePointAdminUrl(configuration.ExchangeWsDomainName, configuration.SharePointHybrid, configuration.SharePointAdminUrl);

            var actions = new List<TestAction>
            {
                CreateAction(GetLocalizationResource("TestConnection_O365Import_InitConnectionExchangeOnline"), validateSharePointAdminUrl, true),
                CreateAction("Test Validation Import", () => exchangeConnector.TestConnection(), false),
            };

            // Both SharePoint actions are skipped in email-send mode or when the SharePoint test
            // should not run.
            if (!emailSendTestConnection && runSharepointTest)
            {
                actions.Add(CreateAction(GetLocalizationResource("TestConnection_O365Import_InitConnectionSharePointOnline"), validateSharePointAdminUrlSharePoint, true));
                actions.Add(CreateAction(GetLocalizationResource("TestConnection_O365Import_RunTestSharePointOnline"), testSharePointOnlineConnection, true));
            }

            if (configuration.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.ModernAuthentication)
            {
                actions.Add(CreateAction(GetLocalizationResource("TestConnection_O365Import_RunMicrosoftGraphConnectionDelegated"), () =>
                {
                    // If either the client secret or the delegated client id is empty, the
                    // delegate returns without doing anything, so the action completes without
                    // error.
                    if (!string.IsNullOrEmpty(configuration.MicrosoftGraphClientSecret) && !string.IsNullOrEmpty(configuration.MicrosoftGraphClientIdDelegated))
                    {
                        var parameters = new ObtainGraphAccessTokenParametersDelegated()
                        {
                            Scope = MicrosoftAuthenticationManager.MicrosoftGraphScope(configuration.AzureEnvironment),
                            ClientId = configuration.MicrosoftGraphClientIdDelegated,
                            ClientSecret = configuration.MicrosoftGraphClientSecret,
                            Tenant = configuration.ExchangeWsDomainName!,
                            Environment = configuration.AzureEnvironment
                        };
            
                        // These assignments change the captured configuration before the token
                        // provider reads it, and they stay in effect for any action that runs
                        // afterwards.
                        configuration.MultiServerMigration = true;
                        configuration.SqlConnectionString = _dependencies.ConnectionFactory.ConnectionString;
                        configuration.DatabaseProvider = _dependencies.ConnectionFactory.DatabaseProvider;
                        configuration.DestinationConnectionId = platformConnectionId;
                        configuration.Key = InstanceHelper.GetInstanceId();
            
                        var microsoftGraphOAuthCache = _dependencies.MicrosoftGraphTokenProvider.GetToken(configuration, PlatformType.Office365, parameters.BuildKey());
                        if (microsoftGraphOAuthCache == null)
                        {
                            throw new ObtainTokenAccessException(GetLocalizationResource("ObtainToken_MicrosoftGraph_DelegatedPermission_NullToken"));
                        }
            
                        // The second required scope reuses only the scheme and host of the Graph
                        // scope, so a scope ending in /.default becomes the same scheme and host
                        // followed by /Team.ReadBasic.All; new Uri throws if the scope is not an
                        // absolute URI.
                        var requiredDelegatedScopes = new HashSet<string> { "https://outlook.office.com/EWS.AccessAsUser.All", new Uri(parameters.Scope).GetLeftPart(UriPartial.Authority) + "/Team.ReadBasic.All" };
                        // A non-empty result lists the missing scopes and is reported together
                        // with the delegated client id.
                        var missingDelegatedScopes = _dependencies.MicrosoftGraphTokenProvider.ValidateDelegatedScopes(microsoftGraphOAuthCache.Scope, requiredDelegatedScopes);
                        if (!string.IsNullOrEmpty(missingDelegatedScopes))
                        {
                            throw new ObtainTokenAccessException(GetLocalizationResourceFormat("ObtainToken_MicrosoftGraph_DelegatedPermission_MissingScopes", missingDelegatedScopes, configuration.MicrosoftGraphClientIdDelegated));
                        }
            
                        // Reached only after the token exists and all required scopes are present;
                        // it uses the importer created by the first action.
                        exchangeConnector.TestGetUserDelegated(false);
                    }
                }, false));
            }
            
            if (!string.IsNullOrWhiteSpace(configuration.Office365GroupEmail))
            {
                // Added only when a group email is configured; runSharepointTest is passed through
                // to the group test.
                actions.Add(CreateAction(GetLocalizationResource("TestConnection_O365Import_TestOffice365Group"), () => exchangeConnector.TestO365Group(configuration.Office365GroupEmail, runSharepointTest), true));
            }

            // Application permissions are checked only for Office 365 (OneDrive) imports, with the direction
            // set to migrate in.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                actions.Add(Office365SharedTests.TestGraphApplicationPermissionsToken(configuration, GetLocalizationResource, Direction.Import, SuccessTestMessage, FailedTestMessage));
            }

            return actions;
        }
    }
}
