/*
 * Parameters for a SharePoint token; BuildKey normalizes the site URL and returns the cache key
 * that MicrosoftTokenManager uses for SharePoint tokens.
 */
namespace mireza.Migration.Core.OAuth.Microsoft
{
    using mireza.Common;
    using System;

    public class ObtainSharePointAccessTokenParameters
    {
        public AzureEnvironment Environment { get; set; }

        public string SiteUrl { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Tenant { get; set; }

        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }

        /// <summary>
        /// BuildKey changes SiteUrl on the object; calling it again gives the same key, since the
        /// "/_api" URL normalizes to itself.
        /// </summary>
        public string BuildKey()
        {
            // this is done because siteurl comes with another domain and it is consider another config
            if (string.IsNullOrEmpty(this.SiteUrl) == false && Uri.IsWellFormedUriString(this.SiteUrl, UriKind.Absolute))
            {
                // Only absolute, well-formed URLs are rewritten; empty, relative or malformed
                // values stay as given and go into the key unchanged.
                Uri uri = new Uri(this.SiteUrl);
                // Uri.Host excludes the port and path, so a site path and the site root on one
                // host map to one key, and so do URLs that differ only by port.
                this.SiteUrl = uri.Scheme + "://" + uri.Host + "/_api";
            }

            // CertificatePath and CertificatePassword are not in the key, so only the normalized
            // URL, environment, client, secret and tenant tell cached SharePoint tokens apart.
            string parametersKey = $"SiteId={this.SiteUrl}; Environment={this.Environment}; ClientId={this.ClientId}; ClientSecret={this.ClientSecret}; Tenant={this.Tenant}; Type={MicrosoftAccessTokenType.Sharepoint}";
            return StringUtil.SHA1(parametersKey);
        }
    }
}
