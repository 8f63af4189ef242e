namespace mireza.Migration.PowerShell
{
    /// <summary>
    /// Names of the engine properties that PowerShellExecuter turns into script variables
    /// ("Computername" becomes $computername, the passwords become the credential variables).
    /// </summary>
    public static class Engines
    {
        public static class eProperties
        {
            public const string Computername = "Computername";
            public const string Destinationcomputername = "Destinationcomputername";
            public const string Uncfilesharepath = "Uncfilesharepath";
            public const string Sourcepassword = "Sourcepassword";
            public const string Sourceusername = "Sourceusername";
            public const string Destinationpassword = "Destinationpassword";
            public const string Destinationusername = "Destinationusername";
            public const string AutoMove = "AutoMove";
            public const string NoTask = "NoTask";
            public const string NoRestart = "NoRestart";
            public const string HealthProbe = "HealthProbe";
            public const string AuthenticationContext = "AuthenticationContext";
        }
    }
}
