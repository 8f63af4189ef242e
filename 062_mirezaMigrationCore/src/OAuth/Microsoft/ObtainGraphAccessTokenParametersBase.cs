/*
 * Shared Graph token request fields; each subclass builds its own cache key from these plus its
 * own fields.
 */
namespace mireza.Migration.Core.OAuth.Microsoft
{
    using Newtonsoft.Json;
    using System;

    public abstract class ObtainGraphAccessTokenParametersBase
    {
        public string Scope { get; set; }

        public string ClientId { get; set; }

        public string Tenant { get; set; }

        public AzureEnvironment Environment { get; set; }

        /// <summary>
        /// Subclass fields such as ClientSecret, RefreshToken or CertificatePassword are left out
        /// of this output.
        /// </summary>
        public override string ToString()
        {
            // Serializes only the properties declared on this base class.
            return JsonConvert.SerializeObject(new { this.Scope, this.ClientId, this.Tenant, this.Environment });
        }
    }
}
