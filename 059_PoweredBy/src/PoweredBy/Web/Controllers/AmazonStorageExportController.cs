/*
 * Exposes the generic configuration controller for the storage export settings, typed by its basic
 * and advanced model and configuration classes; the constructor only forwards the shared web
 * dependencies to the base.
 */
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Helpers;
using NLog;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class AmazonStorageExportController : StandardConfigController<AmazonStorageExportModel, AmazonStorageExport, AmazonStorageExportAdvancedModel, AmazonStorageExportAdvanced>
    {
        private static readonly Logger logger = LogManager.GetLogger("AmazonStorageExportController");

        public AmazonStorageExportController(ICommonWebDependencies dependencies) : base(dependencies)
        {

        }
    }
}
