/*
 * Implements IFolderExplorerService on the client side. Each call builds a new ServiceClient
 * through GetClient and runs the matching remote operation through UsingAsync, so no connection is
 * kept between calls.
 */
using mireza.Migration.Core;
using PoweredBy.MigrationInterface.Models;
using System.Threading.Tasks;

namespace PoweredBy.MigrationInterface
{
    public class FolderExplorerServiceWcfClient : IFolderExplorerService
    {
        private readonly string _endpointConfigurationName;

        /// <summary>
        /// Leaves the endpoint name null, so GetClient uses the ServiceClient parameterless
        /// constructor.
        /// </summary>
        public FolderExplorerServiceWcfClient()
        {
        }

        public FolderExplorerServiceWcfClient(string endpointConfigurationName)
        {
            _endpointConfigurationName = endpointConfigurationName;
        }

        public Task<ListFoldersResult> ListFoldersAsync(ListFoldersRequest request)
        {
            return GetClient().UsingAsync(x => x.ListFoldersAsync(request));
        }

        public Task<string> GetRootId(BaseFolderExplorerRequest request)
        {
            return GetClient().UsingAsync(x => x.GetRootId(request));
        }

        private ServiceClient<IFolderExplorerService> GetClient()
        {
            // A null name selects the parameterless constructor. Any non-null value is passed
            // through as the endpoint configuration name.
            if (_endpointConfigurationName == null)
            {
                return new ServiceClient<IFolderExplorerService>();
            }
            else
            {
                return new ServiceClient<IFolderExplorerService>(_endpointConfigurationName);
            }
        }
    }
}
