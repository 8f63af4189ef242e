/*
 * Holds a fixed set of PowerShell script texts as public static strings. Each one is produced by
 * passing the matching PowerShellConstructors member to PowerShellScriptHelper.GetScript. The
 * strings are computed when the class is initialized, so later reads return the stored text
 * without calling GetScript again.
 */
using mireza.Migration.PowerShell;

namespace mireza.Migration.PowerShell.Scripts
{
    /// <summary>
    /// The class has only field initializers and no static constructor, so the runtime may run them
    /// at any point before first use. An exception from GetScript surfaces as a
    /// TypeInitializationException and makes every field unusable.
    /// </summary>
    public static class PreBuiltScripts
    {
        /// <summary>
        /// Initializers run in the order written, so a failure here stops every later field from
        /// being set.
        /// </summary>
        public static string CommonExchangeVariablesAndFunctions = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.CommonExchangeVariablesAndFunctions);
        public static string CommonExchangeVariablesAndFunctionsOnPremise = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.CommonExchangeVariablesAndFunctionsOnPremise);
        public static string CommonFunctions = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.CommonFunctions);
        public static string InitCredentials = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.InitCredentials);
        public static string InitAzureADSession= PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.InitAzureADSession);
        public static string InitSharePointOnlineSession= PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.InitSharePointOnlineSession);
        public static string ExchangeWrapperScript= PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.ExchangeWrapperScript);
        public static string InitExchangeOnlineSession= PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.InitExchangeOnlineSession);
        /// <summary>
        /// Each field is named after the PowerShellConstructors member it is built from. A new
        /// entry should follow that pairing.
        /// </summary>
        public static string RemoveExchangeOnlineSession = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.RemoveExchangeOnlineSession);
        public static string RemoveExchangeOnlineSessionOnPremise = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.RemoveExchangeOnlineSessionOnPremise);
        public static string RemoveAzureADSession                   = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.RemoveAzureADSession);
        public static string RemoveSharePointOnlineSession          = PowerShellScriptHelper.GetScript(Scripts.PowerShellConstructors.RemoveSharePointOnlineSession);
    }



}
