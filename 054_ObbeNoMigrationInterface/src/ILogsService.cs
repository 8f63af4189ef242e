using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;

namespace PoweredBy.MigrationInterface
{
    /// <summary>
    /// Logs service related methods
    /// </summary>
    [ServiceContract]
    [NetDataContractSerializerFormat()]
    public interface ILogsService
    {
        /// <summary>
        /// Download log from portal
        /// </summary>
        [OperationContract()]
        Stream Download(LogType type, string applicationName, string configurationId = null, string configurationName = null, Guid customerId = default, string exportUserName = null);
        
        /// <summary>
        /// Download log from portal
        /// </summary>
        [OperationContract(Name = "DownloadAsync")]
        Task<Stream> DownloadAsync(LogType type, string applicationName, string configurationId = null, string configurationName = null, Guid customerId = default, string exportUserName = null);
    }
}
