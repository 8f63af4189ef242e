namespace mireza.Migration.MigrationProcess.Powershell
{
    using System;
    using mireza.Migration.Core;
    using mireza.Migration.PowerShell.Scripts;

    /// <summary>
    /// Scripts, step names and messages of the PowerShell steps that MigrationPowershellUtil runs
    /// around a migration to Exchange: open the session, check or create each user, close the
    /// session. The scripts use the [!...] replacement variables of PsReplacementVariables.
    /// </summary>
    public static class AppDomainConstants
    {
        /// <summary>The PowerShell assembly the runspaces need; nothing runs without it.</summary>
        public const string ManagedExchangeDllName = "System.Management.Automation";
        public const string AssemblyLoadException = "The PowerShell assembly (" + ManagedExchangeDllName + ") could not be loaded; no PowerShell step can run.";

        public const string SetExecutionPolicyRemoteSigned = "Set-ExecutionPolicy RemoteSigned -Scope Process -Force";
        public const string ValidateSslCertificatePsName = PsReplacementVariables.ValidateSSLCertificates;

        public const string InitScriptStep = "Initialize session";
        public const string PreScriptStep = "Check user";
        public const string UserCreateStep = "Create user";
        public const string FinalizeScriptStep = "Close session";

        public const string PreScriptStatus = "Running the pre-migration PowerShell step";
        public const string NoScript = "No PowerShell script to run.";
        public const string NoUser = "(no user)";

        /// <summary>{0} user, {1} step, {2} the script's output.</summary>
        public const string ScriptResults = "PowerShell results for {0}, step '{1}': {2}";
        /// <summary>{0} step.</summary>
        public const string PsStepExecutedSuccessfully = "PowerShell step '{0}' completed.";
        /// <summary>{0} step, {1} error.</summary>
        public const string PsStep = "PowerShell step '{0}' failed: {1}";
        /// <summary>{0} user, {1} step, {2} error.</summary>
        public const string DomainPowerShellExceptions = "PowerShell error for {0} in step '{1}': {2}";

        /// <summary>Opens the Exchange on-premises session with the administrator's credentials.</summary>
        public static string InitScriptCommand =>
            PreBuiltScripts.CommonExchangeVariablesAndFunctionsOnPremise + Environment.NewLine +
            PreBuiltScripts.CommonFunctions + Environment.NewLine +
            PreBuiltScripts.InitCredentials;

        /// <summary>Opens the Exchange Online session with the application's certificate (OAuth).</summary>
        public static string InitScriptExchangeOnlineOAuthCommand =>
            PreBuiltScripts.CommonExchangeVariablesAndFunctions + Environment.NewLine +
            PreBuiltScripts.CommonFunctions + Environment.NewLine +
            PreBuiltScripts.InitExchangeOnlineSession;

        public static string FinalizeScript => PreBuiltScripts.RemoveExchangeOnlineSessionOnPremise;

        public static string FinalizeScriptExchangeOnline => PreBuiltScripts.RemoveExchangeOnlineSession;

        /// <summary>Fails when the target user has no recipient in the open session.</summary>
        public const string UserExistsScriptCommand =
            "if (-not (Get-Recipient -Identity '" + PsReplacementVariables.UserImportName + "' -ErrorAction SilentlyContinue)) { throw \"User '" + PsReplacementVariables.UserImportName + "' does not exist on the target.\" }";

        /// <summary>Creates the target user's mailbox unless a recipient of that name exists.</summary>
        public const string CreateUserScriptCommand =
            "if (-not (Get-Recipient -Identity '" + PsReplacementVariables.UserImportName + "' -ErrorAction SilentlyContinue)) { " +
            "$userPassword = ConvertTo-SecureString '" + PsReplacementVariables.UserPassword + "' -AsPlainText -Force; " +
            "New-Mailbox -Name '" + PsReplacementVariables.UserGivenName + " " + PsReplacementVariables.UserFamilyName + "' " +
            "-FirstName '" + PsReplacementVariables.UserGivenName + "' -LastName '" + PsReplacementVariables.UserFamilyName + "' " +
            "-MicrosoftOnlineServicesID '" + PsReplacementVariables.UserImportName + "' -Password $userPassword | Out-Null }";
    }

    /// <summary>
    /// Script files, step names and variables of the mailbox delegate steps.
    /// </summary>
    public static class AppDomainExchangeWsConstants
    {
        public const string GetMailDelegatesCommand = "Get-MailDelegates.ps1";
        public const string SetMailDelegatesCommand = "Set-MailDelegates.ps1";
        public const string GetDelegatesStep = "Read mailbox delegates";
        public const string SetDelegatesStep = "Write mailbox delegates";
        public const string DelegateUserPsName = "[!delegate-user]";
        public const string DelegateTypePsName = "[!delegate-type]";
    }
}
