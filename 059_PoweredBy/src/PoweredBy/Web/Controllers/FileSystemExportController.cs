/*
 * Exposes the file-system export configuration through StandardConfigController with no overrides,
 * so Get and Post behave exactly as the base class defines them for these model types.
 */
using System.Web.Http;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class FileSystemExportController : StandardConfigController<FileSystemExportModel, FileSystemExport, FileSystemExportAdvancedModel, FileSystemExportAdvanced>
    {
        public FileSystemExportController(ICommonWebDependencies dependencies) :
            base(dependencies)
        {
        }
    }
}
