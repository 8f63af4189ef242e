using mireza.Common;
using mireza.Migration.PowerShell.Scripts;
using System;
using System.Reflection;

namespace mireza.Migration.PowerShell
{
    /// <summary>
    /// Loads embedded scripts and parses client credentials returned by the scripts.
    /// </summary>
    public static class PowerShellScriptHelper
    {
        /// <summary>
        /// Get embedded PowerShell functions <see cref="PowerShellFunctions" />
        /// </summary>
        /// <param name="scriptName">The script name without the file extension. These are PowerShell files, which are named with hyphen instead of dots</param>
        /// <param name="assembly">Source assembly - default is this assembly</param>
        /// <returns>PowerShell function as string</returns>
        /// <exception cref="PowerShellException"></exception>
        public static string GetScript(string scriptName, Assembly assembly = null)
        {
            if (assembly is null)
            {
                assembly = Assembly.GetExecutingAssembly();
            }

            // Only the short name is passed in. The namespace of PowerShellFunctions is prefixed
            // to form the resource name, for example "Init-Connection.ps1" becomes
            // "<namespace>.Init-Connection.ps1".
            string script = typeof(PowerShellFunctions).Namespace + "." + scriptName;
            using (var stream = assembly.GetManifestResourceStream(script))
            {
                if (stream == null)
                {
                    throw new PowerShellException("Unable to locate script function: " + scriptName);
                }

                using (var reader = new System.IO.StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Parsing result from PowerShell execution - expected result to be "clientId:clientSecret"
        /// </summary>
        public static (string clientId, string clientSecret) ExtractClientIdSecret(string psResult)
        {
            ThrowIf.Argument.IsEmpty(psResult, nameof(psResult));

            // Empty pieces are dropped, so "id:secret" gives two parts and "id:" gives one. Any
            // secret containing a colon gives more than two parts and is rejected below.
            string[] results = psResult.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            if (results == null)
            {
                throw new PowerShellException("Missing get ClientId and Secret from response");
            }
            else if (results.Length != 2)
            {
                throw new PowerShellException($"When getting client/secret from .NET library, it sends back ClientId:ClientSecret - no : character found in response");
            }
            string clientId = results[0];
            string clientSecret = results[1];

            ThrowIf.Argument.IsEmpty(clientId, nameof(clientId));
            ThrowIf.Argument.IsEmpty(clientSecret, nameof(clientSecret));

            return (clientId, clientSecret);
        }


    }
}
