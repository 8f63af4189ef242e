namespace mireza.Migration.Core.PowerShell
{
    /// <summary>
    /// Parameters for creating an Azure application that signs in with a certificate: where the
    /// certificate file goes, its name and password, the application name and the Azure cloud.
    /// </summary>
    public class CreateAzureApplicationScriptParams
    {
        public string CertificateFolder { get; set; }

        public string CertificateName { get; set; }

        public string CertificatePassword { get; set; }

        public string AppName { get; set; }

        public AzureEnvironment AzureEnvironment { get; set; }
    }
}
