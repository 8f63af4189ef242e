using System;
using System.Configuration;

namespace mireza.Migration.Azure
{
    /// <summary>
    /// The setting that points the Azure storage at another blob endpoint.
    /// </summary>
    public static class AzureStorageEndpoint
    {
        /// <summary>
        /// A blob endpoint to use instead of https://{account}.blob.core.windows.net (for example
        /// an Azurite emulator at http://127.0.0.1:10000/{account}), from the appSettings key
        /// "AzureStorageBlobEndpoint" or the environment variable AZURE_STORAGE_BLOB_ENDPOINT;
        /// null when neither is set.
        /// </summary>
        public static Uri BlobEndpoint
        {
            get
            {
                var url = ConfigurationManager.AppSettings["AzureStorageBlobEndpoint"];
                if (string.IsNullOrWhiteSpace(url))
                {
                    url = Environment.GetEnvironmentVariable("AZURE_STORAGE_BLOB_ENDPOINT");
                }

                return string.IsNullOrWhiteSpace(url) ? null : new Uri(url.Trim().TrimEnd('/'));
            }
        }
    }
}
