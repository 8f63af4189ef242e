namespace mireza.Migration.PowerShell
{
    /// <summary>A pre-built script or its data could not be found or read.</summary>
    [Serializable]
    public class PowerShellException : Exception
    {
        public PowerShellException(string message) : base(message)
        {
        }

        public PowerShellException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A script ran but reported errors (the message names the script and lists them).</summary>
    [Serializable]
    public class ScriptExecutionException : Exception
    {
        public ScriptExecutionException(string message) : base(message)
        {
        }

        public ScriptExecutionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>Placeholders that the PowerShell executer fills in a script before it runs.</summary>
    public static class PowerShellFunctionConstants
    {
        /// <summary>Replaced by the executer's command id (the same id for every script it runs).</summary>
        public const string Commandid = "[!command-id]";
    }
}
