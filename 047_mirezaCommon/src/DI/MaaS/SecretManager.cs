using System.Configuration;
using Google.Apis.Auth.OAuth2;

namespace mireza.Common.DI.MaaS
{
    /// <summary>
    /// Secrets of a worker run as a service: the Google service account key kept on this machine,
    /// in the file service-account.json of the folder the appSettings entry "SecretsFolder" (or the
    /// environment variable MIREZA_SECRETS_FOLDER) names. Identity tokens for the backup endpoints
    /// are made from that key by Google's auth library.
    /// </summary>
    public class SecretManager : ISecretManager
    {
        public const string FolderSettingName = "SecretsFolder";
        public const string FolderEnvironmentVariable = "MIREZA_SECRETS_FOLDER";
        public const string ServiceAccountFileName = "service-account.json";

        private readonly Lazy<string> _serviceAccountJson;

        public SecretManager()
        {
            _serviceAccountJson = new Lazy<string>(() =>
            {
                var file = GetServiceAccountFile();
                return File.Exists(file) ? File.ReadAllText(file) : null;
            });
        }

        /// <summary>
        /// The key file's JSON, or null when the file is not there.
        /// </summary>
        public string ServiceAccountJson => _serviceAccountJson.Value;

        /// <summary>
        /// Points Google's default credentials (GOOGLE_APPLICATION_CREDENTIALS) at the key file.
        /// </summary>
        public void SetEnvironmentCredentials()
        {
            var file = GetServiceAccountFile();
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The service account key file is missing.", file);
            }

            Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", file);
        }

        /// <summary>
        /// An OpenID Connect identity token of the service account with the endpoint as audience.
        /// </summary>
        public async Task<string> GetIdentityTokenAsync(string endpoint)
        {
            var json = ServiceAccountJson ?? throw new InvalidOperationException($"No service account key in {GetServiceAccountFile()}.");
            var credential = GoogleCredential.FromJson(json);
            var oidcToken = await credential.GetOidcTokenAsync(OidcTokenOptions.FromTargetAudience(endpoint)).ConfigureAwait(false);
            return await oidcToken.GetAccessTokenAsync().ConfigureAwait(false);
        }

        private static string GetServiceAccountFile()
        {
            string folder = null;
            try
            {
                folder = ConfigurationManager.AppSettings[FolderSettingName];
            }
            catch (ConfigurationErrorsException)
            {
            }

            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Environment.GetEnvironmentVariable(FolderEnvironmentVariable);
            }

            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "mireza", "secrets");
            }

            return Path.Combine(folder, ServiceAccountFileName);
        }
    }
}
