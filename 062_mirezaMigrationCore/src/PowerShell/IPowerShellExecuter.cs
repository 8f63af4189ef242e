/*
 * Contract for running PowerShell to list users and to create or remove Azure AD applications,
 * either app-only or delegated. The Generate methods return the script parameter objects for the
 * matching create calls. Executers are IDisposable, so callers dispose of them after use.
 */
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core.PowerShell
{
    public interface IPowerShellExecuter : System.IDisposable
    {
        List<UserConfiguration> GetUserListFlamingo(Configuration configuration, bool isExport = true);
        /// <summary>
        /// azureEnvironment defaults to 0, and certificateFolder and appName default to null.
        /// </summary>
        AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null, int azureEnvironment = 0);
        CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Configuration configuration, string certificateFolder = null, string appName = null);
        void SetExecutionPolicy();
        /// <summary>
        /// Takes a script and name/value string pairs for replacement, and returns a single string.
        /// </summary>
        string PipelineInvokeLegacy(string script, List<NameValueStringPair> replacementVars);
        CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Configuration configuration, string redirectUris, string appName);
        AzureAppResultDelegated CreateAzureAdApplicationDelegated(Configuration configuration, string graphToken, bool isExport, string redirectUris, string appName = null);
        /// <summary>
        /// Takes two app ids, a tenant id and a client secret.
        /// </summary>
        AzureAppResult RemoveAzureAdApplication(string appId, string appIdDelete, string tenantId, string clientSecret);
    }
}
