/*
 * Plain holder of four settable values: a client id, a certificate path and its password, and the
 * ScriptResult flag. Nothing validates them, and they start as null or false.
 */
namespace mireza.Common
{
    public class AzureAppResult
    {
        public AzureAppResult()
        {
        }

        private string clientId;
        public string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        private string certificatePath;

        public string CertificatePath
        {
            get { return certificatePath; }
            set { certificatePath = value; }
        }

        private string certificatePassword;

        public string CertificatePassword
        {
            get { return certificatePassword; }
            set { certificatePassword = value; }
        }

        private bool scriptResult;

        public bool ScriptResult
        {
            get { return scriptResult; }
            set { scriptResult = value; }
        }
    }
}
