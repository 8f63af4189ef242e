/*
 * Builds ready-made PowerShellFunctionContext values for a fixed set of PowerShell functions. Each
 * one pairs a function name with the embedded .ps1 scripts that must run before it and with the
 * named parameters it takes. Contexts takes its script lists from Scripts and its function names
 * from FunctionNames, and Scripts turns a bare file name into a manifest resource reference under
 * this namespace. PreBuiltScripts instead reads a separate set of embedded scripts into strings
 * once, when that class is first touched. ScriptReference describes one script either as inline
 * text or as a resource name that is read at execution time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using NLog;
using mireza.Migration.PowerShell.Scripts;
using System.Reflection;
using System.Management.Automation.Runspaces;


namespace mireza.Migration.PowerShell.Scripts
{
	public static class PowerShellFunctions
	{
		/// <summary>
		/// Every factory here sets SetExecutionPolicyUnrestricted. All but InitConnection set
		/// ThrowExceptions, so their failures propagate out of the executor instead of coming back
		/// as a failed result.
		/// </summary>
		public static class Contexts
		{
			/// <summary>
			/// Loads only Init.ps1. Parameter keys come from nameof, so renaming a C# parameter
			/// renames the PowerShell parameter that is sent, and keys must match the script
			/// function's parameters. With ThrowExceptions false, a failure comes back as Success
			/// false with the exception message in Errors.
			/// </summary>
			public static PowerShellFunctionContext InitConnection(string step, string uri, string email, string password)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.Init },
					Function = FunctionNames.InitConnection,
					Parameters = new Dictionary<string, object>
					{
						{ nameof(uri), uri },
						{ nameof(email), email },
						{ nameof(password), password },
					},
					Step = step,
					ThrowExceptions = false,
					SetExecutionPolicyUnrestricted = true
				};

			/// <summary>
			/// Unlike InitConnection, sends the fixed value "default" for uri instead of a
			/// caller-supplied one. Init.ps1 is listed ahead of the function's own script, so both
			/// run in that order before the function is called.
			/// </summary>
			public static PowerShellFunctionContext ApplicationImpersonation(string step, string email, string password)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.Init, Scripts.ApplicationImpersonation },
					Function = FunctionNames.ApplicationImpersonation,
					Parameters = new Dictionary<string, object>
					{
						{ "uri", "default" },
						{ nameof(email), email },
						{ nameof(password), password },
					},
					Step = step,
					ThrowExceptions = true,
					SetExecutionPolicyUnrestricted = true
				};

			/// <summary>
			/// Same shape as ApplicationImpersonation, with the user-list script and function in
			/// place of the impersonation ones.
			/// </summary>
			public static PowerShellFunctionContext GetUserList(string step, string email, string password)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.Init, Scripts.GetUserList },
					Function = FunctionNames.GetUserList,
					Parameters = new Dictionary<string, object>
					{
						{ "uri", "default" },
						{ nameof(email), email },
						{ nameof(password), password },
					},
					Step = step,
					ThrowExceptions = true,
					SetExecutionPolicyUnrestricted = true
				};

			/// <summary>
			/// Sends nine named parameters, the fixed uri plus the eight caller values. A null
			/// argument is still added as a key with a null value rather than being left out.
			/// </summary>
			public static PowerShellFunctionContext CreateUser(string step, string adminEmail, string adminPassword, string adminDomain,
				string userImportName, string userGivenName, string userFamilyName, string userPassword, string userType)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.Init, Scripts.CreateUser },
					Function = FunctionNames.CreateUser,
					Parameters = new Dictionary<string, object>
					{
						{ "uri", "default" },
						{ nameof(adminEmail), adminEmail },
						{ nameof(adminPassword), adminPassword },
						{ nameof(adminDomain), adminDomain },
						{ nameof(userImportName), userImportName },
						{ nameof(userGivenName), userGivenName },
						{ nameof(userFamilyName), userFamilyName },
						{ nameof(userPassword), userPassword },
						{ nameof(userType), userType },
					},
					Step = step,
					ThrowExceptions = true,
					SetExecutionPolicyUnrestricted = true
				};

			/// <summary>
			/// Uses indexer initializers instead of Add; with indexers a repeated key would
			/// overwrite the earlier value rather than throw.
			/// </summary>
			public static PowerShellFunctionContext CoExistenceGetRelationships(string step, string adminEmail, string adminPassword)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.Init, Scripts.CoExistenceGetRelationships },
					Function = FunctionNames.CoExistenceGetRelationships,
					Parameters =
						new Dictionary<string, object>
						{
							["uri"] = "default",
							[nameof(adminEmail)] = adminEmail,
							[nameof(adminPassword)] = adminPassword
						},
					Step = step,
					ThrowExceptions = true,
					SetExecutionPolicyUnrestricted = true
				};

			/// <summary>
			/// Besides the admin credentials, passes domain and name through under those exact keys
			/// for the relationship being created.
			/// </summary>
			public static PowerShellFunctionContext
				CoExistenceCreateRelationship(string step, string adminEmail, string adminPassword, string domain, string name)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.Init, Scripts.CoExistenceCreateRelationship },
					Function = FunctionNames.CoExistenceCreateRelationship,
					Parameters =
						new Dictionary<string, object>
						{
							["uri"] = "default",
							[nameof(adminEmail)] = adminEmail,
							[nameof(adminPassword)] = adminPassword,
							[nameof(domain)] = domain,
							[nameof(name)] = name
						},
					Step = step,
					ThrowExceptions = true,
					SetExecutionPolicyUnrestricted = true
				};

			/// <summary>
			/// Same parameters as CoExistenceGetRelationships, but it loads the mail-contacts
			/// script and calls the mail-contacts function.
			/// </summary>
			public static PowerShellFunctionContext CoExistenceGetMailContacts(string step, string adminEmail, string adminPassword)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.Init, Scripts.CoExistenceGetMailContacts },
					Function = FunctionNames.CoExistenceGetMailContacts,
					Parameters =
						new Dictionary<string, object>
						{
							["uri"] = "default",
							[nameof(adminEmail)] = adminEmail,
							[nameof(adminPassword)] = adminPassword
						},
					Step = step,
					ThrowExceptions = true,
					SetExecutionPolicyUnrestricted = true
				};

			/// <summary>
			/// This is the only factory that neither loads Init.ps1 nor takes a step name, since
			/// Step is fixed. Addresses are sent as one comma-joined string: {"hostA","hostB"}
			/// becomes "hostA,hostB". An empty sequence gives an empty string, and a null one makes
			/// string.Join throw while the context is being built.
			/// </summary>
			public static PowerShellFunctionContext WinRmUpgrade(string installerUrl, IEnumerable<string> ipAddresses, string admin, string password)
				=> new PowerShellFunctionContext
				{
					LoadScripts = new[] { Scripts.WinRMUpgrade },
					Function = FunctionNames.WinRMUpgrade,
					Parameters =
						new Dictionary<string, object>
						{
							["ipAddresses"] = string.Join(",", ipAddresses),
							[nameof(installerUrl)] = installerUrl,
							[nameof(admin)] = admin,
							[nameof(password)] = password
						},
					Step = "Upgrading WinRM",
					ThrowExceptions = true,
					SetExecutionPolicyUnrestricted = true
				};
		}
		/// <summary>
		/// References are created once during type initialization and the same instances are shared
		/// by every context. These fields are not readonly, so reassigning one changes what all
		/// later contexts load.
		/// </summary>
		public static class Scripts
		{
			public static ScriptReference Init = CreateEmbeddedScriptReference("Init.ps1");
			public static ScriptReference ApplicationImpersonation = CreateEmbeddedScriptReference("ApplicationImpersonation.ps1");
			public static ScriptReference GetUserList = CreateEmbeddedScriptReference("GetUserList.ps1");
			public static ScriptReference CreateUser = CreateEmbeddedScriptReference("CreateUser.ps1");
			public static ScriptReference CoExistenceGetRelationships = CreateEmbeddedScriptReference("CoExistence-Get-Relationship.ps1");
			public static ScriptReference CoExistenceCreateRelationship = CreateEmbeddedScriptReference("CoExistence-Create-Relationship.ps1");
			public static ScriptReference CoExistenceGetMailContacts = CreateEmbeddedScriptReference("CoExistence-Get-Mail-Contacts.ps1");
			public static ScriptReference WinRMUpgrade = CreateEmbeddedScriptReference("WinRMUpgrade.ps1");

			/// <summary>
			/// Prefixes the namespace of PowerShellFunctions, so "Init.ps1" becomes
			/// "mireza.Migration.PowerShell.Scripts.Init.ps1". The executor looks up this exact
			/// name among the assembly's manifest resources, so the .ps1 must be embedded under
			/// that namespace.
			/// </summary>
			private static ScriptReference CreateEmbeddedScriptReference(string scriptName)
				=> new ScriptReference
				{
					Type = ScriptType.EmbeddedResource,
					Script = typeof(PowerShellFunctions).Namespace + "." + scriptName
				};
		}

		/// <summary>
		/// Each value must match the name of a function defined by the loaded scripts. The executor
		/// runs it as a command by this string, so a mismatch surfaces as an exception from Invoke.
		/// </summary>
		public static class FunctionNames
		{
			public const string InitConnection = "Init-Connection";
			public const string ApplicationImpersonation = "Application-Impersonation";
			public const string GetUserList = "Get-UserList";
			public const string CreateUser = "CreateUser";
			public const string CoExistenceGetRelationships = "Get-CoExistenceRelationships";
			public const string CoExistenceCreateRelationship = "Create-CoExistenceRelationship";
			public const string CoExistenceGetMailContacts = "Get-MailContacts";
			public const string WinRMUpgrade = "WinRMUpgrade";

		}

	}
	/// <summary>
	/// Each field reads its script through PowerShellScriptHelper.GetScript during type
	/// initialization, so the first access to any field loads all ten. A missing resource throws
	/// there and surfaces as a TypeInitializationException, and every later access to the type
	/// throws again.
	/// </summary>
	public static class PreBuiltScripts
	{
		public static string CommonExchangeVariablesAndFunctions = PowerShellScriptHelper.GetScript("CommonExchangeVariablesAndFunctions.ps1");
		public static string CommonFunctions = PowerShellScriptHelper.GetScript("Common.ps1");
		public static string InitCredentials = PowerShellScriptHelper.GetScript("Init-Credential.ps1");
		public static string InitAzureADSession = PowerShellScriptHelper.GetScript("Init-AzureADSession.ps1");
		public static string InitSharePointOnlineSession = PowerShellScriptHelper.GetScript("Init-SharePointOnlineSession.ps1");
		public static string ExchangeWrapperScript = PowerShellScriptHelper.GetScript("ExchangeScriptWrapper.ps1");
		public static string InitExchangeOnlineSession = PowerShellScriptHelper.GetScript("Init-ExchangeOnlineSession.ps1");
		public static string RemoveExchangeOnlineSession = PowerShellScriptHelper.GetScript("Remove-ExchangeOnlineSession.ps1");
		public static string RemoveAzureADSession = PowerShellScriptHelper.GetScript("Remove-AzureADSession.ps1");
		public static string RemoveSharePointOnlineSession = PowerShellScriptHelper.GetScript("Remove-SharePointOnlineSession.ps1");
	}
	/// <summary>
	/// The executor reads it this way: when Type is Script, the Script text is run as is; for any
	/// other Type, Script is a manifest resource name read from the chosen assembly.
	/// </summary>
	public class ScriptReference
	{
		public ScriptType Type { get; set; }
		/// <summary>
		/// When EmbeddedScript is a Assembly Manifest Resource name.
		/// Otherwise it is a script.
		/// </summary>
		public string Script { get; set; }
	}
}
