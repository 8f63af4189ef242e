/*
 * Provides a reusable Microsoft Graph application-permission check for test-connection classes.
 * The returned TestAction's delegate builds an authentication manager from the configuration and
 * reads permissions from the token. It passes when that list is empty and otherwise throws a
 * TestConnectionException naming the entries. Any exception is logged and rethrown, so the caller
 * still sees the failure.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.SharePoint.Common.Authentication;
using System;
using System.Linq;
using static NLog.Logger;

namespace PoweredBy.TestConnectionService.TestConnection
{
    public class Office365SharedTests
    {
        public Office365SharedTests()
        {

        }
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(Office365SharedTests));

        public static TestAction TestGraphApplicationPermissionsToken(Configuration configuration, Func<string, string> getLocalizationResource, Direction direction, string successTestMessage, string failedTestMessage)
        {
            return new TestAction
            {
                Action = () =>
                {
                    try
                    {
                        // Only Direction.Export makes the resolver work on the export side; every
                        // other direction passes false.
                        var authenticationManager = new MicrosoftAuthenticationManager(new mireza.Migration.SharePoint.Common.ConfigurationResolver(configuration, direction == Direction.Export));
                        var missingPermissions = authenticationManager.GetGraphApplicationPermissionsFromToken();
                        if (!missingPermissions.Any())
                        {
                            return;
                        }
                        string missingPermissionsMessage = getLocalizationResource("TestConnection_Office365_MicrosoftGraph_MissingApplicationScopes");
                        // For entries A and B, the localized template receives "A,\r\nB", and a
                        // trailing line break is appended; the status is Error.
                        throw new TestConnectionException(String.Format(missingPermissionsMessage, String.Join(",\r\n", missingPermissions.Select(s => s))) + "\r\n", TestConnectionStatus.Error);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "TestGraphToken");
                        throw;
                    }
                },
                Title = getLocalizationResource("TestConnection_Office365_MicrosoftGraph_Title"),
                SuccessMessage = successTestMessage,
                ErrorMessage = failedTestMessage,
                IsCritical = false
            };
        }
    }
}
