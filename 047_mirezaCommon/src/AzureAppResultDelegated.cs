/*
 * Plain holder of a client id, a client secret and the ScriptResult flag; nothing is validated,
 * and the values start as null or false.
 */
namespace mireza.Common
{
    public class AzureAppResultDelegated
    {
        public AzureAppResultDelegated()
        {
        }

        private string clientId;
        public string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }


        private string clientSecret;

        public string ClientSecret
        {
            get { return clientSecret; }
            set { clientSecret = value; }
        }

        private bool scriptResult;

        public bool ScriptResult
        {
            get { return scriptResult; }
            set { scriptResult = value; }
        }
    }
}
