namespace PoweredBy.Web.Common
{
    /// <summary>
    /// Texts the portal writes to its own log (not shown to users).
    /// </summary>
    public static class ServerLogMessage
    {
        public const string ErrorStartingScript = "Error starting the PowerShell script";
    }
}
