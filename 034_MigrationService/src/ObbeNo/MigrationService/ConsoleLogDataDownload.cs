using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.DI;
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;

namespace PoweredBy.MigrationService
{
    /// <summary>
    /// One log download of the logs service: the log provider of the results provider (063) builds
    /// the archive of the requested logs; OnCompleted handlers run once the stream is ready or the
    /// generation failed.
    /// </summary>
    public sealed class ConsoleLogDataDownload
    {
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly LogType _type;
        private readonly string _applicationName;
        private readonly Guid _customerId;
        private readonly string _configurationId;
        private readonly string _configurationName;
        private readonly string _exportUserName;
        private EventHandler _completed;

        /// <summary>
        /// The arguments come in the order of ILogsService.Download: application name, customer id,
        /// configuration id, configuration name and export user name.
        /// </summary>
        public ConsoleLogDataDownload(IStorageLocationManager storageLocationManager, LogType type, string productToken, Guid skipPastThisId, string projectToken, string downloadToken, string shutdownToken)
        {
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _type = type;
            _applicationName = productToken;
            _customerId = skipPastThisId;
            _configurationId = projectToken;
            _configurationName = downloadToken;
            _exportUserName = shutdownToken;
        }

        public void OnCompleted(EventHandler handler)
        {
            _completed += handler;
        }

        public async Task<Stream> GetStreamAsync()
        {
            try
            {
                var factory = DIProvider.Container?.ResolveOptional<ILogProviderFactory>()
                    ?? throw new InvalidOperationException("No ILogProviderFactory is registered in the service container");
                var provider = factory.CreateLogProvider(_storageLocationManager, _type, _applicationName, _customerId,
                    _configurationId, _configurationName, _exportUserName);
                return await provider.Generate().ConfigureAwait(false);
            }
            finally
            {
                _completed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
