/*
 * Parameters for an application-permission Graph token, whose BuildKey gives the cache key that
 * MicrosoftTokenManager uses for this token type.
 */
namespace mireza.Migration.Core.OAuth.Microsoft
{
    using mireza.Common;
    using Newtonsoft.Json;

    public class ObtainGraphAccessTokenParametersApplication : ObtainGraphAccessTokenParametersBase
    {
        public bool IsTestConnection { get; set; }

        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }

        public string BuildKey()
        {
            // The certificate password is placed under the ClientSecret label and CertificatePath
            // is left out, so parameter sets differing only in certificate path share one key.
            string parametersKey = $"Scope={this.Scope}; Environment={this.Environment}; ClientId={this.ClientId}; ClientSecret={this.CertificatePassword}; Tenant={this.Tenant}; Type={MicrosoftAccessTokenType.Graph}; Permission={AzureApplicationPermissionType.Application}";
            // The joined string goes through StringUtil.SHA1, and its result is the key for both
            // the cache record and the lock.
            return StringUtil.SHA1(parametersKey);
        }
    }
}
