using System;
using System.IO;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using NLog;

namespace mireza.Migration.Azure
{
    /// <summary>
    /// Uploads log files to the import Azure storage container (the Azure counterpart of
    /// GoogleLoggerStorageService).
    /// </summary>
    public class AzureLoggingStorageService : ILoggingStorageService
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureLoggingStorageService));

        private readonly IRetryExecuter _retryExecuter;
        private readonly IAzureStorageBlobContainerProvider _containerProvider;
        private readonly string _containerName;

        public AzureLoggingStorageService(Configuration configuration, IRetryExecuter retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));
            ThrowIf.Argument.IsEmpty(configuration.AzureStorageAccountNameImport, nameof(configuration.AzureStorageAccountNameImport));
            ThrowIf.Argument.IsEmpty(configuration.AzureStorageContainerNameImport, nameof(configuration.AzureStorageContainerNameImport));

            _retryExecuter = retryExecuter;
            _containerName = configuration.AzureStorageContainerNameImport;
            _containerProvider = new AzureStorageBlobContainerProvider(configuration, false, null);
        }

        /// <summary>
        /// Uploads the stream (from its current position, again on each retry) as the named blob;
        /// false when every attempt failed.
        /// </summary>
        public bool UploadFile(string objectName, string contentType, Stream stream)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            try
            {
                long start = stream.CanSeek ? stream.Position : 0;
                _retryExecuter.Execute(() =>
                {
                    if (stream.CanSeek)
                    {
                        stream.Position = start;
                    }

                    var blob = _containerProvider.CreateContainer().GetBlockBlobReference(objectName);
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        blob.Properties.ContentType = contentType;
                    }

                    blob.UploadFromStream(stream);
                }, $"Upload {objectName} to container {_containerName}");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Upload of {0} to container {1} failed", objectName, _containerName);
                return false;
            }
        }

        /// <summary>
        /// Name of the container's stored access policy that support's links are signed with;
        /// removing the policy revokes every such link.
        /// </summary>
        private const string SupportPolicyName = "support";

        /// <summary>
        /// Lets the platform's support read the logs: stores a read/list access policy (30 days) on
        /// the container and returns the container address signed with it.
        /// </summary>
        public string AddPolicy()
        {
            return _retryExecuter.Execute(() =>
            {
                var container = _containerProvider.CreateContainer();
                var permissions = container.GetPermissions();
                permissions.SharedAccessPolicies[SupportPolicyName] = new Microsoft.Azure.Storage.Blob.SharedAccessBlobPolicy
                {
                    Permissions = Microsoft.Azure.Storage.Blob.SharedAccessBlobPermissions.Read | Microsoft.Azure.Storage.Blob.SharedAccessBlobPermissions.List,
                    SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddDays(30)
                };
                container.SetPermissions(permissions);
                return container.Uri + container.GetSharedAccessSignature(null, SupportPolicyName);
            }, $"Add support policy to container {_containerName}");
        }

        /// <summary>
        /// Removes the support policy, which invalidates the links signed with it.
        /// </summary>
        public void RemoveSupportPolicy()
        {
            _retryExecuter.Execute(() =>
            {
                var container = _containerProvider.CreateContainer();
                var permissions = container.GetPermissions();
                if (permissions.SharedAccessPolicies.Remove(SupportPolicyName))
                {
                    container.SetPermissions(permissions);
                }

                return true;
            }, $"Remove support policy from container {_containerName}");
        }
    }
}
