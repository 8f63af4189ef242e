/*
 * Holds the settings used to obtain a Graph access token as plain read-write properties over
 * private fields: scope, client id and secret, tenant, Azure environment, and a certificate path
 * with its password. Nothing is checked or derived when a value is set. ToString is the only
 * member with logic: it turns the object into JSON with both secrets masked.
 */
namespace mireza.Migration.Core.OAuth.Microsoft {
    using mireza.Migration.Core.OAuth.Microsoft;

    using Newtonsoft.Json;

    using RestSharp;
    public class ObtainGraphAccessTokenParameters {
        private string scope;
        private string clientId;
        private string clientSecret;
        private string tenant;
        private AzureEnvironment environment;
        private string certificatePath;
        private string certificatePassword;

        public string Scope {
            get => this.scope;
            set => this.scope = value;
        }

        public string ClientId {
            get => this.clientId;
            set => this.clientId = value;
        }

        public string ClientSecret {
            get => this.clientSecret;
            set => this.clientSecret = value;
        }

        public string Tenant {
            get => this.tenant;
            set => this.tenant = value;
        }

        public AzureEnvironment Environment {
            get => this.environment;
            set => this.environment = value;
        }

        public string CertificatePath {
            get => this.certificatePath;
            set => this.certificatePath = value;
        }

        public string CertificatePassword {
            get => this.certificatePassword;
            set => this.certificatePassword = value;
        }

        /// <summary>
        /// Json.NET writes every public property here, with ClientSecret and
        /// CertificatePassword masked.
        /// </summary>
        public override string ToString() {
            // A shallow copy is masked, so this instance keeps its real secrets. The copy only
            // gets new string references and never changes the shared ones.
            var copy = (ObtainGraphAccessTokenParameters)this.MemberwiseClone();
            // A null secret stays null, so the JSON still shows which values were never set. Any
            // other value becomes three asterisks, so its length is not revealed either.
            copy.clientSecret = copy.clientSecret == null ? null : "***";
            copy.certificatePassword = copy.certificatePassword == null ? null : "***";
            return JsonConvert.SerializeObject(copy);
        }
    }
}
