/*
 * Declares the WCF service contract for browsing folders, marked with
 * NetDataContractSerializerFormat. FolderExplorerServiceWcfClient implements it by forwarding each
 * call.
 */
using mireza.Migration.Core;
using PoweredBy.MigrationInterface.Models;
using System.ServiceModel;
using System.Threading.Tasks;

namespace PoweredBy.MigrationInterface
{
    [ServiceContract]
    [NetDataContractSerializerFormat]
    public interface IFolderExplorerService
    {
        [OperationContract]
        Task<ListFoldersResult> ListFoldersAsync(ListFoldersRequest request);
        [OperationContract]
        Task<string> GetRootId(BaseFolderExplorerRequest request);
    }
}
