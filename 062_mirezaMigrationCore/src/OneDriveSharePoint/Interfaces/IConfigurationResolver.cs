/*
 * Exposes resolved OneDrive and SharePoint settings as read-only properties: URLs, admin
 * credentials, authentication method and certificate, client ids, timeouts, page size and retry
 * counts, and Azure storage settings for the migration API.
 */
using System.Net;
using mireza.Common;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IConfigurationResolver
   {
      string SharePointAdminUrl { get; }
      Configuration Configuration { get; }
      string AdminUserName { get; }
      string AdminPassword { get; }
      bool IsExport { get; }
      bool IsSharePointOnPremise { get; }
      ExchangeWSAuthenticationMethod AuthenticationMethod { get; }
      string Domain { get; }
      string CertificatePassword { get; }
      string CertificatePath { get; }
      string ClientId { get; }
      string ClientIdDelegated { get; }
      /// <summary>
      /// Timeout and MicrosoftGraphTimeout are separate, so Graph calls can have their own limit.
      /// </summary>
      int Timeout { get; }
      bool IsModernAuthentication { get; }
      /// <summary>
      /// Uses the System.Net ICredentials type, so it can be given directly to .NET request
      /// objects.
      /// </summary>
      ICredentials Credentials { get; }
      int RetryCount { get; }
      string SharePointMyUrl { get; }
      string SharePointUrl { get; }
      int MicrosoftGraphTimeout { get; }
      int MicrosoftGraphPageSize { get; }
      int MicrosoftGraphRetryCount { get; }
      bool IsSharePointMigrationApi { get; }
      string TestGroupEmail { get; }
      bool CheckIsSharePointTestShouldRun { get; }
      string AzureAccountKey { get; }
      string AzureAccountName { get; }
      SharePointMigrationApiStorage MigrationApiAzureStorage { get; }
      string ClientSecretDelegated { get; }
      AzureEnvironment AzureEnvironment { get; }
   }
}
