using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace PoweredBy.Web.Filters
{
    /// <summary>What a ValidateParameterAttribute asks of an action argument.</summary>
    public enum ParameterValidation
    {
        /// <summary>The argument is bound (not null).</summary>
        Required,

        /// <summary>The argument is bound and not empty: no empty Guid, no blank string.</summary>
        NotEmpty
    }

    /// <summary>
    /// Marks an action parameter whose argument must be present (Required) or present and not empty
    /// (NotEmpty). ValidateParametersFilter refuses (400) a call whose argument fails.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ValidateParameterAttribute : Attribute
    {
        public ValidateParameterAttribute(ParameterValidation validation)
        {
            Validation = validation;
        }

        public ParameterValidation Validation { get; }

        public bool IsValid(object value)
        {
            if (value == null)
                return false;
            if (Validation == ParameterValidation.NotEmpty)
            {
                if (value is Guid id)
                    return id != Guid.Empty;
                if (value is string text)
                    return !string.IsNullOrWhiteSpace(text);
            }
            return true;
        }
    }

    /// <summary>
    /// Checks the arguments of an action against the ValidateParameterAttribute of their parameters.
    /// </summary>
    public sealed class ValidateParametersFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            foreach (var parameter in actionContext.ActionDescriptor.GetParameters())
            {
                var rule = parameter.GetCustomAttributes<ValidateParameterAttribute>().FirstOrDefault();
                actionContext.ActionArguments.TryGetValue(parameter.ParameterName, out var value);
                if (rule != null && !rule.IsValid(value))
                {
                    actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, parameter.ParameterName);
                    return;
                }
            }
            base.OnActionExecuting(actionContext);
        }
    }
}
