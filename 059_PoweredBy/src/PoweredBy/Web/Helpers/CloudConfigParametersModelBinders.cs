using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// Binds the Cloud Config log table's parameters: the paging and sorting of DataTableBinderBase,
    /// then the project, the client and the column filters, each under its property name. A missing
    /// FilterAction is -1 (no action filter), as 0 is an action (MigrationRun).
    /// </summary>
    internal sealed class CloudConfigLogsParametersModelBinder : DataTableBinderBase, IModelBinder
    {
        bool IModelBinder.BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            if (!BindModel(actionContext, bindingContext) || !(bindingContext.Model is CloudConfigLogsDataTableParameters parameters))
                return false;
            parameters.ProjectId = GetGuid(bindingContext, nameof(parameters.ProjectId));
            parameters.ImportName = GetString(bindingContext, nameof(parameters.ImportName));
            parameters.FilterImportName = GetString(bindingContext, nameof(parameters.FilterImportName));
            parameters.FilterAction = string.IsNullOrEmpty(GetString(bindingContext, nameof(parameters.FilterAction)))
                ? -1 : GetInt(bindingContext, nameof(parameters.FilterAction));
            parameters.FilterDescription = GetString(bindingContext, nameof(parameters.FilterDescription));
            parameters.FilterClientVersion = GetString(bindingContext, nameof(parameters.FilterClientVersion));
            parameters.FilterCloudConfigItemType = GetInt(bindingContext, nameof(parameters.FilterCloudConfigItemType));
            return true;
        }
    }

    /// <summary>
    /// Binds the Cloud Config administration table's parameters: paging and sorting, then the
    /// project and the configuration.
    /// </summary>
    internal sealed class CloudConfigAdministrationDataTableParametersModelBinder : DataTableBinderBase, IModelBinder
    {
        bool IModelBinder.BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            if (!BindModel(actionContext, bindingContext) || !(bindingContext.Model is CloudConfigAdministrationDataTableParameters parameters))
                return false;
            parameters.ProjectId = GetGuid(bindingContext, nameof(parameters.ProjectId));
            parameters.ConfigurationId = GetGuid(bindingContext, nameof(parameters.ConfigurationId));
            return true;
        }
    }

    public static class ApiResponseExtensions
    {
        /// <summary>A failed result carrying the (already localized) message of a server error.</summary>
        public static MelveVia.Grpc.Common.Models.ActionResult<T> InternalServerErrorResponse<T>(this System.Web.Http.ApiController controller, string message)
        {
            return new MelveVia.Grpc.Common.Models.ActionResult<T>
            {
                Status = new MelveVia.Grpc.Common.Models.Status(false, message)
            };
        }
    }
}
