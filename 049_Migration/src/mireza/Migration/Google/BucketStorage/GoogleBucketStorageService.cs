using Google.Apis.Auth.OAuth2;
using Google.Apis.Storage.v1;
using Google.Cloud.Storage.V1;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Google
{
    /// <summary>
    /// One Google Cloud Storage bucket of the platform (the import side of the configuration:
    /// GoogleCloudStorageBucketNameImport, signed in as GoogleCloudStorageServiceAccountEmailImport
    /// with the key file the configuration points at): upload, signed download links, delete.
    /// Written for the 060 storage services (large file uploads, environment reports, logs).
    /// </summary>
    public abstract class GoogleBucketStorageService
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(GoogleBucketStorageService));

        private readonly string _bucketName;
        private readonly IRetryExecuter _retryExecuter;
        private readonly StorageService _storageService;
        private readonly StorageClient _storageClient;

        protected GoogleBucketStorageService(Configuration configuration, IRetryExecuter retryExecuter)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));
            ThrowIf.Argument.IsEmpty(configuration.GoogleCloudStorageBucketNameImport, nameof(configuration.GoogleCloudStorageBucketNameImport));
            ThrowIf.Argument.IsEmpty(configuration.GoogleCloudStorageServiceAccountEmailImport, nameof(configuration.GoogleCloudStorageServiceAccountEmailImport));

            _bucketName = configuration.GoogleCloudStorageBucketNameImport;
            _retryExecuter = retryExecuter;
            _storageService = new GoogleServiceFactory(configuration).GoogleCloudStorage(configuration.GoogleCloudStorageServiceAccountEmailImport, false);
            _storageClient = new StorageClientImpl(_storageService);
        }

        /// <summary>
        /// Stores the stream as objectName (replacing an object of that name); false when the
        /// upload failed after the retries (the failure is logged).
        /// </summary>
        protected string BucketName => _bucketName;

        /// <summary>
        /// Adds member to (or removes it from) the bucket's IAM binding for role, writing the policy
        /// back only when it changed; retried like the uploads.
        /// </summary>
        protected void UpdateBucketIamBinding(string role, string member, bool add)
        {
            _retryExecuter.Execute(() =>
            {
                var policy = _storageClient.GetBucketIamPolicy(_bucketName);
                policy.Bindings ??= new List<global::Google.Apis.Storage.v1.Data.Policy.BindingsData>();
                var binding = policy.Bindings.FirstOrDefault(b => b.Role == role);
                if (add)
                {
                    if (binding == null)
                    {
                        binding = new global::Google.Apis.Storage.v1.Data.Policy.BindingsData { Role = role, Members = new List<string>() };
                        policy.Bindings.Add(binding);
                    }
                    else if (binding.Members.Contains(member))
                    {
                        return false;
                    }

                    binding.Members.Add(member);
                }
                else
                {
                    if (binding?.Members == null || !binding.Members.Remove(member))
                    {
                        return false;
                    }
                }

                _storageClient.SetBucketIamPolicy(_bucketName, policy);
                return true;
            }, $"{(add ? "Grant" : "Revoke")} {role} on bucket {_bucketName}");
        }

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

                    _storageClient.UploadObject(_bucketName, objectName, contentType, stream);
                }, $"Upload {objectName} to bucket {_bucketName}");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Upload of {0} to bucket {1} failed", objectName, _bucketName);
                return false;
            }
        }

        /// <summary>
        /// A V4 signed GET link to the object, valid for the given time; signed with the service
        /// account the bucket is opened with.
        /// </summary>
        public async Task<string> GenerateSignedUrl(string objectName, TimeSpan expiry)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            var credential = _storageService.HttpClientInitializer as ServiceAccountCredential
                ?? throw new InvalidOperationException($"Bucket {_bucketName} is not opened with a service account; no signed link can be made.");
            UrlSigner signer = UrlSigner.FromServiceAccountCredential(credential);
            return await signer.SignAsync(_bucketName, objectName, expiry, HttpMethod.Get).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the object; an object that is already gone is no error.
        /// </summary>
        public async Task DeleteFile(string objectName)
        {
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            try
            {
                await _storageClient.DeleteObjectAsync(_bucketName, objectName).ConfigureAwait(false);
            }
            catch (global::Google.GoogleApiException ex) when (ex.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Logger.Debug("Object {0} was not in bucket {1}", objectName, _bucketName);
            }
        }
    }
}
