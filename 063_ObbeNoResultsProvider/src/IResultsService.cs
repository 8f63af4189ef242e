/*
 * Defines the service contract through which callers fetch export or import result records for an
 * application and user, each returned as one wrapped set of items.
 */
using System.ServiceModel;
using mireza.Common.Database;
using PoweredBy.MigrationInterface;

namespace PoweredBy.ResultsProvider
{
    [ServiceContract]
    [NetDataContractSerializerFormat]
    public interface IResultsService
    {
        /// <summary>
        /// paging and customerFolderPath are optional and default to null.
        /// </summary>
        [OperationContract]
        ItemResultWrapper GetExportResults(string applicationName, string userId, Paging paging = null, string customerFolderPath = null);
        [OperationContract]
        ItemResultWrapper GetImportResults(string applicationName, string userId, Paging paging = null, string customerFolderPath = null);
    }
}
