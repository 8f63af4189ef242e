/*
 * Collects ready-made call descriptions for the executor: embedded script references, the
 * PowerShell function names to call, and factory methods that pair them into
 * PowerShellFunctionContext objects. Each factory lists the scripts to load in order, names the
 * function to call, and maps its arguments to parameter keys, mostly taken from
 * PowerShellConstants. A caller builds a context here and passes it to
 * IPowerShellFunctionExecutor.Execute, which reads the scripts from this assembly's resources and
 * then calls the named function.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.PowerShell.Scripts
{
    /// <summary>
    /// PowerShell scripts and function parameters ready to execute
    /// </summary>
    public static class PowerShellFunctions
    {
        /// <summary>
        /// PowerShell script definitions - embedded resources
        /// </summary>
        public static class Scripts
        {
            /// <summary>
            /// Each reference holds a full manifest resource name. CreateScript puts this class's
            /// namespace in front, so Init-Connection.ps1 becomes
            /// mireza.Migration.PowerShell.Scripts.Init-Connection.ps1, the name the executor
            /// passes to GetManifestResourceStream. The .ps1 file must be embedded under exactly
            /// that name, or the executor throws when it loads it.
            /// </summary>
            public static ScriptReference Init = CreateScript("Init-Connection.ps1");
            public static ScriptReference ApplicationImpersonation = CreateScript("ApplicationImpersonation.ps1");
            public static ScriptReference InitOnPremise = CreateScript("Init-OnPremiseConnection.ps1");
            public static ScriptReference GetUserList = CreateScript("Get-UserList.ps1");
            public static ScriptReference CreateUser = CreateScript("Create-User.ps1");
            public static ScriptReference CreateAzureAdApplication = CreateScript("CreateLocalAdAppWithCertificate.ps1");
            public static ScriptReference MelveViaCertificate = CreateScript("Create-Melvevia-Certificates.ps1");
            public static ScriptReference MelveViaCommon = CreateScript("Create-Melvevia-Common.ps1");
            public static ScriptReference CreateAzureAdDelegatedApplication = CreateScript("CreateLocalAdDelegatedApp.ps1");
            public static ScriptReference CoExistenceGetRelationships = CreateScript("Get-CoExistenceRelationships.ps1");
            public static ScriptReference CoExistenceCreateRelationship = CreateScript("Create-CoExistenceRelationship.ps1");
            public static ScriptReference CoExistenceGetMailContacts = CreateScript("Get-MailContacts.ps1");
            public static ScriptReference WinRmUpgrade = CreateScript("Iwr-WinRM.ps1");
            public static ScriptReference RemoveAzureAdApplication = CreateScript("RemoveLocalAdApp.ps1");

            /// <summary>
            /// Marks the reference as EmbeddedResource, so the executor reads it from the assembly
            /// instead of running Script as inline code.
            /// </summary>
            private static ScriptReference CreateScript(string func)
            {
                return new ScriptReference()
                {
                    Type = ScriptType.EmbeddedResource,
                    Script = typeof(PowerShellFunctions).Namespace + "." + func
                };
            }
        }

        /// <summary>
        /// Keys of the context parameters that a function call carries
        /// </summary>
        public static class Keys
        {
            public const string IS_IMPORT = "IsImport";
            public const string IS_DELEGATED = "IsDelegated";
        }

        /// <summary>
        /// PowerShell functions to call
        /// </summary>
        public static class FunctionNames
        {
            /// <summary>
            /// These strings go to AddCommand after the load scripts have run, so each must name a
            /// command available in that session. Some differ from their script's file name:
            /// CreateAppRegistrationInternal is called after CreateLocalAdAppWithCertificate.ps1 is
            /// loaded.
            /// </summary>
            public const string InitConnection = "Init-Connection";
            public const string ApplicationImpersonation = "Application-Impersonation";
            public const string GetUserList = "Get-UserList";
            public const string CreateAppRegistration = "CreateAppRegistrationInternal";
            public const string CreateAppDelegatedRegistration = "CreateAppDelegatedRegistration";
            public const string CreateUser = "CreateUser";
            public const string CoExistenceGetRelationships = "Get-CoExistenceRelationships";
            public const string CoExistenceCreateRelationship = "Create-CoExistenceRelationship";
            public const string CoExistenceGetMailContacts = "Get-MailContacts";
            public const string WinRMUpgrade = "WinRMUpgrade";
            public const string RemoveAzureAdApplication = "RemoveAzureAdApplication";
        }

        /// <summary>
        /// PowerShell functions to be executed
        /// </summary>
        public static class Contexts
        {
            /// <summary>
            /// Fixed Uri value that GetUserList and CreateUser send, in place of an address from
            /// the caller.
            /// </summary>
            private const string CentralAdminSharepointUrl = "https://central-admin.example";

            /// <summary>
            /// The only factory with ThrowExceptions off, so a failed connection comes back as
            /// Success false with the exception message instead of throwing. The keys Uri,
            /// AdminEmail and AdminPassword bind to the parameters of the same names, and the
            /// password value is masked in the trace log.
            /// </summary>
            public static PowerShellFunctionContext InitConnection(string step, string uri, string email, string password)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.Init },
                    Function = FunctionNames.InitConnection,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.Uri, uri},
                        { PowerShellConstants.AdminEmail, email},
                        { PowerShellConstants.AdminPassword, password }
                    },
                    Step = step,
                    ThrowExceptions = false,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// Loads Init before the impersonation script, both in the same session. These keys are
            /// literals, not constants: uri is always the text default, and nameof gives email and
            /// password, so renaming the C# parameters would also rename the PowerShell parameters.
            /// </summary>
            public static PowerShellFunctionContext ApplicationImpersonation(string step, string email, string password)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.Init, Scripts.ApplicationImpersonation },
                    Function = FunctionNames.ApplicationImpersonation,
                    Parameters = new Dictionary<string, object>()
                    {
                        { "uri", "default" },
                        { nameof(email), email },
                        { nameof(password), password }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// Loads the on-premise initialization script instead of Init, and sends the fixed
            /// central admin address as Uri whatever the caller passes.
            /// </summary>
            public static PowerShellFunctionContext GetUserList(string step, string email, string password)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.InitOnPremise, Scripts.GetUserList },
                    Function = FunctionNames.GetUserList,
                    Parameters = new Dictionary<string, object>()
                        {
                            { PowerShellConstants.Uri, CentralAdminSharepointUrl },
                            { PowerShellConstants.AdminEmail, email},
                            { PowerShellConstants.AdminPassword, password }
                        },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// Loads the common script, then the certificate script, then the app registration
            /// script, in that order, and calls CreateAppRegistrationInternal. The token and
            /// certificatePassword values are masked in the trace log because their keys contain
            /// token and password. azureEnvironment is passed as an int unchanged.
            /// </summary>
            public static PowerShellFunctionContext CreateAzureAdApplication(string step, string token, string certificateFolder, string certificateName,
                                                                             string certificatePassword, string appName, int azureEnvironment)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.MelveViaCommon, Scripts.MelveViaCertificate, Scripts.CreateAzureAdApplication },
                    Function = FunctionNames.CreateAppRegistration,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.AccessToken, token },
                        { PowerShellConstants.CertificateFolder, certificateFolder },
                        { PowerShellConstants.CertificateName, certificateName },
                        { PowerShellConstants.CertificatePassword, certificatePassword },
                        { PowerShellConstants.AppName, appName },
                        { PowerShellConstants.AzureEnvironment, azureEnvironment }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            public static PowerShellFunctionContext CreateAzureAdApplicationDelegated(string step, string redirectUris, string graphToken, string appName = null, int azureEnvironment = 0)
            {
                // Checks the input before any context is built: an empty graph token, or a
                // redirectUris value that StringUtil.IsValidHttpsUrl rejects, throws here in the
                // caller instead of inside PowerShell.
                ThrowIf.Argument.IsEmpty(graphToken, nameof(graphToken));
                if (!StringUtil.IsValidHttpsUrl(redirectUris))
                {
                    throw new ConfigurationException($"Ensure RedirectUris 'https://???' setting is set correctly");
                }

                // A null appName is sent as an empty string so the parameter is still bound.
                // azureEnvironment is 0 when the caller omits it.
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.CreateAzureAdDelegatedApplication },
                    Function = FunctionNames.CreateAppDelegatedRegistration,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.AccessToken, graphToken },
                        { PowerShellConstants.RedirectUris, redirectUris },
                        { PowerShellConstants.AppName, appName ?? string.Empty },
                        { PowerShellConstants.AzureEnvironment, azureEnvironment }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// appIdDelete goes out under the objectId key, not appId, while appId and tenantId
            /// keep keys of their own names. The literal clientSecret key contains secret, so its
            /// value is masked in the trace log.
            /// </summary>
            public static PowerShellFunctionContext RemoveAzureAdApplication(string step, string appId, string appIdDelete, string tenantId, string clientSecret)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.RemoveAzureAdApplication },
                    Function = FunctionNames.RemoveAzureAdApplication,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.AppId, appId },
                        { PowerShellConstants.TenantId, tenantId },
                        { "clientSecret", clientSecret },
                        { PowerShellConstants.ObjectId, appIdDelete }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }
            /// <summary>
            /// Loads Init and then the user script, and sends nine parameters. Uri is the fixed
            /// central admin address, while the admin and user fields come from the caller as
            /// given. Both adminPassword and userPassword are masked in the log because their keys
            /// contain password.
            /// </summary>
            public static PowerShellFunctionContext CreateUser(string step, string adminEmail, string adminPassword, string adminDomain, string userImportName, string userGivenName, string userFamilyName, string userPassword, string userType)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.Init, Scripts.CreateUser },
                    Function = FunctionNames.CreateUser,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.Uri, CentralAdminSharepointUrl },
                        { PowerShellConstants.AdminEmail, adminEmail},
                        { PowerShellConstants.AdminPassword, adminPassword },
                        { PowerShellConstants.AdminDomain, adminDomain },
                        { PowerShellConstants.UserImportName, userImportName },
                        { PowerShellConstants.UserGivenName, userGivenName },
                        { PowerShellConstants.UserFamilyName, userFamilyName },
                        { PowerShellConstants.UserPassword, userPassword },
                        { PowerShellConstants.UserType, userType }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// The three co-existence factories share one shape: Init plus one script, with the
            /// certificate as base64 text alongside appId and organization. A null
            /// certificatePassword becomes an empty string, so a certificate without a password is
            /// sent as an explicit empty value, not null.
            /// </summary>
            public static PowerShellFunctionContext CoExistenceGetRelationships(string step, string certificateString,
                                                                                string appId, string organization, string certificatePassword)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.Init, Scripts.CoExistenceGetRelationships },
                    Function = FunctionNames.CoExistenceGetRelationships,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.CertificateBase64String, certificateString },
                        { PowerShellConstants.AppId, appId },
                        { PowerShellConstants.Organization, organization },
                        { PowerShellConstants.CertificatePassword, certificatePassword ?? string.Empty }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// Takes the same parameters as the get call, plus domain and name for the relationship
            /// to create.
            /// </summary>
            public static PowerShellFunctionContext CoExistenceCreateRelationship(string step, string certificateString,
                                                                       string appId, string organization, string certificatePassword, string domain, string name)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.Init, Scripts.CoExistenceCreateRelationship },
                    Function = FunctionNames.CoExistenceCreateRelationship,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.CertificateBase64String, certificateString },
                        { PowerShellConstants.AppId, appId },
                        { PowerShellConstants.Organization, organization },
                        { PowerShellConstants.CertificatePassword, certificatePassword ?? string.Empty },
                        { PowerShellConstants.Domain, domain },
                        { PowerShellConstants.Name, name }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// Uses the same parameters as CoExistenceGetRelationships; only the loaded script and
            /// the called function differ.
            /// </summary>
            public static PowerShellFunctionContext CoExistenceGetMailContacts(string step, string certificateString,
                                                                                string appId, string organization, string certificatePassword)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.Init, Scripts.CoExistenceGetMailContacts },
                    Function = FunctionNames.CoExistenceGetMailContacts,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.CertificateBase64String, certificateString },
                        { PowerShellConstants.AppId, appId },
                        { PowerShellConstants.Organization, organization },
                        { PowerShellConstants.CertificatePassword, certificatePassword ?? string.Empty }
                    },
                    Step = step,
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }

            /// <summary>
            /// Takes no step argument, so Step is always WinRM. The addresses are joined with
            /// commas: ["a", "b"] becomes the single string "a,b". An empty list gives an empty
            /// string, and a null list makes string.Join throw ArgumentNullException before the
            /// context is built.
            /// </summary>
            public static PowerShellFunctionContext WinRmUpgrade(string installerUrl, IEnumerable<string> ipAddresses, string admin, string password)
            {
                return new PowerShellFunctionContext()
                {
                    LoadScripts = new[] { Scripts.WinRmUpgrade },
                    Function = FunctionNames.WinRMUpgrade,
                    Parameters = new Dictionary<string, object>()
                    {
                        { PowerShellConstants.IpAddresses, string.Join(",", ipAddresses) },
                        { PowerShellConstants.InstallerUrl, installerUrl },
                        { PowerShellConstants.Admin, admin },
                        { PowerShellConstants.Password, password }
                    },
                    Step = "WinRM",
                    ThrowExceptions = true,
                    SetExecutionPolicyUnrestricted = true
                };
            }
        }
    }
}
