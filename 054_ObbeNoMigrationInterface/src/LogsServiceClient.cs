/*
 * Implements ILogsService by forwarding each call to a ServiceClient bound to a named endpoint
 * configuration and a machine. Download and DownloadAsync pass every argument through unchanged,
 * including optional ones left at null or at the default Guid.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PoweredBy.MigrationInterface
{
    public class LogsServiceClient : ILogsService
    {
        readonly ServiceClient<ILogsService> _client;

        public LogsServiceClient(string endpointConfigurationName, string machineName)
        {
            // The client is created once here and reused by every call on this instance.
            _client = ServiceClient<ILogsService>.CreateForMachine(endpointConfigurationName, machineName);            
        }
        
        public Stream Download(LogType type, string applicationName, string configurationId = null, string configurationName = null,
            Guid customerId = default, string exportUserName = null)
        {
            return _client.Using(c => c.Download(type, applicationName, configurationId, configurationName, customerId, exportUserName));
        }

        public Task<Stream> DownloadAsync(LogType type, string applicationName, string configurationId = null, string configurationName = null, Guid customerId = default,
            string exportUserName = null)
        {
            return _client.UsingAsync(c => c.DownloadAsync(type, applicationName, configurationId, configurationName, customerId, exportUserName));
        }
    }
}
