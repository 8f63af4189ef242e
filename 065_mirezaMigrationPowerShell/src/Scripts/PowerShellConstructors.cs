namespace mireza.Migration.PowerShell.Scripts
{
    /// <summary>
    /// File names of the pre-built scripts that PowerShellScriptHelper.GetScript loads (the same
    /// names as the older 014 PowerShellFunctions loads).
    /// </summary>
    public static class PowerShellConstructors
    {
        public const string CommonExchangeVariablesAndFunctions = "CommonExchangeVariablesAndFunctions.ps1";
        public const string CommonExchangeVariablesAndFunctionsOnPremise = "CommonExchangeVariablesAndFunctionsOnPremise.ps1";
        public const string CommonFunctions = "Common.ps1";
        public const string ExchangeWrapperScript = "ExchangeScriptWrapper.ps1";
        public const string InitAzureADSession = "Init-AzureADSession.ps1";
        public const string InitCredentials = "Init-Credential.ps1";
        public const string InitExchangeOnlineSession = "Init-ExchangeOnlineSession.ps1";
        public const string InitSharePointOnlineSession = "Init-SharePointOnlineSession.ps1";
        public const string RemoveAzureADSession = "Remove-AzureADSession.ps1";
        public const string RemoveExchangeOnlineSession = "Remove-ExchangeOnlineSession.ps1";
        public const string RemoveExchangeOnlineSessionOnPremise = "Remove-ExchangeOnlineSessionOnPremise.ps1";
        public const string RemoveSharePointOnlineSession = "Remove-SharePointOnlineSession.ps1";
    }
}
