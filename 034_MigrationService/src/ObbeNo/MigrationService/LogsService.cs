using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using mireza.Migration.Core.StorageLocationManager;
using PoweredBy.MigrationInterface;

namespace PoweredBy.MigrationService
{
    /// <summary>
    /// One instance serves all calls concurrently, so this class keeps no per-call state; each call
    /// builds its own download object.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class LogsService : ILogsService
    {
        private readonly IStorageLocationManager _storageLocationManager;

        public LogsService(IStorageLocationManager storageLocationManager)
        {
            // The single shared instance needs this dependency for every download, so a missing
            // one fails at construction.
            if (storageLocationManager == null)
            {
                throw new ArgumentNullException(nameof(storageLocationManager));
            }

            _storageLocationManager = storageLocationManager;
        }

        /// <summary>
        /// The download.
        /// </summary>
        /// <param name="logType">
        /// The log type.
        /// </param>
        /// <param name="productId">
        /// The product id.
        /// </param>
        /// <param name="projectId">
        /// Project id.
        /// This parameter is optional.
        /// </param>
        /// <param name="downloadToken">
        /// The download token.
        /// </param>
        /// <param name="startAfterItemId">
        /// The start after item id.
        /// Will start download after this item.
        /// </param>
        /// <param name="shutdownToken">
        /// The shutdown token.
        /// </param>
        /// <returns>
        /// The log data <see cref="Stream"/>.
        /// </returns>
        public Stream Download(LogType logType, string productId, string projectId = null, string downloadToken = null, Guid startAfterItemId = default, string shutdownToken = null)
        {
            // Blocks the calling thread until the stream is ready; the asynchronous path does the
            // same work without blocking.
            return this.DownloadAsync(logType, productId, projectId, downloadToken, startAfterItemId, shutdownToken).GetAwaiter().GetResult();
        }

        public Task<Stream> DownloadAsync(LogType logType, string productId, string projectId = null, string downloadToken = null, Guid startAfterItemId = default, string shutdownToken = null)
        {
            return CreateDownload(logType, productId, projectId, downloadToken, startAfterItemId, shutdownToken).GetStreamAsync();
        }

        private ConsoleLogDataDownload CreateDownload(LogType logType, string productId, string projectId, string downloadToken, Guid startAfterItemId, string shutdownToken)
        {
            // The channel is read here, on the request thread, because OperationContext.Current is
            // tied to the incoming call and may be unavailable when the completion handler runs
            // later.
            IContextChannel context = OperationContext.Current?.Channel;

            ConsoleLogDataDownload download = new ConsoleLogDataDownload(
                _storageLocationManager,
                type: logType,
                productToken: productId,
                skipPastThisId: startAfterItemId,
                projectToken: projectId,
                downloadToken: downloadToken,
                shutdownToken: shutdownToken);

            download.OnCompleted(
                (object sender, EventArgs e) => { 
                    // Abort closes the client's connection at once instead of a graceful close;
                    // this ends the session when the download finishes.
                    context?.Abort();
                }
            );

            return download;
        }
    }
}
